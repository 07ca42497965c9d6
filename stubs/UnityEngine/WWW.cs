// Stand-in for the engine's WWW (UnityEngine): a real HTTP GET (System.Net.Http) done in the background.
using System;
using System.IO;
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
        long m_received, m_total = -1;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(() => Fetch(url));
        }

        async Task Fetch(string address)
        {
            try
            {
                if (address.StartsWith("file://"))
                {
                    m_bytes = File.ReadAllBytes(new Uri(address).LocalPath);
                    return;
                }
                var req = new HttpRequestMessage(HttpMethod.Get, address);
                using (HttpResponseMessage resp = await s_client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
                {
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
        public int size { get { return m_done ? m_bytes.Length : 0; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
        public string text { get { return m_done ? Encoding.UTF8.GetString(m_bytes) : ""; } }
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        /// <summary>
        /// Unity gives a texture that cannot be read back here; this stub returns the same readable
        /// texture as texture.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }
        /// <summary>
        /// Unlike Unity, which decodes the downloaded audio, this returns a clip with no samples,
        /// named by the URL; the bytes and both flags are ignored.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD) { return AudioClip.Create(url, 0, 1, 44100, false); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD); }
        /// <summary>
        /// Unity aborts a download still in progress and frees it; this stub does nothing, and the
        /// background fetch runs on.
        /// </summary>
        public void Dispose() { }
        public static string EscapeURL(string s) { return WebUtility(s); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString((s ?? "").Replace("+", " ")); }
        static string WebUtility(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
    }
}
