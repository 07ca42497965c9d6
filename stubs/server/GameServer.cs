// Stand-in for the game's servers: one HTTP listener on 127.0.0.1 with a route table.
//
// Base address: the setting GAME_SERVER_URL (default http://127.0.0.1:8787/). Tests call
// GameServer.Start(port); the player calls GameServer.StartFromSetting(), which starts it only when
// the setting names this machine and nothing listens there yet.
// Routes (paths relative to the base; see Routes.cs and DomainModels.cs):
//   POST api/request-unity.php   the game's protocol batch (form field "{}" = JSON array of calls);
//                                domain-model calls are answered from the table in DomainModels.cs
//   GET  bundles/<file>          a bundle file from BundleFolder (setting GAME_SERVER_BUNDLES)
//   GET  share/<n>.jpg, contest/<id>/<record>.jpg  shared outfit images and contest entries (Contests.cs)
//   GET  connection_testing.txt  the connection check
//   GET  geo/json                the player's country (CountryCode, setting GAME_SERVER_COUNTRY)
//   POST ortc/send, GET ortc/poll the chat endpoints of the Ortc stand-in
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServerStandIn
{
    /// <summary>What a route gets: method, path below the base, query, body.</summary>
    public class ServerRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public string ContentType;
        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }
    }

    /// <summary>What a route answers.</summary>
    public class ServerResponse
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];

        public static ServerResponse Text(string text, string contentType = "application/json")
        {
            return new ServerResponse { ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static ServerResponse NotFound(string what)
        {
            var r = Text("not found: " + what, "text/plain");
            r.Status = 404;
            return r;
        }
    }

    public class GameServer : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:8787/";

        /// <summary>Routes by "METHOD path" (path below the base, no leading slash).</summary>
        public static readonly Dictionary<string, Func<ServerRequest, ServerResponse>> Routes = new Dictionary<string, Func<ServerRequest, ServerResponse>>();

        /// <summary>The folder whose files are the bundles on offer.</summary>
        public string BundleFolder;

        /// <summary>Statistics events received: data model action and its named arguments.</summary>
        public readonly List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();

        /// <summary>Files the stand-in made (the bundle info database), served under bundles/ by name.</summary>
        public readonly Dictionary<string, byte[]> Generated = new Dictionary<string, byte[]>();

        /// <summary>Uploaded files by name (customer-service attachments).</summary>
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();

        /// <summary>Chat messages: id, channel, text.</summary>
        public readonly List<Tuple<long, string, string>> ChatMessages = new List<Tuple<long, string, string>>();

        /// <summary>The country the geo lookup reports for the player (setting GAME_SERVER_COUNTRY).</summary>
        public string CountryCode = Environment.GetEnvironmentVariable("GAME_SERVER_COUNTRY") ?? "US";

        /// <summary>Every call received, "METHOD path", in order.</summary>
        public readonly List<string> Log = new List<string>();

        public int Port { get; private set; }
        public string BaseUrl { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

        public static GameServer Current { get; private set; }

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();

        static GameServer()
        {
            ServerRoutes.Register();
        }

        private GameServer(int port)
        {
            Port = port;
            BundleFolder = Environment.GetEnvironmentVariable("GAME_SERVER_BUNDLES") ?? Path.Combine(Path.GetTempPath(), "game-server-bundles");
            Directory.CreateDirectory(BundleFolder);
        }

        /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port).</summary>
        public static GameServer Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new GameServer(port);
            server._listener.Prefixes.Add(server.BaseUrl);
            server._listener.Start();
            new Thread(server.Loop) { IsBackground = true, Name = "GameServer" }.Start();
            Current = server;
            return server;
        }

        /// <summary>
        /// Starts the stand-in at the address of the setting GAME_SERVER_URL when that names this
        /// machine and nothing listens there; returns null otherwise.
        /// </summary>
        public static GameServer StartFromSetting()
        {
            var uri = new Uri(Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? DefaultUrl);
            if (!uri.IsLoopback)
                return null;
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, uri.Port);
                    return null;
                }
            }
            catch (SocketException)
            {
                return Start(uri.Port);
            }
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = new ServerRequest
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath.TrimStart('/'),
                ContentType = context.Request.ContentType
            };
            foreach (string key in context.Request.Headers.Keys)
                if (key != null) request.Headers[key] = context.Request.Headers[key];
            foreach (string key in context.Request.QueryString.Keys)
                if (key != null) request.Query[key] = context.Request.QueryString[key];
            using (var body = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(body);
                request.Body = body.ToArray();
            }
            lock (Log) Log.Add(request.Method + " " + request.Path);

            ServerResponse response;
            try
            {
                response = Route(request);
            }
            catch (Exception e)
            {
                response = ServerResponse.Text(e.ToString(), "text/plain");
                response.Status = 500;
            }
            try
            {
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        private ServerResponse Route(ServerRequest request)
        {
            Func<ServerRequest, ServerResponse> route;
            if (Routes.TryGetValue(request.Method + " " + request.Path, out route))
                return route(request);
            // a route may also name a folder: "GET bundles/" serves everything below it
            foreach (var pair in Routes)
                if (pair.Key.EndsWith("/") && (request.Method + " " + request.Path).StartsWith(pair.Key))
                    return pair.Value(request);
            // the protocol endpoint answers under any base path (api/, ACP/, ...)
            if (request.Path.EndsWith("request-unity.php") && Routes.TryGetValue("POST request-unity.php", out route))
                return route(request);
            return ServerResponse.NotFound(request.Method + " " + request.Path);
        }

        /// <summary>State that routes keep, under one lock.</summary>
        public T WithState<T>(Func<T> action)
        {
            lock (_lock) return action();
        }

        public void Dispose()
        {
            if (Current == this) Current = null;
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
