/*
 * String helpers that strip characters by filtering the characters one at a time, plus a shorthand
 * for string.Format.
 */
using System.Linq;
using UnityEngine;


public static class StringExtensions
{
    public static string RemoveWhitespace(this string input)
    {
        // char.IsWhiteSpace also matches tabs and newlines, so "a b\tc" becomes "abc".
        return new string(input
                              .ToCharArray()
                              .Where(c => !char.IsWhiteSpace(c))
                              .ToArray());
    }

    public static string RemoveUnderscore(this string input)
    {
        return new string(input
                              .ToCharArray()
                              .Where(c => c != '_')
                              .ToArray());
    }

    public static string FormatStr(this string format, params object[] args)
    {
        // "{0}-{1}".FormatStr(1, 2) returns "1-2".
        return string.Format(format, args);
    }
}
