using System.Text.RegularExpressions;

namespace brirolio.lib
{
    /// <summary>
    /// Regex made from a file mask: '*' matches any run of characters, '?' one character, the rest
    /// is literal, and the whole name must match.
    /// </summary>
    public class Wildcard : Regex
    {
        public Wildcard(string mask, RegexOptions options)
            : base(WildcardToRegex(mask), options)
        {
        }

        private static string WildcardToRegex(string mask)
        {
            return "^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }
}
