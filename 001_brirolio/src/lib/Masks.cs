/*
 * Filters arrays of file names by a mask given either as a slash-delimited regular expression or
 * as a comma-separated list of case-insensitive wildcards. The constructor picks one mode, and the
 * two select methods keep or drop the names that match.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace brirolio.lib
{
    public class Masks
    {
        private Wildcard[] wcs;
        private Regex rx;

        public Masks(string masks)
        {
            if (masks != null && masks.Length > 0)
            {
                // A leading slash selects regex mode. Trim removes every leading and trailing
                // slash, so "/\.log$/" becomes "\.log$", and the regex is case-sensitive.
                if (masks.StartsWith("/"))
                {
                    var pattern = masks.Trim('/');
                    if (pattern.Length > 0)
                    {
                        rx = new Regex(pattern);
                    }                   
                }
                else
                {
                    // Entries are split on commas without trimming, so a space after a comma
                    // becomes part of that wildcard.
                    wcs = masks.Split(',').Select(s=>new Wildcard(s, RegexOptions.IgnoreCase)).ToArray();
                }
            }
        }

        public string[] SelectMatched(string[] files)
        {
            if (wcs != null)
            {
                return files.Where(n => wcs.Any(wc => wc.IsMatch(n))).ToArray();
            }
            if (rx != null)
            {
                return files.Where(n=>rx.IsMatch(n)).ToArray();
            }
            // With a null or empty mask, or one made only of slashes, there is no filter and the
            // input array itself is returned.
            return files;
        }

        public string[] SelectExept(string[] files)
        {
            if (wcs != null)
            {
                return files.Where(n => !wcs.Any(wc => wc.IsMatch(n))).ToArray();
            }
            if (rx != null)
            {
                return files.Where(n => !rx.IsMatch(n)).ToArray();
            }
            return files;
        }
    }
}
