/*
 * String helpers: a null-or-empty wrapper and a Contains taking a comparison mode, which returns
 * false for a null source.
 */
using System;

namespace Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool Contains(this string source, string toCheck, StringComparison comparison)
        {
            return source?.IndexOf(toCheck, comparison) >= 0;
        }
    }
}
