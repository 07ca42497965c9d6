// Stand-in for the Realtime messaging client (Realtime.Ortc: IOrtcClient, OrtcFactory, UnityOrtcStartup and the client delegates).
//
// The client talks plain HTTP to the game-server stand-in, whose base address comes from the
// environment variable GAME_SERVER_URL (default http://127.0.0.1:8787/); the cluster/url that
// the game sets is only logged. It uses two endpoints:
//   POST {base}ortc/send   body {"channel":"<channel>","message":"<text>","metadata":"<connection metadata>"}
//                          -> any 2xx status once the message is stored.
//   GET  {base}ortc/poll?channels=<c1,c2,...>&after=<id>   (channels comma-separated, URL-escaped)
//                          -> {"last":<highest message id stored>,
//                              "messages":[{"id":<id>,"channel":"<channel>","message":"<text>"}, ...]}
//                          with the messages of those channels whose id is above <id>, in id order.
// Connect polls once with no channels to learn "last", so only messages sent after connecting
// arrive. While connected it polls every second. Callbacks run on the engine's main thread: the
// dispatcher object that UnityOrtcStartup.ConfigureOrtc creates hands them over each frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Realtime.Ortc
{
    public delegate void OnConnectedDelegate();
    public delegate void OnDisconnectedDelegate();
    public delegate void OnReconnectingDelegate();
    public delegate void OnReconnectedDelegate();
    public delegate void OnSubscribedDelegate(string channel);
    public delegate void OnUnsubscribedDelegate(string channel);
    public delegate void OnExceptionDelegate(Exception ex);
    public delegate void OnMessageDelegate(string channel, string message);

    public interface IOrtcClient
    {
        string Url { get; set; }
        string ClusterUrl { get; set; }
        string ConnectionMetadata { get; set; }
        string AnnouncementSubChannel { get; set; }
        int ConnectionTimeout { get; set; }
        bool HeartbeatActive { get; set; }
        bool IsConnected { get; }
        bool IsConnecting { get; }

        event OnConnectedDelegate OnConnected;
        event OnDisconnectedDelegate OnDisconnected;
        event OnReconnectingDelegate OnReconnecting;
        event OnReconnectedDelegate OnReconnected;
        event OnSubscribedDelegate OnSubscribed;
        event OnUnsubscribedDelegate OnUnsubscribed;
        event OnExceptionDelegate OnException;

        void Connect(string applicationKey, string authenticationToken);
        void Disconnect();
        void Subscribe(string channel, bool subscribeOnReconnected, OnMessageDelegate onMessage);
        void Unsubscribe(string channel);
        bool IsSubscribed(string channel);
        void Send(string channel, string message);
    }

    public static class OrtcFactory
    {
        public static IOrtcClient Create() { return new HttpOrtcClient(); }
    }

    public static class UnityOrtcStartup
    {
        /// <summary>Creates (once) the object that runs the client callbacks on the main thread.</summary>
        public static void ConfigureOrtc()
        {
            if (OrtcDispatcher.Instance != null) return;
            var go = new GameObject("OrtcDispatcher");
            UnityEngine.Object.DontDestroyOnLoad(go);
            OrtcDispatcher.Instance = go.AddComponent<OrtcDispatcher>();
        }
    }

    public class OrtcDispatcher : MonoBehaviour
    {
        internal static OrtcDispatcher Instance;
        internal static readonly ConcurrentQueue<Action> Pending = new ConcurrentQueue<Action>();

        void Update()
        {
            Action a;
            while (Pending.TryDequeue(out a)) a();
        }
    }

    class HttpOrtcClient : IOrtcClient
    {
        static readonly HttpClient http = new HttpClient();

        readonly Dictionary<string, OnMessageDelegate> channels = new Dictionary<string, OnMessageDelegate>();
        CancellationTokenSource running;
        Task sending = Task.CompletedTask;
        long last;

        public string Url { get; set; }
        public string ClusterUrl { get; set; }
        public string ConnectionMetadata { get; set; }
        public string AnnouncementSubChannel { get; set; }
        public int ConnectionTimeout { get; set; }
        /// <summary>
        /// HeartbeatActive is only stored and no heartbeat is ever sent. The Realtime client uses
        /// it to keep its connection alive.
        /// </summary>
        public bool HeartbeatActive { get; set; }
        public bool IsConnected { get; private set; }
        public bool IsConnecting { get; private set; }

        public event OnConnectedDelegate OnConnected;
        public event OnDisconnectedDelegate OnDisconnected;
        public event OnReconnectingDelegate OnReconnecting;
        public event OnReconnectedDelegate OnReconnected;
        public event OnSubscribedDelegate OnSubscribed;
        public event OnUnsubscribedDelegate OnUnsubscribed;
        public event OnExceptionDelegate OnException;

        static Uri BaseAddress
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
                if (string.IsNullOrEmpty(url)) url = "http://127.0.0.1:8787/";
                return new Uri(url.EndsWith("/") ? url : url + "/");
            }
        }

        static void Post(Action a) { OrtcDispatcher.Pending.Enqueue(a); }

        void Fail(Exception ex) { Post(() => { if (OnException != null) OnException(ex); }); }

        /// <summary>
        /// applicationKey and authenticationToken are never read, so any values connect. The
        /// Realtime client sends them to the cluster to authenticate.
        /// </summary>
        public void Connect(string applicationKey, string authenticationToken)
        {
            if (IsConnected || IsConnecting) return;
            Debug.Log("[Ortc] connecting to " + BaseAddress + " (game asked for " + (ClusterUrl ?? Url) + ")");
            IsConnecting = true;
            var cts = running = new CancellationTokenSource();
            Task.Run(async () =>
            {
                try
                {
                    last = (long)(await Poll(new string[0], 0, cts.Token))["last"];
                    IsConnecting = false;
                    if (cts.IsCancellationRequested) return;
                    IsConnected = true;
                    Post(() => { if (OnConnected != null) OnConnected(); });
                    await PollLoop(cts.Token);
                }
                catch (Exception ex)
                {
                    IsConnecting = false;
                    if (!cts.IsCancellationRequested) Fail(ex);
                }
            });
        }

        async Task<JObject> Poll(IEnumerable<string> names, long after, CancellationToken token)
        {
            var query = "ortc/poll?channels=" + Uri.EscapeDataString(string.Join(",", names)) + "&after=" + after;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(TimeSpan.FromSeconds(ConnectionTimeout > 0 ? ConnectionTimeout : 5));
                var response = await http.GetAsync(new Uri(BaseAddress, query), timeout.Token);
                response.EnsureSuccessStatusCode();
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        async Task PollLoop(CancellationToken token)
        {
            bool lost = false;
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(1000, token).ContinueWith(_ => { });
                if (token.IsCancellationRequested) return;
                string[] names;
                lock (channels) names = channels.Keys.ToArray();
                try
                {
                    var answer = await Poll(names, last, token);
                    if (lost) Post(() => { if (OnReconnected != null) OnReconnected(); });
                    lost = false;
                    foreach (var m in answer["messages"])
                    {
                        string channel = (string)m["channel"], text = (string)m["message"];
                        last = Math.Max(last, (long)m["id"]);
                        Post(() =>
                        {
                            OnMessageDelegate handler;
                            lock (channels) channels.TryGetValue(channel, out handler);
                            if (handler != null) handler(channel, text);
                        });
                    }
                    last = Math.Max(last, (long)answer["last"]);
                }
                catch (Exception) when (!token.IsCancellationRequested)
                {
                    if (!lost) Post(() => { if (OnReconnecting != null) OnReconnecting(); });
                    lost = true;
                }
            }
        }

        public void Disconnect()
        {
            if (running != null) running.Cancel();
            bool was = IsConnected || IsConnecting;
            IsConnected = IsConnecting = false;
            lock (channels) channels.Clear();
            if (was) Post(() => { if (OnDisconnected != null) OnDisconnected(); });
        }

        /// <summary>
        /// subscribeOnReconnected is ignored. A failed poll drops no subscription, so every channel
        /// keeps its handler through OnReconnecting and OnReconnected. The Realtime client restores
        /// only the channels subscribed with that flag set to true after a reconnect.
        /// </summary>
        public void Subscribe(string channel, bool subscribeOnReconnected, OnMessageDelegate onMessage)
        {
            if (!IsConnected) { Fail(new InvalidOperationException("Not connected")); return; }
            lock (channels) channels[channel] = onMessage;
            Post(() => { if (OnSubscribed != null) OnSubscribed(channel); });
        }

        public void Unsubscribe(string channel)
        {
            bool removed;
            lock (channels) removed = channels.Remove(channel);
            if (removed) Post(() => { if (OnUnsubscribed != null) OnUnsubscribed(channel); });
        }

        public bool IsSubscribed(string channel)
        {
            lock (channels) return channels.ContainsKey(channel);
        }

        public void Send(string channel, string message)
        {
            if (!IsConnected) { Fail(new InvalidOperationException("Not connected")); return; }
            var body = new JObject { ["channel"] = channel, ["message"] = message, ["metadata"] = ConnectionMetadata }.ToString();
            // One send after the other, so a client's messages arrive in the order it sent them.
            lock (channels) sending = sending.ContinueWith(async _ =>
            {
                try
                {
                    var response = await http.PostAsync(new Uri(BaseAddress, "ortc/send"), new StringContent(body, Encoding.UTF8, "application/json"));
                    response.EnsureSuccessStatusCode();
                }
                catch (Exception ex) { Fail(ex); }
            }).Unwrap();
        }
    }
}
