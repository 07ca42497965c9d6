// Stand-in for fastJSON's JSON class (the old parser: objects become Hashtable, arrays ArrayList); Newtonsoft.Json does the parsing and writing.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
    public static class JSON
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>Objects come back as Hashtable, arrays as ArrayList, integers as long, other numbers as double; empty text gives null.</summary>
        public static object Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return ToPlain(JToken.ReadFrom(reader));
        }

        public static string ToJSON(object obj) { return JsonConvert.SerializeObject(obj, Formatting.None, Settings); }

        public static string ToNiceJSON(object obj) { return JsonConvert.SerializeObject(obj, Formatting.Indented, Settings); }

        static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var table = new Hashtable();
                    foreach (var p in (JObject)token) table[p.Key] = ToPlain(p.Value);
                    return table;
                case JTokenType.Array:
                    var list = new ArrayList();
                    foreach (var item in (JArray)token) list.Add(ToPlain(item));
                    return list;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
