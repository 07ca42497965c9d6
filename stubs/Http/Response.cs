// Stand-in for the HTTP client library's Http.Response (status, message, headers, body and download counts of a request).
using System;
using System.Collections.Generic;
using System.Text;

namespace Http
{
    public class Response
    {
        /// <summary>Bytes per second of the last finished body download.</summary>
        public static float LastDownloadSpeed { get; internal set; }

        public int status { get; internal set; }
        public string message { get; internal set; }
        /// <summary>The body, when it was not written to the request's OutputStream.</summary>
        public byte[] bytes { get; internal set; }
        internal string Text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        /// <summary>Body bytes received so far.</summary>
        public long Downloaded { get; internal set; }
        /// <summary>Content-Length of the body, 0 when the server did not say.</summary>
        public long TotalLength { get; internal set; }
        internal Dictionary<string, string> headers { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string GetHeader(string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : "";
        }
    }
}
