// Stand-in for the MiniJSON class (jsonDecode/jsonEncode: Hashtable, ArrayList, double numbers) and its string/collection extensions; Newtonsoft.Json does the parsing and writing.
using System;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
    /// <summary>Objects become Hashtable, arrays ArrayList, every number double; null when the text is no valid JSON.</summary>
    public static object jsonDecode(string json)
    {
        if (json == null) return null;
        try
        {
            var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
            var token = JToken.ReadFrom(reader);
            while (reader.Read()) if (reader.TokenType != JsonToken.Comment) return null;
            return ToPlain(token);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Writes dictionaries, lists and arrays, strings, chars, booleans and numbers; null when something else is met.</summary>
    public static string jsonEncode(object json)
    {
        try { return ToToken(json).ToString(Formatting.None); }
        catch (NotSupportedException) { return null; }
    }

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
            case JTokenType.Integer:
            case JTokenType.Float:
                return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
            case JTokenType.Null:
                return null;
            default:
                return ((JValue)token).Value;
        }
    }

    static JToken ToToken(object value)
    {
        if (value == null) return JValue.CreateNull();
        if (value is string || value is char || value is bool) return new JValue(value);
        if (value is IDictionary)
        {
            var obj = new JObject();
            foreach (DictionaryEntry e in (IDictionary)value) obj[e.Key.ToString()] = ToToken(e.Value);
            return obj;
        }
        if (value is IEnumerable)
        {
            var arr = new JArray();
            foreach (var item in (IEnumerable)value) arr.Add(ToToken(item));
            return arr;
        }
        if (value is float || value is double || value is decimal)
        {
            // Numbers are written as MiniJSON writes a double: whole values without a fraction.
            double d = Convert.ToDouble(value);
            return Math.Floor(d) == d && Math.Abs(d) < 9007199254740992d ? new JValue((long)d) : new JValue(d);
        }
        if (value.GetType().IsPrimitive) return new JValue(Convert.ToInt64(value));
        throw new NotSupportedException("MiniJSON cannot encode " + value.GetType());
    }
}

public static class MiniJsonExtensions
{
    public static string jsonEncode(this Hashtable obj) { return MiniJSON.jsonEncode(obj); }
    public static string jsonEncode(this ArrayList obj) { return MiniJSON.jsonEncode(obj); }
    public static string toJson(this IDictionary obj) { return MiniJSON.jsonEncode(obj); }
    public static string toJson(this IList obj) { return MiniJSON.jsonEncode(obj); }
    public static object jsonDecode(this string str) { return MiniJSON.jsonDecode(str); }
    public static Hashtable hashtableFromJson(this string str) { return MiniJSON.jsonDecode(str) as Hashtable; }
}
