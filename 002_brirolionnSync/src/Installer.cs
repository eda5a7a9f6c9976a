using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using brirolio.lib;

namespace brirolio.nnSync
{
    /// <summary>
    /// Registers the scheduler task that starts nnsync.exe when a portable device connects. Its name
    /// does not start with Program.taskPrefix, so the user's tasks never clash with it.
    /// </summary>
    internal static class Installer
    {
        static string taskName = Application.ProductName + "_UsbDevice";

        public static bool CheckInstallTask()
        {
            using (TaskService ts = new TaskService())
            {
                return Program.GetNNSyncTaskFolder(ts).GetTasks(new Regex("^" + Regex.Escape(taskName) + "$")).Count > 0;
            }
        }

        public static void Install()
        {
            using (TaskService ts = new TaskService())
            {
                TaskDefinition td = ts.NewTask();
                td.Actions.Add(new ExecAction(Application.ExecutablePath, "EventUsbDevice=True", Application.StartupPath));
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StopIfGoingOnBatteries = false;
                // Windows logs event 2003 (UMDF host for a new device) when a portable device connects.
                td.Triggers.Add(new EventTrigger("Microsoft-Windows-DriverFrameworks-UserMode/Operational", "Microsoft-Windows-DriverFrameworks-UserMode", 2003));
                Program.GetNNSyncTaskFolder(ts).RegisterTaskDefinition(taskName, td);
                Log.wi("Installed task " + taskName);
            }
        }
    }
}
