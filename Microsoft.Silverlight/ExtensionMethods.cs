using System;
using System.Linq;

namespace Microsoft.Silverlight
{
    /// <summary>
    /// Collection of simple helper functions for string parsing
    /// </summary>
    static class ExtensionMethods
    {
        /// <summary>
        /// Gets the value after the 'match' first instance
        /// </summary>
        /// <param name="source">Source value to evaluate.</param>
        /// <param name="match">String to find and parse from.</param>
        /// <returns>Remaining string after the match, excluding the match.</returns>
        public static string After(this string source, string match)
        {
            return source.After(match, true);
        }

        /// <summary>
        /// Gets the value after the 'match' instance.
        /// </summary>
        /// <param name="source">Source value to evaluate.</param>
        /// <param name="match">String to find and parse from.</param>
        /// <param name="useFirstInstance">Bool - use the first (true) or last (false) instance</param>
        /// <returns>Remaining string after the match, excluding the match.</returns>
        public static string After(this string source, string match, bool useFirstInstance)
        {
            // A missing match returns the whole source, as Before does. A null source throws.
            int pos = (useFirstInstance) ? source.IndexOf(match) : source.LastIndexOf(match);
            if (pos < 0) return source;
            return source.Substring(pos + match.Length);
        }



        /// <summary>
        /// Gets the value before the 'match' first instance.
        /// </summary>
        /// <param name="source">Source value to evaluate.</param>
        /// <param name="match">String to find and parse from.</param>
        /// <returns>Remaining string before the first match.</returns>
        public static string Before(this string source, string match)
        {
            return source.Before(match, true);
        }

        /// <summary>
        /// Gets the value before the 'match' instance.
        /// </summary>
        /// <param name="source">Source value to evaluate.</param>
        /// <param name="match">String to find and parse from.</param>
        /// <param name="useFirstInstance">Bool - use the first (true) or last (false) instance</param>
        /// <returns>Remaining string before the match.</returns>
        public static string Before(this string source, string match, bool useFirstInstance)
        {
            // A null or empty source comes back unchanged.
            if (String.IsNullOrEmpty(source)) return source;
            int pos = (useFirstInstance) ? source.IndexOf(match) : source.LastIndexOf(match);
            // A missing match returns the whole source, so callers may call this without checking
            // first.
            if (pos < 0 || pos > source.Length) return source;
            return source.Substring(0, pos);
        }

        /// <summary>
        /// Gets the value as it goes into a Silverlight initParams list: "%", "," and "=" are
        /// percent-encoded, so the value keeps its place and the player's
        /// Uri.UnescapeDataString gives it back exactly. A null source gives an empty string.
        /// </summary>
        /// <param name="source">Source value to evaluate.</param>
        /// <returns>The encoded value.</returns>
        public static string ToInitParam(this string source)
        {
            return (source ?? string.Empty).Replace("%", "%25").Replace(",", "%2C").Replace("=", "%3D");
        }
    }
}
