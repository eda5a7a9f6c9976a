/*
 * Expands brace-delimited tokens such as {DATE} in a string into text from one of three sources:
 * registered macro functions, registered parameter objects, or process environment variables. The
 * constructor fills the macro table with clock-based date and time macros, special-folder paths
 * and file-time macros. The file-time macros read DateTime values that the caller must first store
 * as parameters named LastWriteTime or CreationTime. Both tables are keyed by trimmed,
 * case-sensitive names, and registering an existing name replaces its entry, so callers can
 * override the built-ins.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;


namespace brirolio.lib
{
    public class MacroParser
    {
        /// <summary>
        /// Name-to-function table. Each function is called with no arguments at expansion time, so
        /// time and folder values are computed fresh on every ExpandMacros call.
        /// </summary>
        private Dictionary<string, MacroFunction> Macros;
        /// <summary>
        /// Name-to-value table. Values become text through ToString during expansion, and
        /// FileTimeFunc also reads DateTime entries from here.
        /// </summary>
        private Dictionary<string, object> Parameters;
        private readonly char[] SEPARATORS = new char[] { '{', '}' };

        public MacroParser()
        {
            Macros = new Dictionary<string, MacroFunction>();
            Parameters = new Dictionary<string, object>();

            RegisterTimeMacros();
            RegisterSpecialFolders();
            RegisterFileTimeMacros();
        }

        public bool RegisterMacro(string text, MacroFunction func)
        {
            // Null or empty names and null functions are rejected: the method makes a Log.we call
            // and returns false, so the table never holds an unusable entry.
            if (string.IsNullOrEmpty(text))
            {
                Log.we("MacroParser: Cannot register empty macro");
                return false;
            }

            if (func == null)
            {
                Log.we("MacroParser: Null function provided for {0}", text);
                return false;
            }

            // The key is trimmed so " DATE " and "DATE" register the same entry, which matches the
            // way ExpandMacros trims spaces from tokens.
            string key = text.Trim();
            lock (Macros)
            {
                // An existing key is overwritten rather than added again, which lets a caller
                // replace a built-in macro; Add alone would throw on the duplicate.
                if (Macros.ContainsKey(key))
                {
                    Macros[key] = func;
                }
                else
                {
                    Macros.Add(key, func);
                }
            }

            return true;
        }

        /// <summary>
        /// Stores any object under a trimmed name and replaces an earlier value. ExpandMacros
        /// substitutes its ToString text, and a DateTime stored under LastWriteTime or CreationTime
        /// also feeds the f- and c-prefixed macros.
        /// </summary>
        public bool RegisterParameter(string text, object parameter)
        {
            if (string.IsNullOrEmpty(text))
            {
                Log.we("MacroParser: Cannot register empty parameter");
                return false;
            }
            string key = text.Trim();
            lock (Parameters)
            {
                if (Parameters.ContainsKey(key))
                {
                    Parameters[key] = parameter;
                }
                else
                {
                    Parameters.Add(key, parameter);
                }
            }

            return true;
        }

        /// <summary>
        /// Removes an entry by its trimmed name. When the name is not registered, the method makes
        /// a Log.ww call and returns false.
        /// </summary>
        public bool UnregisterMacro(string text)
        {
            string key = text.Trim();
            lock (Macros)
            {
                if (Macros.ContainsKey(key))
                {
                    return Macros.Remove(key);
                }
                else
                {
                    Log.ww("MacroParser: Tried to unregister nonexistant macro {0}", text);
                    return false;
                }
            }
        }

        public bool UnregisterParameter(string text)
        {
            string key = text.Trim();
            lock (Parameters)
            {
                if (Parameters.ContainsKey(key))
                {
                    return Parameters.Remove(key);
                }
                else
                {
                    Log.ww("MacroParser: Tried to unregister nonexistant parameter {0}", key);
                    return false;
                }
            }
        }

        /// <summary>
        /// Finds tokens in the original argument, resolves each one, and replaces every occurrence
        /// of that exact token text in the working copy.
        /// </summary>
        public string ExpandMacros(string arg)
        {
            string pass1 = arg;

            System.Collections.IDictionary Vars = Environment.GetEnvironmentVariables();

            // A token is an opening brace, optional whitespace, one or more non-whitespace
            // characters taken lazily, optional whitespace and a closing brace. "{ DATE }" matches
            // with key "DATE", but "{my key}" does not match because of the inner space.
            Regex paramrx = new Regex(@"\{\s*\S+?\s*\}");
            foreach (Match mt in paramrx.Matches(arg))
            {
                // Only spaces and braces are trimmed here, so a tab inside the braces stays part
                // of the key and the lookup fails.
                string key = mt.Value.Trim(' ', '{', '}');
                // Lookup order is macros, then parameters, then environment variables, so a macro
                // named PATH would hide the environment variable of that name. A token found in
                // none of them is left unchanged. Example: with parameter name = "report",
                // "{name}_{ss}.txt" becomes "report_", then the current seconds, then ".txt",
                // while "{unknown}" stays as typed.
                if (Macros.ContainsKey(key))
                {
                    var func = Macros[key];
                    string r = func();

                    // Replace changes all copies of the token at once, so a repeated token is
                    // expanded on its first match. The function is still called again for later
                    // matches, though nothing is left to replace.
                    pass1 = pass1.Replace(mt.Value, r);
                }
                else if (Parameters.ContainsKey(key))
                {
                    pass1 = pass1.Replace(mt.Value, Parameters[key].ToString());
                }
                else if (Vars.Contains(key))
                {
                    pass1 = pass1.Replace(mt.Value, (string)Vars[key]);
                }
            }

            return pass1;
        }

        /// <summary>
        /// Empties both tables, including every built-in macro; RegisterFileTimeMacros is public
        /// and can restore the file-time group afterwards.
        /// </summary>
        public void ClearMacros()
        {
            lock (Macros)
            {
                Macros.Clear();
                Parameters.Clear();
            }
        }


        private void RegisterTimeMacros()
        {
            // Keys are case-sensitive, so "MM" gives the month and "mm" the minute; "hh" maps to
            // the 24-hour "HH" specifier.
            RegisterMacro("YYYY", () => { return TimeFunc("yyyy"); });
            RegisterMacro("MM", () => { return TimeFunc("MM"); });
            RegisterMacro("MMM", () => { return TimeFunc("MMM"); });
            RegisterMacro("DD", () => { return TimeFunc("dd"); });

            RegisterMacro("hh", () => { return TimeFunc("HH"); });
            RegisterMacro("mm", () => { return TimeFunc("mm"); });
            RegisterMacro("ss", () => { return TimeFunc("ss"); });
            // "%f" is used because a lone "f" would be read as a standard format string; with the
            // percent sign it yields the tenths-of-a-second digit.
            RegisterMacro("ms", () => { return TimeFunc("%f"); });

            RegisterMacro("DATE", () => { return TimeFunc("yyyy-MM-dd"); });
            RegisterMacro("YMD", () => { return TimeFunc("yyyy-MM-dd"); });
            RegisterMacro("TIME", () => { return TimeFunc("HH:mm"); });
            // With no format, TimeFunc falls back to DateTime.ToString(), whose layout depends on
            // the current culture.
            RegisterMacro("DATETIME", () => { return TimeFunc(); });
        }

        private void RegisterSpecialFolders()
        {
            RegisterMacro("MyPictures", () => { return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures); });
            RegisterMacro("MyDocuments", () => { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); });
            RegisterMacro("MyMusic", () => { return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic); });
            RegisterMacro("ApplicationData", () => { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); });
            RegisterMacro("Desctop", () => { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); });
            RegisterMacro("LocalApplicationData", () => { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData); });
            RegisterMacro("Startup", () => { return Environment.GetFolderPath(Environment.SpecialFolder.Startup); });
            // The profile, videos and books paths are derived from the documents folder: if it is
            // X\Documents, UserProfile gives X and MyVideos gives X\Videos.
            RegisterMacro("UserProfile", () => { return Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)); });
            RegisterMacro("MyVideos", () => { return Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), "Videos"); });
            RegisterMacro("MyBooks", () => { return Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), "Books"); });
        }

        /// <summary>
        /// Formats the given time, or the current local time when none is passed, using the custom
        /// format or, when format is null, the culture default.
        /// </summary>
        private string TimeFunc(string format = null, DateTime? time = null)
        {
            if (time == null) time = DateTime.Now;

            if (format != null)
            {
                return time.Value.ToString(format);
            }
            else
            {
                return time.Value.ToString();
            }
        }

        /// <summary>
        /// Reads the DateTime stored under timeKey in Parameters. When it is absent or is not a
        /// DateTime, the method makes a Log.we call and returns an empty string, so the token
        /// expands to nothing instead of staying in the text.
        /// </summary>
        private string FileTimeFunc(string format = null, string timeKey = "LastWriteTime")
        {
            string res = "";
            DateTime time = DateTime.Now;

            if (Parameters.ContainsKey(timeKey) && Parameters[timeKey] is DateTime)
            {
                time = (DateTime)Parameters[timeKey];
                res = TimeFunc(format, time);
            }
            else
            {
                Log.we("MacroParser: '"+ timeKey + "' parameter not exist.");
            }

            return res;
        }

        public void RegisterFileTimeMacros()
        {
            // f-prefixed macros read the LastWriteTime parameter and c-prefixed ones read
            // CreationTime, using the same format strings as the clock macros.
            RegisterMacro("fYYYY", () => { return FileTimeFunc("yyyy"); });
            RegisterMacro("fY", () => { return FileTimeFunc("yyyy"); });
            RegisterMacro("fMM", () => { return FileTimeFunc("MM"); });
            RegisterMacro("fDD", () => { return FileTimeFunc("dd"); });

            RegisterMacro("fhh", () => { return FileTimeFunc("HH"); });
            RegisterMacro("fmm", () => { return FileTimeFunc("mm"); });
            RegisterMacro("fss", () => { return FileTimeFunc("ss"); });
            RegisterMacro("fms", () => { return FileTimeFunc("%f"); });

            RegisterMacro("fDATE", () => { return FileTimeFunc("yyyy-MM-dd"); });
            RegisterMacro("fYMD", () => { return FileTimeFunc("yyyy-MM-dd"); });
            RegisterMacro("fTIME", () => { return FileTimeFunc("HH:mm"); });
            RegisterMacro("fDATETIME", () => { return FileTimeFunc(); });

            RegisterMacro("cYYYY", () => { return FileTimeFunc("yyyy","CreationTime"); });
            RegisterMacro("cY", () => { return FileTimeFunc("yyyy", "CreationTime"); });
            RegisterMacro("cMM", () => { return FileTimeFunc("MM", "CreationTime"); });
            RegisterMacro("cDD", () => { return FileTimeFunc("dd", "CreationTime"); });

            RegisterMacro("chh", () => { return FileTimeFunc("HH", "CreationTime"); });
            RegisterMacro("cmm", () => { return FileTimeFunc("mm", "CreationTime"); });
            RegisterMacro("css", () => { return FileTimeFunc("ss", "CreationTime"); });
            RegisterMacro("cms", () => { return FileTimeFunc("%f", "CreationTime"); });

            RegisterMacro("cDATE", () => { return FileTimeFunc("yyyy-MM-dd", "CreationTime"); });
            RegisterMacro("cYMD", () => { return FileTimeFunc("yyyy-MM-dd", "CreationTime"); });
            RegisterMacro("cTIME", () => { return FileTimeFunc("HH:mm", "CreationTime"); });
            RegisterMacro("cDATETIME", () => { return FileTimeFunc(null,"CreationTime"); });

        }

    }
}
