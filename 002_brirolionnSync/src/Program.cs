/*
 * Runs a device-synchronisation tool in one of two modes, chosen from the settings after the
 * command line has been applied to them. When started for a USB event, it first signals an
 * instance already running from the same folder through a named wait handle, and it scans the
 * connected portable devices itself only when no such instance answers. Otherwise it makes sure
 * installation has been done, then either shows the main form or just saves the settings. The
 * device, action and task collections are built from serialized strings in the settings at startup
 * and written back by SaveSettings. SaveSettings then registers each task with the Windows Task
 * Scheduler, inside a folder named after the product, as taskPrefix plus the task name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using brirolio.lib;
using brirolio.lib.wpd;
using brirolio.nnSync.Properties;
using Microsoft.Win32.TaskScheduler;
using System.Linq;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace brirolio.nnSync
{
    /// <summary>
    /// Static state shared by the forms and helpers; the collections below are the in-memory copies
    /// of what SaveSettings serializes.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Stays null in event mode; ProcessUsbDevices uses null to decide between showing a device
        /// dialog and refreshing the main form's list.
        /// </summary>
        public static formMain mainForm = null;
        public static Settings settings;
        /// <summary>
        /// Devices are keyed by serial number string, which IsKnownDevice and AddDbDevice both rely
        /// on.
        /// </summary>
        public static DeviceCollection devices;
        public static ActionCollection actions;
        public static TaskCollection tasks;
        public static MacroParser macroParser;
        /// <summary>
        /// Scheduler task names are this prefix plus the task name; RunTask, UnregisterTask and
        /// RegisterTask all build names this way, so tasks registered under a different prefix
        /// would no longer be found.
        /// </summary>
        public static string taskPrefix = Application.ProductName + "_Task_";
        public static ResourceManager rm;

        [STAThread]
        static int Main(string[] args)
        {
            settings = Settings.Default;
            // Parsing happens before anything reads the settings, so flags such as EventUsbDevice,
            // EventBackgroundTask and Install can come from the arguments.
            Tools.ParseCommandLine(args, settings); // Attend nnsync.exe params, if any
            // The change handler is attached only afterwards, so values set by the command line do
            // not mark the settings as changed.
            isAnyPropertyChanged = false;

            // Either event flag selects the mode without the main form.
            bool eventFromApp = settings.EventUsbDevice || settings.EventBackgroundTask;

            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Default_PropertyChanged);

            rm = new ResourceManager("brirolio.nnSync.nnsync", Assembly.GetExecutingAssembly());

            // Initialized outside the try so the catch below can log.
            Log.Init();

            try
            {
                Log.wi(Application.ProductName + " start.");
                Log.wd(Environment.CommandLine);

                // Built before branching because both the event path and the interactive path use
                // these collections.
                devices = new DeviceCollection(settings.Devices);
                actions = new ActionCollection(settings.Actions);
                tasks = new TaskCollection(settings.Tasks);
                macroParser = new MacroParser();

                if (eventFromApp)
                {
                    if (settings.EventUsbDevice)
                    {
                        // A running instance that receives the signal does the work, and this
                        // process then only logs and exits.
                        if (!TrySendEventToWorkingApp())
                        {
                            ProcessUsbDevices(); // USBEvent
                        }
                    }
                    if (settings.EventBackgroundTask)
                    {
                        BackgroundTask();
                    }
                }
                else
                {
                    // After a first install the Installed flag is set in memory; it is persisted
                    // only if SaveSettings runs later.
                    if (!Installer.CheckInstallTask())
                    {
                        Installer.Install();
                        settings.Installed = true;
                    }

                    // With Install set, no window is shown; SaveSettings registers the tasks and
                    // clears Install for the next start.
                    if (!settings.Install)
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(mainForm = new formMain());
                    }
                    else
                    {
                        SaveSettings();
                    }
                }
                Log.wi(Application.ProductName + " stop");
            }
            catch (Exception e)
            {
                // Any failure is logged, and Main still returns 0.
                Log.we(e);
            }

            return 0;
        }

        /// <summary>
        /// Looks up the scheduler task by prefix and name and starts it on demand, which
        /// RegisterTask allows through AllowDemandStart; a missing task is only logged.
        /// </summary>
        public static void RunTask(dbTask task)
        {
            using (TaskService ts = new TaskService())
            {
                Task e = ts.FindTask(Program.taskPrefix + task.Name);
                if (e != null)
                {
                    Log.wi("Run task: " + e.Name);
                    e.Run();
                }
                else
                {
                    Log.we("Task '" + Program.taskPrefix + task.Name + "' not found");
                }
            }
        }

        /// <summary>
        /// Without a culture, ResourceManager uses the current UI culture; a missing name gives
        /// null.
        /// </summary>
        public static string r(string name, CultureInfo culture = null)
        {
            if (culture != null)
            {
                return rm.GetString(name, culture);
            }
            else
            {
                return rm.GetString(name);
            }
        }

        /// <summary>
        /// The event name ties the signal to the install folder. For example, with startup path
        /// C:\Apps\nnSync the name ends in "WaitUsbEvent_Apps_nnSync". The method returns true when
        /// the event was signalled, and false when no such event exists or access to it is denied;
        /// other exceptions reach the caller.
        /// </summary>
        public static bool TrySendEventToWorkingApp()
        {
            bool ret = true;  // Assume that nnsync.exe is running

            try
            {
                using (EventWaitHandle eveUsb = EventWaitHandle.OpenExisting(Application.ProductName + "_" + "WaitUsbEvent" + Program.ProgramSuffix()))
                {
                    eveUsb.Set(); // Send Usb event to nnsync.exe
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                ret = false;
            }
            catch (UnauthorizedAccessException)
            {
                ret = false;
            }
            return ret;
        }

        public static bool IsKnownDevice(Device dev)
        {
            string serialNumber = dev.SerialNumber.ToString();
            return devices.ContainsKey(serialNumber);
        }

        public static void AddDbDevice(Device dev)
        {
            // Callers check IsKnownDevice first, as ProcessUsbDevices does, so each serial number
            // is added once.
            dbDevice newdbDevice = new dbDevice("+" + dev.SerialNumber + "," + dev.Name);
            Log.wi("New device " + dev.Name + " " + dev.SerialNumber);
            devices.Add(dev.SerialNumber.ToString(), newdbDevice);
        }

        /// <summary>
        /// Parse all conected devices
        /// </summary>
        public static void ProcessUsbDevices(bool searchNew = false, dbDevice selDbDev = null)
        {
            // With searchNew set, only unknown devices are added and known ones are skipped.
            // Otherwise actions run on known devices, limited to selDbDev's serial when one is
            // given. One exception ends the whole loop and is logged.
            try
            {
                Log.wi(searchNew ? "Finding new devices." : "Reviewing devices and performing actions.");

                PortableDeviceCollection deviceCollection = new PortableDeviceCollection();
                deviceCollection.Refresh(); // Read only

                foreach (PortableDevice deviceToProcess in deviceCollection)
                {
                    using(Device newDevice = new Device(deviceToProcess))
                    {
                        // Devices whose synchro number is 0 are neither registered nor processed.
                        if(newDevice.GetSynchroNumber() != 0) // Filter not synchonizable devices (iPad)
                        {
                            bool known = IsKnownDevice(newDevice);

                            if (!known)
                            {
                                AddDbDevice(newDevice);
                                if(mainForm != null)
                                {
                                    mainForm.FillDevices();
                                }
                                
                                // With scanning turned off, a new device stays registered but gets
                                // no scan and no actions.
                                if (!settings.DoNotScanNewDevice)
                                {
                                    using (Performer p = new Performer(newDevice))
                                    {
                                        p.DoFirstScan(); // Scan only
                                        // In event mode the user confirms the device: settings are
                                        // saved and actions run only on OK with 'use' checked;
                                        // with the main form open, its list is just refreshed.
                                        if (mainForm == null)
                                        {
                                            using (formDevice fd = new formDevice(p.dbDev))
                                            {
                                                if (fd.ShowDialog() == DialogResult.OK && p.dbDev.use) // User has checked 'Use this device'?
                                                {
                                                    Program.SaveSettings();
                                                    p.DoActions();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            mainForm.FillDevices();
                                        }
                                    }
                                }
                                
                            }
                            else if (!searchNew)
                            {
                                // Example: with selDbDev null every known device runs its actions;
                                // with a selDbDev whose serial is "ABC", only the connected device
                                // with serial "ABC" does.
                                if (selDbDev == null || (selDbDev != null && selDbDev.serialNumber == newDevice.SerialNumber.ToString()))
                                {
                                    using (Performer p = new Performer(newDevice))
                                    {
                                        p.DoActions(); // Over known device
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.we(e);
            }
        }

        /// <summary>
        /// Returns false both when no device matches and when enumeration fails; the error is only
        /// logged.
        /// </summary>
        public static bool IsDeviceConnected(dbDevice dbDev)
        {
            bool connected = false;
            try
            {
                PortableDeviceCollection deviceCollection = new PortableDeviceCollection();
                deviceCollection.Refresh(); // Read only

                foreach (PortableDevice deviceToProcess in deviceCollection)
                {
                    if (deviceToProcess.SerialNumber.Equals(dbDev.serialNumber))
                    {
                        connected = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.we(e);
            }
            return connected;
        }

        /// <summary>
        /// Unlike ProcessUsbDevices, this applies no synchro-number filter, so every enumerated
        /// device is listed; on an error, the serial numbers gathered so far are returned.
        /// </summary>
        public static string[] GetConnectedSerialNumbers()
        {
            List<string> lisSerialNumber = new List<string>();

            try
            {
                PortableDeviceCollection deviceCollection = new PortableDeviceCollection();
                deviceCollection.Refresh(); // Read only

                foreach (PortableDevice deviceToProcess in deviceCollection)
                {
                    using (Device device = new Device(deviceToProcess))
                    {
                        lisSerialNumber.Add(device.SerialNumber.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Log.we(e);
            }
            return lisSerialNumber.ToArray();
        }

        static void BackgroundTask()
        { 
        }

        /// <summary>
        /// Opens the action dialog for a new action, stores it under its name on OK, and returns
        /// null on cancel; nothing is saved here.
        /// </summary>
        public static dbAction AddAction()
        {
            dbAction a = null;

            formAction fa = new formAction(null);
            if (fa.ShowDialog() == DialogResult.OK)
            {
                actions.Add(fa.Action.name, fa.Action);
                a = fa.Action;
            }
            return a;
        }

        static void Default_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Log.wd("Property " + e.PropertyName + " changed");
            // Marks the settings as changed in memory; nothing is saved from here.
            isAnyPropertyChanged = true;
        }
 
        public static void SaveSettings()
        {
            // The revert runs first, and the collections and both flags are assigned after it, so
            // these values are the ones that get saved.
            Tools.RevertSettingsToDefault(settings); // Delete not used settings

            settings.Devices = devices.ToString();
            settings.Actions = actions.ToString();
            settings.Tasks = tasks.ToString();
            // Clearing EventUsbDevice means the next plain start opens the interactive mode.
            settings.Install = false; // No more install!
            settings.EventUsbDevice = false; // Don't auto-launch, nnsync is running!
            settings.Save(); // Save settings

            // Runs after Save so the scheduler mirrors the tasks just persisted.
            RegisterTasks();
        }

        /// <summary>
        /// The code relies on GetFolder throwing FileNotFoundException for a missing folder; it
        /// then creates the folder under the root and fetches it again. Other exceptions reach the
        /// caller.
        /// </summary>
        public static TaskFolder GetNNSyncTaskFolder(TaskService ts)
        {
            TaskFolder tf = null;
            try
            {
                tf = ts.GetFolder(Application.ProductName);
            }
            catch (System.IO.FileNotFoundException)
            {
                ts.RootFolder.CreateFolder(Application.ProductName);
                tf = ts.GetFolder(Application.ProductName);
            }
            return tf;
        }

        /// <summary>
        /// Deletes every task in the folder whose name matches the prefix pattern, then registers
        /// each task from the collection; a failure on one task is logged and the loop continues.
        /// </summary>
        private static void RegisterTasks_Old()
        {
            MacroParser mp = new MacroParser();

            using (TaskService ts = new TaskService())
            {
                TaskFolder folderNnSync = GetNNSyncTaskFolder(ts);

                // The prefix is used in the pattern without escaping.
                foreach (Task item in folderNnSync.GetTasks(new System.Text.RegularExpressions.Regex("^" + taskPrefix + ".*$"))) // Search our tasks
                {
                    try
                    {
                        folderNnSync.DeleteTask(item.Name); // Before add this task again, delete if exist
                    }
                    catch (Exception e)
                    {
                        Log.we(e);
                    }
                }

                // Unlike the deletion above, which covers every prefixed task in the folder, this
                // loop registers only tasks present in the collection.
                foreach (var task in tasks.Values)
                {
                    try
                    {
                        TaskDefinition tn = ts.NewTask();
                        tn.Actions.Add(new ExecAction(mp.ExpandMacros(task.Executable), mp.ExpandMacros(task.Parameters), mp.ExpandMacros(task.WorkDir)));
                        tn.Settings.Enabled = true;
                        tn.Settings.ExecutionTimeLimit = TimeSpan.FromHours(2); // Two hours max execution time
                        tn.Settings.AllowDemandStart = true;
                        tn.Settings.DisallowStartIfOnBatteries = false;
                        // IgnoreNew means a start request made while a run is still going is
                        // dropped.
                        tn.Settings.MultipleInstances = Microsoft.Win32.TaskScheduler.TaskInstancesPolicy.IgnoreNew; // Do not allow multiple instances, 
                        tn.Settings.StopIfGoingOnBatteries = false;

                        if (task.RunOnIdle)
                        {
                            tn.Settings.RunOnlyIfIdle = true;
                            tn.Settings.IdleSettings.IdleDuration = TimeSpan.FromMinutes(30);
                            tn.Settings.IdleSettings.RestartOnIdle = false;
                            tn.Settings.IdleSettings.StopOnIdleEnd = false;
                            tn.Settings.IdleSettings.WaitTimeout = TimeSpan.FromMinutes(10);
                            tn.Triggers.Add(new IdleTrigger());
                        }
                        folderNnSync.RegisterTaskDefinition(taskPrefix + task.Name, tn);
                    }
                    catch (Exception e)
                    {
                        Log.we(e);
                    }
                }
            }
        }

        /// <summary>
        /// One TaskService is shared by all registrations; each task's failure is handled inside
        /// RegisterTask, so this catch only sees failures outside it.
        /// </summary>
        private static void RegisterTasks()
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    foreach (var task in tasks.Values)
                    {
                        RegisterTask(task, ts);
                    }
                }
            }
            catch (Exception e)
            {
                Log.we(e);
            }
        }

        /// <param name="ts">If you are going to call this function consecutively, you can reuse a TaskService to get better performance.</param>
        /// <returns>true if sucessful</returns>
        public static bool UnregisterTask(dbTask task, TaskService ts = null)
        {
            // Returns true also when no matching task exists; false means an exception was logged.
            bool ret = true;
            // A TaskService passed in by the caller is never disposed here; one created locally is
            // disposed at the end, also after an exception.
            bool ownTs = (ts == null);

            try
            {
                if (ts == null)
                {
                    ts = new TaskService();
                }
                TaskFolder folderNnSync = GetNNSyncTaskFolder(ts);

                // The task name is escaped, so characters such as '.' or '+' in a name match
                // themselves.
                Microsoft.Win32.TaskScheduler.TaskCollection tc = folderNnSync.GetTasks(new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(taskPrefix + task.Name) + "$"));
                // The anchored, escaped pattern matches only the exact task name, so at most one
                // name can match.
                if (tc.Count > 0)
                {
                    folderNnSync.DeleteTask(tc[0].Name); // Before add this task again, delete if exist
                }
            }
            catch (Exception x)
            {
                ret = false;
                Log.we(x);
            }
            finally
            {
                if (ownTs && ts != null)
                {
                    ts.Dispose(); // Release resources
                }
            }

            return ret;
        }

        /// <param name="ts">If you are going to call this function consecutively, you can reuse a TaskService to get better performance.</param>
        /// <returns>true if sucessful</returns>
        public static bool RegisterTask(dbTask task, TaskService ts = null)
        {
            // Removes any task of the same name before registering the new definition, so
            // registering again replaces it; returns false on any logged exception.
            bool ret = true;
            bool ownTs = (ts == null);
            MacroParser mp = new MacroParser();

            try
            {
                if(ts == null)
                {
                    ts = new TaskService();
                }
                TaskFolder folderNnSync = GetNNSyncTaskFolder(ts);

                // A TaskService of its own is created here rather than passing ts; the return
                // value is not checked.
                UnregisterTask(task, null);

                TaskDefinition tn = ts.NewTask();
                // Macros are expanded at registration time, so the scheduler keeps the expanded
                // paths until the task is registered again.
                tn.Actions.Add(new ExecAction(mp.ExpandMacros(task.Executable), mp.ExpandMacros(task.Parameters), mp.ExpandMacros(task.WorkDir)));
                tn.Settings.Enabled = true;
                // Runs longer than two hours are stopped by the scheduler.
                tn.Settings.ExecutionTimeLimit = TimeSpan.FromHours(2); // Two hours max execution time
                tn.Settings.AllowDemandStart = true;
                tn.Settings.DisallowStartIfOnBatteries = false;
                tn.Settings.MultipleInstances = Microsoft.Win32.TaskScheduler.TaskInstancesPolicy.IgnoreNew; // Do not allow multiple instances, 
                tn.Settings.StopIfGoingOnBatteries = false;

                // With RunOnIdle, an idle trigger is added, with a 30-minute idle duration and a
                // 10-minute wait timeout.
                if (task.RunOnIdle)
                {
                    tn.Settings.IdleSettings.IdleDuration = TimeSpan.FromMinutes(30);
                    tn.Settings.IdleSettings.RestartOnIdle = false;
                    tn.Settings.IdleSettings.StopOnIdleEnd = false;
                    tn.Settings.IdleSettings.WaitTimeout = TimeSpan.FromMinutes(10);
                    tn.Triggers.Add(new IdleTrigger());
                }
                folderNnSync.RegisterTaskDefinition(taskPrefix + task.Name, tn);
            }
            catch (Exception x)
            {
                Log.we(x);
                ret = false; 
            }
            finally
            {
                if (ownTs && ts != null)
                {
                    ts.Dispose(); // Release resources
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Changes only the in-memory collections; SaveSettings must run for the removal to
        /// persist.
        /// </summary>
        public static void DeleteAction(dbAction act)
        {
            actions.Remove(act.name); // Remove action

            // Remove action from devices
            if (devices.Count > 0)
            {
                foreach (dbDevice dev in devices.Values)
                {
                    if (dev.actions != null && dev.actions.Length > 0)
                    {
                        // Except also drops duplicates: removing "b" from {"a","b","a","c"} gives
                        // {"a","c"}.
                        dev.actions = dev.actions.Except(new String[] { act.name }).ToArray();
                    }
                }
            }
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows a dialog box with the message.
        /// </summary>
        public static void Message(string message)
        {
            // Uses the product name as the caption.
            MessageBox.Show(message, Application.ProductName);
        }

        public static string ProgramSuffix()
        {
            // Drops the first three characters, expected to be a drive such as "D:\". For example,
            // "D:\Tools\nnSync" becomes "_Tools_nnSync", so copies run from different folders use
            // different event names.
            return "_" + Application.StartupPath.Substring(3).Replace('\\', '_');  // When start the process ignore the drive letter
        }

        public static nnkey key = new nnkey();
        /// <summary>
        /// Cleared at the start of Main and set by Default_PropertyChanged on any later settings
        /// change.
        /// </summary>
        public static bool isAnyPropertyChanged = false;
    }
}
