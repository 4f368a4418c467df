// Stand-in for the update, file and fault-report servers (one HTTP listener on loopback) and for
// the game's TCP server, which only sends every packet it reads back to its sender.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace StandIn
{
    /// <summary>
    /// The constructor binds the TCP listener and packs the content before Start runs the two
    /// accept loops on background threads. Port 0 picks a free port, which is read back into
    /// GamePort and ServerList. HTTP requests are routed by path prefix to handlers on the thread
    /// pool, and any handler exception becomes a 500 carrying its message. Each game connection
    /// gets its own thread, which echoes length-prefixed packets until a read comes up short.
    /// </summary>
    public class StandInServer : IDisposable
    {
        public const string SecurityKey = "YOUR_SECURITY_KEY";
        readonly HttpListener listener = new HttpListener();
        readonly TcpListener game;
        readonly string outDir;
        public int Port { get; }
        public int GamePort { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;
        /// <summary>The app's big version the server announces; above the app's own, the app offers the new package.</summary>
        public int BigVersion { get; set; } = 1;
        /// <summary>The game servers ("ip:port") the version API lists.</summary>
        public string[] ServerList { get; set; }
        public Action<string> Log { get; set; } = Console.WriteLine;

        public StandInServer(string contentDir, string outDir, int port, int gamePort = 0)
        {
            this.outDir = outDir;
            Port = port;
            game = new TcpListener(IPAddress.Loopback, gamePort);
            game.Start();
            GamePort = ((IPEndPoint)game.LocalEndpoint).Port;
            ServerList = new[] { "127.0.0.1:" + GamePort };
            ContentPacker.Pack(contentDir, outDir, BaseUrl);
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = game.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(() => Echo(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            Log("stand-in server on " + BaseUrl + ", game server on 127.0.0.1:" + GamePort + ", files in " + outDir);
        }

        /// <summary>Reads packets (int32 length, then header and body) and sends each one back unchanged.</summary>
        void Echo(TcpClient c)
        {
            Log("game client connected");
            using (c)
            using (NetworkStream s = c.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] len = ReadExactly(s, 4);
                        if (len == null) break;
                        byte[] body = ReadExactly(s, BitConverter.ToInt32(len, 0));
                        if (body == null) break;
                        Log("game packet of " + body.Length + " bytes, command " + BitConverter.ToUInt16(body, 0));
                        s.Write(len, 0, 4);
                        s.Write(body, 0, body.Length);
                    }
                }
                catch (IOException) { }
            }
            Log("game client gone");
        }

        static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return buf;
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/api/")) Reply(ctx, 200, VersionReply(path.Substring(5).Split('/')));
                else if (path.StartsWith("/files/")) ServeFile(ctx, path.Substring(7));
                else if (path == "/Services/api.ashx") Reply(ctx, 200, FaultReport(ctx.Request.QueryString));
                else if (path == "/form") Reply(ctx, 200, Body(ctx));
                else if (path == "/pay") Reply(ctx, 200, Pay(Body(ctx)));
                else if (path.StartsWith("/slow/")) { Thread.Sleep(int.Parse(ctx.Request.QueryString["ms"] ?? "2000")); ServeFile(ctx, path.Substring(6)); }
                else Reply(ctx, 404, "not found");
            }
            catch (Exception e)
            {
                Log("server error on " + path + ": " + e.Message);
                Reply(ctx, 500, e.Message);
            }
        }

        /// <summary>{gameid}/{platform}/{version}/{market}: the hall is game 1, a game asks as 1000 + its id.</summary>
        string VersionReply(string[] parts)
        {
            int gameId = int.Parse(parts[0]);
            // A game asking as 1117 maps to folder 117; an id with no folder still gets hotfixVer
            // 1.
            int folder = gameId > 1000 ? gameId - 1000 : gameId;
            ContentFolder f = ContentPacker.Folders.FirstOrDefault(x => x.Id == folder);
            Log("version request: game " + gameId + " platform " + parts.ElementAtOrDefault(1) + " version " + parts.ElementAtOrDefault(2) + " market " + parts.ElementAtOrDefault(3));
            string sg = string.Join(",", ServerList.Select(s => "\"" + s + "\""));
            long size = new FileInfo(Path.Combine(outDir, "files", "app", ContentPacker.ApkName)).Length;
            return "{\"sg\":[" + sg + "],\"bigVer\":" + BigVersion + ",\"hotfixVer\":" + (f == null ? 1 : f.ServerVersion) + ",\"forceBigVer\":false,\"forceHotfix\":false,\"size\":" + size + "}";
        }

        void ServeFile(HttpListenerContext ctx, string rel)
        {
            // The trailing separator makes any path that resolves outside files/, such as one
            // climbing with .., fail the prefix check and get a 404.
            string root = Path.GetFullPath(Path.Combine(outDir, "files")) + Path.DirectorySeparatorChar;
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(rel)));
            if (!file.StartsWith(root) || !File.Exists(file)) { Log("file not found: " + rel); Reply(ctx, 404, "not found"); return; }
            Log("file: " + rel);
            Reply(ctx, 200, File.ReadAllBytes(file));
        }

        /// <summary>Checks the sign as the client makes it: MD5 of handle, fault id, game id, fault time and the key.</summary>
        string FaultReport(NameValueCollection q)
        {
            string expected = SocketSend.Md5Encrypt(q["handle"] + q["faultid"] + q["gameid"] + q["faulttime"] + SecurityKey);
            if (q["handle"] != "clientfaultupload" || expected != q["sign"])
            {
                Log("fault report refused: bad sign");
                return "{\"result\":{\"value\":\"1\",\"message\":\"sign error\"}}";
            }
            Log("fault report " + q["faultid"] + " game " + q["gameid"] + ": " + q["details"]);
            return "{\"result\":{\"value\":\"0\",\"message\":\"ok\"}}";
        }

        static string Body(HttpListenerContext ctx)
        {
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) return r.ReadToEnd();
        }

        /// <summary>A billing stand-in: every order is answered unpaid.</summary>
        string Pay(string content)
        {
            string orderId = HttpUtility.ParseQueryString(content)["orderId"] ?? "order-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Log("payment request: " + content);
            return "{\"orderId\":\"" + orderId + "\",\"status\":\"unpaid\",\"paid\":false}";
        }

        static void Reply(HttpListenerContext ctx, int status, string text) => Reply(ctx, status, Encoding.UTF8.GetBytes(text));
        static void Reply(HttpListenerContext ctx, int status, byte[] body)
        {
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        public void Dispose() { try { listener.Stop(); listener.Close(); game.Stop(); } catch (Exception) { } }
    }
}
