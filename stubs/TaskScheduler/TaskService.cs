// Stand-in for the Windows Task Scheduler (NuGet package TaskScheduler, Microsoft.Win32.TaskScheduler), which
// cannot run here. Folders are directories and registered tasks are small text files under $TASKSCHEDULER_DIR
// (default: TaskScheduler in the user's local application data); triggers are kept in the files but never fired.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService : IDisposable
    {
        private readonly string root;

        public TaskService()
        {
            root = Environment.GetEnvironmentVariable("TASKSCHEDULER_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler");
            }
            Directory.CreateDirectory(root);
        }

        public TaskFolder RootFolder
        {
            get { return new TaskFolder(root); }
        }

        /// <summary>Throws FileNotFoundException when the folder does not exist.</summary>
        public TaskFolder GetFolder(string folderName)
        {
            string dir = Path.Combine(root, folderName.Trim('\\'));
            if (!Directory.Exists(dir))
            {
                throw new FileNotFoundException("Task folder not found", folderName);
            }
            return new TaskFolder(dir);
        }

        /// <summary>The task of that name in the root folder or, with searchAllFolders, in any folder; null if none.</summary>
        public Task FindTask(string name, bool searchAllFolders = true)
        {
            string file = Directory.EnumerateFiles(root, name, searchAllFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .FirstOrDefault(f => Path.GetFileName(f) == name);
            return file != null ? new Task(file) : null;
        }

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        private readonly string dir;

        internal TaskFolder(string dir)
        {
            this.dir = dir;
        }

        public TaskFolder CreateFolder(string subFolderName)
        {
            return new TaskFolder(Directory.CreateDirectory(Path.Combine(dir, subFolderName)).FullName);
        }

        public TaskCollection GetTasks(Regex filter = null)
        {
            return new TaskCollection(Directory.GetFiles(dir).Where(f => filter == null || filter.IsMatch(Path.GetFileName(f)))
                .OrderBy(f => f).Select(f => new Task(f)).ToList());
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            string file = Path.Combine(dir, name);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            else if (exceptionOnNotExists)
            {
                throw new FileNotFoundException("Task not found", name);
            }
        }

        /// <summary>Writes the task file, one line per action and trigger; an existing task of that name is replaced.</summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            string file = Path.Combine(dir, path);
            File.WriteAllLines(file, definition.Actions.Select(a => a.ToString()).Concat(definition.Triggers.Select(t => t.ToString())));
            return new Task(file);
        }
    }

    public class Task
    {
        private readonly string file;

        internal Task(string file)
        {
            this.file = file;
        }

        public string Name
        {
            get { return Path.GetFileName(file); }
        }

        /// <summary>Starts each action's program now; parameters replace $(Arg0), $(Arg1)... in its arguments.</summary>
        public void Run(params string[] parameters)
        {
            foreach (string[] f in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(f => f[0] == ExecAction.Kind))
            {
                string args = f[2];
                for (int i = 0; i < parameters.Length; i++)
                {
                    args = args.Replace("$(Arg" + i + ")", parameters[i]);
                }
                ProcessStartInfo psi = new ProcessStartInfo(f[1], args) { WorkingDirectory = f[3], UseShellExecute = false };
                using (Process.Start(psi))
                {
                }
            }
        }
    }

    public class TaskCollection : ReadOnlyCollection<Task>
    {
        internal TaskCollection(IList<Task> tasks) : base(tasks)
        {
        }
    }
}
