/*
 * Adds extension helpers for picking random elements, sorting without LINQ ordering, and searching
 * a Transform hierarchy for components. The two GetRandomElement overloads share one static
 * Random. Both ordering methods build a key comparison and pass it to Sort, which copies the input
 * into a new List before sorting it. The Transform helpers recurse depth-first through children,
 * checking the current transform before its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class IEnumerableExtensions
{
    private static System.Random random = new System.Random();

    #region Generators

    public static T GetRandomElement<T>( this IEnumerable<T> list )
    {
        // The sequence is enumerated once for Count and again by ElementAt; an empty sequence
        // gives default(T).
        int count = list.Count();
        if (count == 0)
        {
            return default(T);
        }
        return list.ElementAt(random.Next(count));
    }

    public static T GetRandomElement<T>( this IEnumerable<T> list, int start )
    {
        // Only elements from index start onward are eligible: with 5 elements and start 2, count
        // is 3 and the index is 2 plus Next(3), so 2 to 4. If start is at or past the end,
        // default(T) is returned.
        int count = list.Count() - start;
        if (count <= 0)
        {
            return default( T );
        }

        return list.ElementAt( start + random.Next( count ) );
    }

    #endregion

    #region Linqless operations

    public static IEnumerable<TSource> LinqlessOrderBy<TSource, TKey>(this IEnumerable<TSource> list, Func<TSource, TKey> keySelector)
        where TKey : IComparable
    {
        // Keys are recomputed on every comparison rather than cached.
        return Sort(list, (first, second) =>
        {
            TKey firstKey = keySelector(first);
            TKey secondKey = keySelector(second);
            return firstKey.CompareTo(secondKey);
        });
    }
    
    public static IEnumerable<TSource> LinqlessOrderByDescending<TSource, TKey>(this IEnumerable<TSource> list, Func<TSource, TKey> keySelector)
        where TKey : IComparable
    {
        return Sort(list, (first, second) =>
        {
            TKey firstKey = keySelector(first);
            TKey secondKey = keySelector(second);
            // Swapping the operands reverses the order, giving descending results.
            return secondKey.CompareTo(firstKey);
        });
    }
    
    private static IEnumerable<TSource> Sort<TSource>(IEnumerable<TSource> list, Comparison<TSource> comparison)
    {
        // Copying into a new list leaves the source unchanged; List.Sort is not stable, so equal
        // keys may change relative order.
        List<TSource> result = new List<TSource>();
        foreach (TSource element in list)
        {
            result.Add( element );
        }

        result.Sort(comparison);
        return result;
    }

    #endregion
}

public static class TransformExtensions
{
    #region Public interface

    /// <summary>
    /// Results are in pre-order: this transform's component first, then each child's subtree in
    /// child order, with at most one component per transform.
    /// </summary>
    public static IList<T> GetComponentsInAllChildren<T>( this Transform root ) where T : MonoBehaviour
    {
        List<T> result = new List<T>();
        T component = root.GetComponent<T>();
        if (component != null)
        {
            result.Add( component );
        }

        for (int childIndex = 0; childIndex < root.childCount; ++childIndex)
        {
            result.AddRange( root.GetChild( childIndex ).GetComponentsInAllChildren<T>() );
        }

        return result;
    }

    public static T GetComponentInAllChildren<T>(this Transform root) where T : MonoBehaviour
    {
        T component = root.GetComponent<T>();
        if( component != null )
        {
            return component;
        }

        // Stops at the first child subtree that yields a match; if none does, component is still
        // null after the loop and null is returned.
        for( int i = 0; i < root.childCount; ++i )
        {
            component = root.GetChild( i ).GetComponentInAllChildren<T>();
            if( component != null )
            {
                break;
            }
        }

        return component;
    }

    #endregion
}
