// BestHTTP replacement: real HTTP through System.Net.Http. The finished callback and OnProgress run
// on the main thread, from an updater behaviour created on the first request as BestHTTP does, and
// a request can be yielded by a coroutine until it ends.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public byte[] Data { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public string DataAsText => Data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(Data);
    }

    public class HTTPRequest : IEnumerator, IDisposable
    {
        /// <summary>
        /// Requests here have no overall time limit, only each request's connect timeout;
        /// BestHTTP's requests also carry a Timeout, 60 seconds by default, after which they end as
        /// TimedOut.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = System.Threading.Timeout.InfiniteTimeSpan }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly HttpRequestMessage message;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly OnRequestFinishedDelegate callback;
        volatile bool finished;

        public Uri Uri { get; }
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public OnDownloadProgressDelegate OnProgress;

        public HTTPRequest(Uri uri) : this(uri, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            this.callback = callback;
            // Every request here is a GET because no method can be chosen; BestHTTP's constructors
            // also take the HTTP method.
            message = new HttpRequestMessage(HttpMethod.Get, uri);
        }

        public void AddHeader(string name, string value)
        {
            if (string.Equals(name, "Host", StringComparison.OrdinalIgnoreCase)) { if (!string.IsNullOrEmpty(value)) message.Headers.Host = value + (Uri.IsDefaultPort ? "" : ":" + Uri.Port); }
            else message.Headers.TryAddWithoutValidation(name, value);
        }

        public HTTPRequest Send()
        {
            HTTPUpdateDelegator.CheckInstance();
            State = HTTPRequestStates.Processing;
            new Thread(Run) { IsBackground = true }.Start();
            return this;
        }

        void Run()
        {
            HTTPRequestStates state;
            try
            {
                var connect = new CancellationTokenSource(ConnectTimeout);
                var linked = CancellationTokenSource.CreateLinkedTokenSource(connect.Token, cancel.Token);
                HttpResponseMessage rsp;
                try { rsp = client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked.Token).Result; }
                catch (AggregateException) when (connect.IsCancellationRequested && !cancel.IsCancellationRequested) { throw new TimeoutException("connect timed out"); }
                using (rsp)
                {
                    int length = (int)(rsp.Content.Headers.ContentLength ?? -1);
                    var ms = new MemoryStream();
                    using (Stream s = rsp.Content.ReadAsStreamAsync().Result)
                    {
                        var buf = new byte[16384];
                        int n;
                        while ((n = s.ReadAsync(buf, 0, buf.Length, cancel.Token).Result) > 0)
                        {
                            ms.Write(buf, 0, n);
                            int done = (int)ms.Length;
                            if (OnProgress != null) HTTPUpdateDelegator.Post(() => OnProgress?.Invoke(this, done, length));
                        }
                    }
                    Response = new HTTPResponse { StatusCode = (int)rsp.StatusCode, Message = rsp.ReasonPhrase, Data = ms.ToArray() };
                }
                state = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                Exception = e is AggregateException ae ? ae.InnerException : e;
                state = cancel.IsCancellationRequested ? HTTPRequestStates.Aborted : Exception is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
            }
            HTTPUpdateDelegator.Post(() =>
            {
                State = state;
                finished = true;
                callback?.Invoke(this, Response);
            });
        }

        public void Dispose() { if (!finished) cancel.Cancel(); }
        public override string ToString() => "HTTPRequest " + Uri + " " + State + (Response != null ? " " + Response.StatusCode : "") + (Exception != null ? " " + Exception.Message : "");

        // A coroutine yielding the request waits until it has ended.
        public object Current => null;
        public bool MoveNext() => !finished;
        public void Reset() { }
    }

    /// <summary>Runs the requests' callbacks on the main thread, in its Update.</summary>
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        static HTTPUpdateDelegator instance;
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        internal static void Post(Action a) => queue.Enqueue(a);
        public static void CheckInstance()
        {
            if (instance) return;
            var go = new GameObject("HTTP Update Delegator");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<HTTPUpdateDelegator>();
        }
        void Update()
        {
            while (queue.TryDequeue(out Action a))
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes { Unknown, Basic, Digest }
}
