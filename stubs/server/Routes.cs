// Stand-in for the game's servers: the route table (protocol batch, bundle files, shared images, connection check, chat).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public static class ServerRoutes
    {
        public static void Register()
        {
            GameServer.Routes["POST request-unity.php"] = ProtocolBatch;
            GameServer.Routes["GET bundles/"] = BundleFile;
            GameServer.Routes["GET share/"] = SharedImage;
            GameServer.Routes["GET event/"] = SharedImage;
            GameServer.Routes["GET contest/"] = Contests.Picture;
            GameServer.Routes["GET connection_testing.txt"] = r => ServerResponse.Text("1", "text/plain");
            GameServer.Routes["GET geo/json"] = r => ServerResponse.Text(new JObject { ["countryCode"] = GameServer.Current.CountryCode }.ToString(Formatting.None));
            GameServer.Routes["POST ortc/send"] = OrtcSend;
            GameServer.Routes["GET ortc/poll"] = OrtcPoll;
            Social.Register();
            Contests.Register();
            Friends.Register();
        }

        /// <summary>
        /// The game's protocol batch: a JSON array of calls {id, type, data:{module, params}} in the
        /// form field "{}". The answer is a header whose children answer each call by its id.
        /// </summary>
        private static ServerResponse ProtocolBatch(ServerRequest request)
        {
            var calls = JArray.Parse(FormField(request, "{}"));
            var children = new JArray();
            foreach (JObject call in calls)
            {
                var data = call["data"] as JObject ?? new JObject();
                var module = (string)data["module"];
                var parameters = data["params"] as JObject ?? new JObject();
                JObject answer;
                if (module == "protocol_domain_model")
                    answer = DomainModels.Call(parameters);
                else
                    answer = new JObject { ["exception"] = new JObject { ["message"] = "unknown module " + module } };
                children.Add(new JObject
                {
                    ["type"] = "protocol",
                    ["requestId"] = call["id"],
                    ["data"] = answer,
                    ["children"] = new JArray()
                });
            }
            return ServerResponse.Text(new JObject { ["type"] = "header", ["build"] = 1, ["children"] = children }.ToString(Formatting.None));
        }

        /// <summary>A form field of a url-encoded or multipart body (the whole body when it is neither).</summary>
        public static string FormField(ServerRequest request, string name)
        {
            var contentType = request.ContentType ?? string.Empty;
            var text = request.BodyText;
            if (contentType.StartsWith("multipart/form-data"))
            {
                var boundary = "--" + contentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
                foreach (var part in text.Split(new[] { boundary }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (split < 0) continue;
                    if (part.Substring(0, split).Contains("name=\"" + name + "\""))
                        return part.Substring(split + 4).TrimEnd('\r', '\n', '-');
                }
                return null;
            }
            if (contentType.StartsWith("application/x-www-form-urlencoded") || text.Contains("="))
            {
                foreach (var pair in text.Split('&'))
                {
                    var eq = pair.IndexOf('=');
                    if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name)
                        return WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            }
            return text;
        }

        private static ServerResponse BundleFile(ServerRequest request)
        {
            var server = GameServer.Current;
            var name = Path.GetFileName(request.Path.Substring("bundles/".Length));
            byte[] generated = null;
            server.WithState(() => server.Generated.TryGetValue(name, out generated));
            if (generated != null)
                return FileAnswer(request, generated);
            var path = Path.Combine(server.BundleFolder, name);
            if (!File.Exists(path))
                return ServerResponse.NotFound(request.Path);
            return FileAnswer(request, File.ReadAllBytes(path));
        }

        /// <summary>An outfit image shared through the contest system, or a loop event's challenge picture, by the path its upload answered.</summary>
        private static ServerResponse SharedImage(ServerRequest request)
        {
            var server = GameServer.Current;
            byte[] bytes = null;
            server.WithState(() => server.Uploads.TryGetValue(request.Path, out bytes));
            return bytes == null ? ServerResponse.NotFound(request.Path) : FileAnswer(request, bytes);
        }

        /// <summary>
        /// A file, or its rest from the offset of a "Range: bytes=N-" request (206; 416 when N is
        /// past the end), as the downloader resumes a partial file.
        /// </summary>
        internal static ServerResponse FileAnswer(ServerRequest request, byte[] bytes)
        {
            string range;
            long from;
            if (request.Headers.TryGetValue("Range", out range) && range.StartsWith("bytes=") && range.EndsWith("-")
                && long.TryParse(range.Substring(6, range.Length - 7), out from) && from > 0)
            {
                if (from >= bytes.Length)
                    return new ServerResponse { Status = 416, ContentType = "application/octet-stream" };
                return new ServerResponse { Status = 206, ContentType = "application/octet-stream", Body = bytes.Skip((int)from).ToArray() };
            }
            return new ServerResponse { ContentType = "application/octet-stream", Body = bytes };
        }

        private static ServerResponse OrtcSend(ServerRequest request)
        {
            var server = GameServer.Current;
            var message = JObject.Parse(request.BodyText);
            server.WithState(() =>
            {
                var id = server.ChatMessages.Count == 0 ? 1 : server.ChatMessages[server.ChatMessages.Count - 1].Item1 + 1;
                server.ChatMessages.Add(Tuple.Create(id, (string)message["channel"], (string)message["message"]));
                return id;
            });
            return ServerResponse.Text("{}");
        }

        private static ServerResponse OrtcPoll(ServerRequest request)
        {
            var server = GameServer.Current;
            string channelList, afterText;
            request.Query.TryGetValue("channels", out channelList);
            request.Query.TryGetValue("after", out afterText);
            var channels = new HashSet<string>((channelList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            long after;
            long.TryParse(afterText, out after);
            var answer = server.WithState(() => new JObject
            {
                ["last"] = server.ChatMessages.Count == 0 ? 0 : server.ChatMessages[server.ChatMessages.Count - 1].Item1,
                ["messages"] = new JArray(server.ChatMessages
                    .Where(m => m.Item1 > after && channels.Contains(m.Item2))
                    .Select(m => new JObject { ["id"] = m.Item1, ["channel"] = m.Item2, ["message"] = m.Item3 }))
            });
            return ServerResponse.Text(answer.ToString(Formatting.None));
        }
    }
}
