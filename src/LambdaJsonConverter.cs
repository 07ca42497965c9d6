using System;
using System.Collections;
using System.Linq.Expressions;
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
    /// The value under key as text; null when the key is missing or its value is null.
    /// </summary>
    protected string GetHashData(Hashtable hashData, string key)
    {
        object value = hashData.ContainsKey(key) ? hashData[key] : null;
        return value == null ? null : value.ToString();
    }
}
