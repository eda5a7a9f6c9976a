using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Text;

namespace brirolio.lib
{
    public static class Tools
    {
        private const char ESCAPE = '%';

        /// <summary>
        /// Writes each of chars, and the escape char '%', as %XX (its hex code), so the result holds
        /// none of chars and can be split on them. Screening again at an outer level escapes the
        /// inner '%', so levels nest. Null gives "".
        /// </summary>
        public static string ScreenChars(string s, char[] chars)
        {
            if (s == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == ESCAPE || chars.Contains(c))
                {
                    sb.Append(Uri.HexEscape(c));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses ScreenChars. Every '%' in screened text starts an escape, so all are decoded.
        /// </summary>
        public static string DescreenChars(string s, char[] chars)
        {
            if (s == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < s.Length)
            {
                if (Uri.IsHexEncoding(s, i))
                {
                    sb.Append(Uri.HexUnescape(s, ref i));
                }
                else
                {
                    sb.Append(s[i++]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sets settings from arguments "Name=Value" (a leading '/' or '-' allowed); a bare "/Name"
        /// sets a bool setting to true. Names are case-insensitive; unknown names and bad values
        /// are logged and skipped.
        /// </summary>
        public static void ParseCommandLine(string[] args, ApplicationSettingsBase settings)
        {
            foreach (string arg in args)
            {
                string a = arg.TrimStart('/', '-');
                int eq = a.IndexOf('=');
                string name = eq < 0 ? a : a.Substring(0, eq);
                SettingsProperty prop = settings.Properties.Cast<SettingsProperty>()
                    .FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (prop == null)
                {
                    Log.ww("Unknown parameter: {0}", arg);
                    continue;
                }
                try
                {
                    if (eq < 0)
                    {
                        if (prop.PropertyType != typeof(bool))
                        {
                            throw new FormatException("A value is needed");
                        }
                        settings[prop.Name] = true;
                    }
                    else
                    {
                        settings[prop.Name] = TypeDescriptor.GetConverter(prop.PropertyType).ConvertFromInvariantString(a.Substring(eq + 1));
                    }
                }
                catch (Exception e)
                {
                    Log.ww("Bad parameter {0}: {1}", arg, e.Message);
                }
            }
        }

        /// <summary>
        /// Resets the stored settings, then sets back those that differ from their defaults, so
        /// the next Save stores only those and no stale copies of defaults are kept.
        /// </summary>
        public static void RevertSettingsToDefault(ApplicationSettingsBase settings)
        {
            Dictionary<string, object> changed = new Dictionary<string, object>();
            foreach (SettingsProperty p in settings.Properties)
            {
                object value = settings[p.Name];
                if (!Equals(value, new SettingsPropertyValue(p).PropertyValue))
                {
                    changed.Add(p.Name, value);
                }
            }
            settings.Reset();
            foreach (KeyValuePair<string, object> c in changed)
            {
                settings[c.Key] = c.Value;
            }
        }
    }
}
