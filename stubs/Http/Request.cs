// Stand-in for the HTTP client library's Http.Request: real HTTP over System.Net.Http, run on its SmartThreadPool, polled through isDone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Amib.Threading;

namespace Http
{
    public class Request : IDisposable
    {
        static readonly HttpClient Plain = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.None }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly HttpClient Gzip = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate }) { Timeout = Timeout.InfiniteTimeSpan };
        static SmartThreadPool _pool;

        /// <summary>The pool that runs the requests.</summary>
        public static SmartThreadPool SmartThreadPool
        {
            get
            {
                if (_pool == null)
                    Interlocked.CompareExchange(ref _pool, new SmartThreadPool(new STPStartInfo { MaxWorkerThreads = 8, MinWorkerThreads = 1, IdleTimeout = 10000 }), null);
                return _pool;
            }
        }

        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        readonly object _lock = new object();
        readonly string _method;
        readonly byte[] _body;
        Uri _uri;
        HttpResponseMessage _message;

        public Request(string method) : this(method, null, null) { }
        public Request(string method, string uri) : this(method, uri, null) { }

        public Request(string method, string uri, byte[] bytes)
        {
            _method = method;
            if (uri != null) SetUri(uri);
            _body = bytes;
        }

        public bool acceptGzip = true;
        /// <summary>Receives the body instead of response.bytes when set.</summary>
        public Stream OutputStream { get; set; }
        public int BufferSize { get; set; } = 8192;
        public Response response { get; private set; }
        public Exception exception { get; private set; }
        public bool isDone { get; private set; }
        public string error { get { return exception == null ? null : exception.Message; } }
        public string text { get { return response == null ? null : response.Text; } }
        /// <summary>The response body (null when it went to OutputStream).</summary>
        public byte[] bytes { get { return response == null ? null : response.bytes; } }
        public IDictionary<string, string> responseHeaders { get { return response == null ? new Dictionary<string, string>() : response.headers; } }
        public float progress { get { return response == null || response.TotalLength <= 0 ? 0f : (float)response.Downloaded / response.TotalLength; } }

        public event Action<Request> OnHeadersReceived;
        public event Action<Request> OnProgress;
        public event Action<Request> OnComplete;

        public void SetUri(string uri) { _uri = new Uri(uri); }

        public void AddHeader(string name, string value) { _headers.Add(new KeyValuePair<string, string>(name, value)); }

        public void SetHeader(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            AddHeader(name, value);
        }

        /// <summary>Sends the request and reads the whole response on the pool; poll isDone.</summary>
        public void Send() { SendRequest(true); }

        /// <summary>Sends the request and reads its status and headers on the pool.</summary>
        public IWorkItemResult Connect() { return SmartThreadPool.QueueWorkItem(() => Guard(ConnectNow)); }

        /// <summary>Reads the body on the pool (connecting first if not yet connected or when reconnect is set).</summary>
        public IWorkItemResult SendRequest(bool reconnect) { return SmartThreadPool.QueueWorkItem(() => SendRequest_Blocking(reconnect)); }

        public void SendRequest_Blocking(bool reconnect)
        {
            Guard(() =>
            {
                if (reconnect || _message == null) ConnectNow();
                ReadBody();
            });
            isDone = true;
            var done = OnComplete;
            if (done != null) done(this);
        }

        public void Cancel() { _cancel.Cancel(); }

        /// <summary>Ends the kept connection: the response being read, if any, is dropped.</summary>
        public void CloseConnection() { Dispose(); }

        public void Dispose()
        {
            _cancel.Cancel();
            lock (_lock) if (_message != null) _message.Dispose();
        }

        void Guard(Action work)
        {
            try { work(); }
            catch (Exception e)
            {
                exception = e is AggregateException ? e.InnerException : e;
                isDone = true;
            }
        }

        void ConnectNow()
        {
            var msg = new HttpRequestMessage(new HttpMethod(_method.ToUpperInvariant()), _uri);
            if (_body != null) msg.Content = new ByteArrayContent(_body);
            foreach (var h in _headers)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var client = acceptGzip ? Gzip : Plain;
            var answer = client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, _cancel.Token).GetAwaiter().GetResult();
            var r = new Response { status = (int)answer.StatusCode, message = answer.ReasonPhrase };
            foreach (var h in answer.Headers.Concat(answer.Content.Headers)) r.headers[h.Key] = string.Join(", ", h.Value);
            r.TotalLength = answer.Content.Headers.ContentLength ?? 0;
            lock (_lock) _message = answer;
            response = r;
            var received = OnHeadersReceived;
            if (received != null) received(this);
        }

        void ReadBody()
        {
            var watch = Stopwatch.StartNew();
            var target = OutputStream ?? new MemoryStream();
            var buffer = new byte[Math.Max(1, BufferSize)];
            using (var body = _message.Content.ReadAsStream(_cancel.Token))
            {
                int n;
                while ((n = body.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _cancel.Token.ThrowIfCancellationRequested();
                    target.Write(buffer, 0, n);
                    response.Downloaded += n;
                    var progressed = OnProgress;
                    if (progressed != null) progressed(this);
                }
            }
            if (OutputStream == null) response.bytes = ((MemoryStream)target).ToArray();
            if (watch.Elapsed.TotalSeconds > 0) Response.LastDownloadSpeed = (float)(response.Downloaded / watch.Elapsed.TotalSeconds);
        }
    }
}
