using System;
using System.IO;
using System.Windows.Forms;

namespace brirolio.lib
{
    /// <summary>
    /// Appends one line (time, level, text) per call to ProductName.log in the local application
    /// data folder under Application.ProductName. Writing never throws.
    /// </summary>
    public static class Log
    {
        private static string path;
        private static readonly object sync = new object();

        public static void Init()
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Application.ProductName);
                Directory.CreateDirectory(dir);
                path = Path.Combine(dir, Application.ProductName + ".log");
            }
            catch (Exception)
            {
            }
        }

        public static void wi(string text)
        {
            write("INFO", text);
        }

        public static void wd(string text)
        {
            write("DEBUG", text);
        }

        public static void ww(string format, params object[] args)
        {
            write("WARN", format, args);
        }

        public static void we(string format, params object[] args)
        {
            write("ERROR", format, args);
        }

        public static void we(Exception e)
        {
            write("ERROR", Convert.ToString(e));
        }

        private static void write(string level, string format, params object[] args)
        {
            try
            {
                if (path == null)
                {
                    Init();
                }
                // Without arguments the text is taken as it is, so braces in it need no escaping.
                string text = (args != null && args.Length > 0) ? string.Format(format, args) : format;
                lock (sync)
                {
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
