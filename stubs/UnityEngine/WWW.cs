// Stand-in for the engine's WWW and WWWForm (UnityEngine): real HTTP (System.Net.Http) done in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.All }) { Timeout = TimeSpan.FromSeconds(60) };
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>();
        long m_received, m_total = -1;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(url, postData, headers));
        }

        async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (address.StartsWith("file://"))
                {
                    m_bytes = File.ReadAllBytes(new Uri(address).LocalPath);
                    return;
                }
                var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, address);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                if (postData != null && req.Content.Headers.ContentType == null) req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                using (HttpResponseMessage resp = await s_client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
                {
                    var hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    hs["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    m_responseHeaders = hs;
                    m_total = resp.Content.Headers.ContentLength ?? -1;
                    var ms = new MemoryStream();
                    using (Stream s = await resp.Content.ReadAsStreamAsync())
                    {
                        var buf = new byte[16384]; int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0) { ms.Write(buf, 0, n); m_received += n; }
                    }
                    m_bytes = ms.ToArray();
                    if ((int)resp.StatusCode >= 400) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e) { m_error = e.InnerException?.Message ?? e.Message; }
            finally { m_done = true; }
        }

        public override bool keepWaiting { get { return !m_done; } }
        public string url { get; private set; }
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_done ? 1f : m_total > 0 ? (float)m_received / m_total : 0f; } }
        public float uploadProgress { get { return m_done ? 1f : 0f; } }
        public int bytesDownloaded { get { return (int)m_received; } }
        public int size { get { return m_done ? m_bytes.Length : 0; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
        public string text { get { return m_done ? Encoding.UTF8.GetString(m_bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return m_done ? m_responseHeaders : new Dictionary<string, string>(); } }
        public ThreadPriority threadPriority { get; set; }
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public Texture2D textureNonReadable { get { return texture; } }
        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
        public AudioClip audioClip { get { return GetAudioClip(false); } }
        public AudioClip GetAudioClip(bool threeD) { return AudioClip.Create(url, 0, 1, 44100, false); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD); }
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) { return GetAudioClip(threeD); }
        public AssetBundle assetBundle { get { return AssetBundle.LoadFromMemory(bytes); } }
        public void Dispose() { }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
        public static string EscapeURL(string s) { return WebUtility(s); }
        public static string EscapeURL(string s, Encoding e) { return WebUtility(s); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace("+", " ")); }
        public static string UnEscapeURL(string s, Encoding e) { return UnEscapeURL(s); }
        static string WebUtility(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> m_fields = new List<KeyValuePair<string, byte[]>>();
        readonly List<string> m_fileNames = new List<string>();
        readonly List<string> m_types = new List<string>();
        readonly string m_boundary = "----form" + Guid.NewGuid().ToString("N").Substring(0, 16);
        bool m_multipart;

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { Add(fieldName, e.GetBytes(value ?? ""), null, null); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { m_multipart = true; Add(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"); }
        void Add(string name, byte[] value, string fileName, string type) { m_fields.Add(new KeyValuePair<string, byte[]>(name, value)); m_fileNames.Add(fileName); m_types.Add(type); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded" } }; }
        }
        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                for (int i = 0; i < m_fields.Count; i++)
                {
                    if (!m_multipart)
                    {
                        string part = (i > 0 ? "&" : "") + WWW.EscapeURL(m_fields[i].Key) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_fields[i].Value));
                        Write(ms, part);
                        continue;
                    }
                    Write(ms, "--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + m_fields[i].Key + "\"" + (m_fileNames[i] != null ? "; filename=\"" + m_fileNames[i] + "\"" : "") + "\r\n");
                    Write(ms, "Content-Type: " + (m_types[i] ?? "text/plain; charset=\"utf-8\"") + "\r\n\r\n");
                    ms.Write(m_fields[i].Value, 0, m_fields[i].Value.Length);
                    Write(ms, "\r\n");
                }
                if (m_multipart) Write(ms, "--" + m_boundary + "--\r\n");
                return ms.ToArray();
            }
        }
        static void Write(Stream s, string text) { byte[] b = Encoding.UTF8.GetBytes(text); s.Write(b, 0, b.Length); }
    }
}
