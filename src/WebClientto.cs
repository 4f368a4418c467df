/*
 * WebClient that applies one timeout to connecting, reading and writing, and builds its request in
 * the constructor. For https addresses it changes process-wide ServicePointManager settings and
 * uses HTTP 1.0.
 */
using System;
using System.Net;
using System.Net.Security;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;

public class WebClientto : WebClient
{
    public int Timeout { get; set; }
    public Uri uri { get; set; }
    public WebRequest req { get; private set; }
    public WebClientto(int timeout, string url)
    {
        // 设置超时值
        Timeout = timeout;
        uri = new Uri(url, UriKind.RelativeOrAbsolute);
        // Timeout is assigned first so this call already applies it.
        req = this.GetWebRequest(uri);
    }
    // 覆盖，请求时使用自己定义的
    protected override WebRequest GetWebRequest(Uri address)
    {
        try
        {
            // HttpWebRequest timeouts are in milliseconds; a URI that does not produce an HTTP
            // request fails this cast, which is caught and gives null.
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            //https 协议支持
            if (address.AbsoluteUri.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // These static settings affect every later request in the process, not only this
                // client's.
                ServicePointManager.ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
                request.ProtocolVersion = HttpVersion.Version10;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | (SecurityProtocolType)768 | (SecurityProtocolType)3072;
            };
            return request;
        }
        catch (System.Exception e)
        {
            Debug.LogError("GetWebRequest exception: " + e.ToString());
        }
        return null;
    }
}
