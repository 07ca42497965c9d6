using System;
using System.Collections.Generic;

public static partial class IEnumerableExtensions
{
    /// <summary>
    /// The first item of each key, in the source's order.
    /// </summary>
    public static IEnumerable<TSource> Distinct<TSource, TKey>(this IEnumerable<TSource> list, Func<TSource, TKey> keySelector)
    {
        var seen = new HashSet<TKey>();
        foreach (var item in list)
        {
            if (seen.Add(keySelector(item)))
            {
                yield return item;
            }
        }
    }
}
