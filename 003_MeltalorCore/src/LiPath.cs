/*
 * String helpers for paths that accept both '/' and '\\' as separators, and wildcard matching of
 * names.
 */
using System.Text.RegularExpressions;

namespace Meltalor.Core
{
    public static class LiPath
    {
        private static readonly char[] separators = { '/', '\\' };

        public static string addLastSeparator(string path, char separator)
        {
            return path.EndsWith(separator.ToString()) ? path : path + separator;
        }

        public static string removeLastSeparator(string path)
        {
            // A one-character path such as "/" is kept, so a root path does not become empty.
            return path.Length > 1 ? path.TrimEnd(separators) : path;
        }

        public static string getFileName(string path)
        {
            path = removeLastSeparator(path);
            // With no separator LastIndexOfAny gives -1, so the whole path is the name; "a/b/"
            // gives "b".
            return path.Substring(path.LastIndexOfAny(separators) + 1);
        }

        /// <summary>
        /// Matches a name against a pattern in which * stands for any text and ? for one character.
        /// </summary>
        public static bool isMatch(string name, string pattern)
        {
            // Escaping first keeps all other characters literal: "*.ts" becomes ^.*\.ts$, and
            // IgnoreCase lets it match "REC.TS".
            var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name, regex, RegexOptions.IgnoreCase);
        }
    }
}
