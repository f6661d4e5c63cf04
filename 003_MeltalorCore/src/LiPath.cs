using System.Text.RegularExpressions;

namespace Meltalor.Core
{
    public static class LiPath
    {
        private static readonly char[] seperators = { '/', '\\' };

        public static string addLastSeperator(string path, char seperator)
        {
            return path.EndsWith(seperator.ToString()) ? path : path + seperator;
        }

        public static string removeLastSeperator(string path)
        {
            return path.Length > 1 ? path.TrimEnd(seperators) : path;
        }

        public static string getFileName(string path)
        {
            path = removeLastSeperator(path);
            return path.Substring(path.LastIndexOfAny(seperators) + 1);
        }

        /// <summary>
        /// Matches a name against a pattern in which * stands for any text and ? for one character.
        /// </summary>
        public static bool isMatch(string name, string pattern)
        {
            var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name, regex, RegexOptions.IgnoreCase);
        }
    }
}
