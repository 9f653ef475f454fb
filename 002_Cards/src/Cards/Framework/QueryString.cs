/*
 * Parses a query into a dictionary. A leading '?' is dropped, empty pairs are skipped, and a
 * repeated name keeps its last value.
 */
using System;
using System.Collections.Generic;

namespace Cards.Framework
{
    /// <summary>
    /// The unescaped names and values of a query such as "a=b&amp;c=d".
    /// </summary>
    public class QueryString : Dictionary<string, string>
    {
        public QueryString(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splits at the first '=' only, so "a=b=c" gives a → "b=c", and "a" alone gives an
                // empty value.
                var parts = pair.Split(new[] { '=' }, 2);
                this[Unescape(parts[0])] = parts.Length == 2 ? Unescape(parts[1]) : "";
            }
        }

        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
