using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using brirolio.lib;

namespace brirolio.nnSync
{
    /// <summary>
    /// One action, stored as a single comma-separated record: name, operation (Copy, Move, Sync or
    /// Upload), device folder, computer folder, sort pattern, file-name pattern, masks.
    /// </summary>
    public class dbAction
    {
        public string name;
        public string operation;
        public string srcFolder;
        public string folder;
        public string sort;
        public string fname;
        public string masks;

        char[] dcs = new char[] { ',' };
        // Wildcards are rebuilt whenever masks has changed since they were made.
        string wildcardsMasks;
        Wildcard[] wildcards;
        Wildcard lastMatched;

        public dbAction(string src)
        {
            try
            {
                string[] ms = src.Split(dcs[0]).Select(s => Tools.DescreenChars(s, dcs)).ToArray();
                name = ms[0];
                operation = ms[1];
                srcFolder = ms[2];
                folder = ms[3];
                sort = ms[4];
                fname = ms[5];
                masks = ms[6];
            }
            catch (Exception ex)
            {
                Log.we(ex);
            }
        }

        /// <summary>
        /// True when a mask matches the name, or when there are no masks.
        /// </summary>
        public bool IsMatch(string fileName)
        {
            if (wildcards == null || wildcardsMasks != masks)
            {
                wildcardsMasks = masks;
                wildcards = string.IsNullOrEmpty(masks) ? new Wildcard[0] :
                    masks.Split(',').Select(s => new Wildcard(s, RegexOptions.IgnoreCase)).ToArray();
            }
            lastMatched = wildcards.FirstOrDefault(w => w.IsMatch(fileName));
            return wildcards.Length == 0 || lastMatched != null;
        }

        /// <summary>
        /// The mask that matched in the last IsMatch call; null when none did or there are no masks.
        /// </summary>
        public Wildcard LastMatchedWildcard()
        {
            return lastMatched;
        }

        public override string ToString()
        {
            return string.Join(dcs[0].ToString(),
                new string[] { name, operation, srcFolder, folder, sort, fname, masks }.Select(s => Tools.ScreenChars(s, dcs)).ToArray());
        }
    }

    // Collection keyed by action name
    public class ActionCollection : SortedDictionary<string, dbAction>
    {
        public char[] dcs = new char[] { ';' };

        public ActionCollection(string src)
        {
            if (!string.IsNullOrEmpty(src))
            {
                foreach (string s in src.Split(dcs[0]).Select(s => Tools.DescreenChars(s, dcs)))
                {
                    dbAction act = new dbAction(s);
                    Add(act.name, act);
                }
            }
        }

        public override string ToString()
        {
            return string.Join(dcs[0].ToString(), Values.Select(v => Tools.ScreenChars(v.ToString(), dcs)).ToArray());
        }
    }
}
