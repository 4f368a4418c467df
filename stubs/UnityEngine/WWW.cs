// Engine stand-in: WWW and WWWForm, loading http(s) for real on a worker thread and file:// or plain
// local paths from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));
        public void AddField(string name, int value) => AddField(name, value.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] result;
        long received, total = -1;

        public string url { get; }
        public string error { get; private set; }
        public bool isDone => done;
        public override bool keepWaiting => !done;
        public float progress => done ? 1f : total > 0 ? (float)received / total : 0f;
        public byte[] bytes => result;
        public string text
        {
            get
            {
                if (result == null) return string.Empty;
                int skip = result.Length >= 3 && result[0] == 0xEF && result[1] == 0xBB && result[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(result, skip, result.Length - skip);
            }
        }
        public Texture2D texture
        {
            get { var t = new Texture2D(2, 2); if (result != null) t.LoadImage(result); return t; }
        }
        public AssetBundle assetBundle => AssetBundle.LoadFromMemory(result);

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var th = new Thread(() => Fetch(postData, headers)) { IsBackground = true };
                th.Start();
            }
            else
            {
                // Local files are read before the constructor returns, so isDone is already true,
                // whereas Unity's WWW finishes on a later frame.
                string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
                try { result = File.ReadAllBytes(path); received = total = result.Length; }
                catch (Exception e) { error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + path : e.Message; }
                done = true;
            }
        }

        void Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    string type = headers != null && headers.TryGetValue("Content-Type", out string ct) ? ct : "application/x-www-form-urlencoded";
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                using (HttpResponseMessage rsp = client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token).Result)
                {
                    total = rsp.Content.Headers.ContentLength ?? -1;
                    var ms = new MemoryStream();
                    using (Stream s = rsp.Content.ReadAsStreamAsync().Result)
                    {
                        var buf = new byte[16384];
                        int n;
                        while ((n = s.ReadAsync(buf, 0, buf.Length, cancel.Token).Result) > 0) { ms.Write(buf, 0, n); received += n; }
                    }
                    result = ms.ToArray();
                    if (!rsp.IsSuccessStatusCode) error = (int)rsp.StatusCode + " " + rsp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                Exception inner = e is AggregateException ae ? ae.InnerException : e;
                error = cancel.IsCancellationRequested ? "Aborted" : inner.Message;
            }
            done = true;
        }

        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
    }
}
