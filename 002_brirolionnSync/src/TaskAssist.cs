/*
 * Parses and rebuilds the stored text form of external tasks. The text is a semicolon-separated
 * list of records, and each record is a comma-separated list of fields. Fields go through
 * Tools.ScreenChars when written and Tools.DescreenChars when read. TaskCollection keys the parsed
 * dbTask records by name in sorted order, and each ToString rebuilds the text that the
 * constructors read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using brirolio.lib;

namespace brirolio.nnSync
{
    public class dbTask
    {
        public string Name { get; set; }
        public string Executable { get; set; }
        public string Parameters { get; set; }
        public string WorkDir { get; set; }
        public bool RunAfterCopy { get; set; }
        public bool RunOnIdle { get; set; }
        public string[] Actions { get; set; }

        char[] dcs = new char[] { ',' };

        /// <summary>
        /// The fields are name, executable, parameters, working directory and two flags, followed
        /// by any number of actions; for example "N,run.exe,-q,dir,true,False,a,b" gives
        /// RunAfterCopy true, RunOnIdle false and Actions {a, b}. With fewer than six fields the
        /// index error is only logged and the remaining properties stay unset.
        /// </summary>
        public dbTask(string src)
        {
            try
            {
                string[] ms = src.Split(dcs[0]).Select(s => Tools.DescreenChars(s, dcs)).ToArray();
                Name = ms[0];
                Executable = ms[1];
                Parameters = ms[2];
                WorkDir = ms[3];
                RunAfterCopy = ms[4].Equals("True", StringComparison.OrdinalIgnoreCase);
                RunOnIdle = ms[5].Equals("True", StringComparison.OrdinalIgnoreCase);
                if (ms.Length > 6)
                {
                    Actions = new string[ms.Length - 6];
                    for (int i = 0; i < Actions.Length; i++)
                        Actions[i] = ms[i + 6];
                }
                else
                    Actions = null;
            }
            catch (Exception ex)
            {
                Log.we(ex);
            }
        }

        /// <summary>
        /// Flags are written by bool.ToString as True or False, which the case-insensitive parse
        /// reads back; when Actions is null, nothing is written after the sixth field.
        /// </summary>
        public override string ToString()
        {
            return
                    Tools.ScreenChars(Name, dcs) + dcs[0] +
                    Tools.ScreenChars(Executable, dcs) + dcs[0] +
                    Tools.ScreenChars(Parameters, dcs) + dcs[0] +
                    Tools.ScreenChars(WorkDir, dcs) + dcs[0] +
                    RunAfterCopy + dcs[0] +
                    RunOnIdle +
                    (Actions != null ? dcs[0] + string.Join(dcs[0].ToString(), (Actions.Select(s => Tools.ScreenChars(s, dcs)).ToArray())) : "");
        }
    }

    // Коллекция с ключом - именем внешней задачи, выполняемой после отработки алгоритма
    public class TaskCollection : SortedDictionary<string, dbTask>
    {
        public char[] dcs = new char[] { ';' };

        public TaskCollection(string src)
        {
            if (!string.IsNullOrEmpty(src))
            {
                string[] ms = src.Split(dcs[0]);
                foreach (string s in ms.Select(s => Tools.DescreenChars(s, dcs)))
                {
                    dbTask tck = new dbTask(s);
                    // Add throws on a duplicate name and nothing here catches it, so one repeated
                    // record stops the whole load.
                    Add(tck.Name, tck);
                }
            }
        }

        public override string ToString()
        {
            return string.Join(dcs[0].ToString(), Values.Select(v => Tools.ScreenChars(v.ToString(), dcs)).ToArray());
        }
    }
}
