using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using UnityEngine;

/// <summary>
/// An object read from and written to the servers' JSON. The JSON keys are the members' own names,
/// taken from lambdas (GetMemberName(() => this.user_id) gives "user_id"), and every value travels
/// as text. Times are written in TimeFormat.
/// </summary>
public abstract class LambdaJsonConverter
{
    protected const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

    private string _jsonData = "{}";

    /// <summary>
    /// The object as JSON: here the JSON it was last given.
    /// </summary>
    public virtual string JsonData
    {
        get { return _jsonData; }
        protected set { _jsonData = value; }
    }

    /// <summary>
    /// Takes the values of a JSON object; false when the text is no JSON object or an empty one.
    /// </summary>
    public virtual bool InsertJsonData(string jsonStr)
    {
        var hashData = MiniJSON.jsonDecode(jsonStr) as Hashtable;
        if (hashData == null || hashData.Count == 0)
            return false;
        JsonData = jsonStr;
        return true;
    }

    public virtual void Print()
    {
        Debug.Log(GetType().Name + ": " + JsonData);
    }

    /// <summary>
    /// The name of the member the lambda reads.
    /// </summary>
    protected string GetMemberName<T>(Expression<Func<T>> member)
    {
        Expression body = member.Body;
        if (body is UnaryExpression)
            body = ((UnaryExpression)body).Operand;
        return ((MemberExpression)body).Member.Name;
    }

    /// <summary>
    /// Text made short for sending: gzip, then base64.
    /// </summary>
    protected static string Compress(string text)
    {
        using (var packed = new MemoryStream())
        {
            using (var gzip = new GZipStream(packed, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(packed.ToArray());
        }
    }

    /// <summary>
    /// The text that Compress made; empty when the text is not such.
    /// </summary>
    protected static string Decompress(string text)
    {
        try
        {
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                return reader.ReadToEnd();
        }
        catch (FormatException)
        {
            return string.Empty;
        }
        catch (InvalidDataException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Text with its HTML character references ("&amp;", "&#39;") turned back into characters.
    /// </summary>
    public string DecodeHtmlChars(string text)
    {
        return WebUtility.HtmlDecode(text);
    }

    /// <summary>
    /// The value under key as text; null when the key is missing or its value is null.
    /// </summary>
    protected string GetHashData(Hashtable hashData, string key)
    {
        object value = hashData.ContainsKey(key) ? hashData[key] : null;
        return value == null ? null : value.ToString();
    }
}
