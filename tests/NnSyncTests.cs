using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using brirolio.lib;
using brirolio.nnSync;
using brirolio.nnSync.Properties;
using NUnit.Framework;

namespace tests
{
    /// <summary>
    /// nnSync's jobs through Program and Performer, on a stand-in device (Phone1, serial 123456) and a
    /// stand-in Task Scheduler, both in a temporary folder.
    /// </summary>
    [TestFixture]
    public class NnSyncTests
    {
        /// <summary>
        /// root is unique per test; pc is the computer-side folder and dcim the Phone/DCIM folder
        /// inside the device folder Phone1.
        /// </summary>
        private string root, pc, dcim;

        [SetUp]
        public void Start()
        {
            root = Path.Combine(Path.GetTempPath(), "nn" + Guid.NewGuid().ToString("N"));
            pc = Path.Combine(root, "pc");
            dcim = Path.Combine(root, "devices", "Phone1", "Phone", "DCIM");
            Directory.CreateDirectory(dcim);
            Directory.CreateDirectory(pc);
            // The serial file sits beside the device folder; Perform registers the device under
            // the same 123456, and the new-device test deletes this file first.
            File.WriteAllText(Path.Combine(root, "devices", "Phone1.serial"), "123456");
            // PortableDeviceManagerClass lists each subfolder of devices, so Phone1 is the only
            // connected device.
            Environment.SetEnvironmentVariable("WPD_DEVICES_DIR", Path.Combine(root, "devices"));
            Environment.SetEnvironmentVariable("TASKSCHEDULER_DIR", Path.Combine(root, "ts"));

            // As Program.Main sets them.
            Program.settings = Settings.Default;
            // PropertyValue of a fresh SettingsPropertyValue is the setting's default, so nothing
            // saved or changed by an earlier test carries over through the shared
            // Settings.Default.
            foreach (SettingsProperty p in Program.settings.Properties)
            {
                Program.settings[p.Name] = new SettingsPropertyValue(p).PropertyValue;
            }
            // New collections parsed from the reset strings replace any left by the previous test.
            Program.devices = new DeviceCollection(Program.settings.Devices);
            Program.actions = new ActionCollection(Program.settings.Actions);
            Program.tasks = new TaskCollection(Program.settings.Tasks);
            Program.macroParser = new MacroParser();
            Program.rm = new System.Resources.ResourceManager("brirolio.nnSync.nnsync", typeof(Program).Assembly);
        }

        [TearDown]
        public void Stop()
        {
            // Only the new-device test sets mainForm; clearing it keeps that form from reaching
            // the next test.
            Program.mainForm = null;
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Writes a file under DCIM, creating subfolders for names such as sub/c.jpg, and sets its
        /// last write time, which the date macros and the newer-copy-wins checks of Sync and Upload
        /// read; returns the full path.
        /// </summary>
        private string OnDevice(string name, string text, DateTime time)
        {
            string path = Path.Combine(dcim, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, time);
            return path;
        }

        /// <summary>
        /// Adds the given actions, then registers device 123456 as in use (the leading +) with
        /// every action in Program.actions, including any added before the call, and processes the
        /// connected devices.
        /// </summary>
        private void Perform(params string[] actions)
        {
            foreach (string a in actions)
            {
                dbAction act = new dbAction(a);
                Program.actions.Add(act.name, act);
            }
            Program.devices.Add("123456", new dbDevice("+123456,Phone1," + string.Join(",", Program.actions.Keys)));
            Program.ProcessUsbDevices();
        }

        [Test]
        public void SettingsKeepFieldsWithCommasAndSemicolons()
        {
            // Names and fields full of commas and semicolons must survive SaveSettings and a fresh
            // parse of the stored strings; the leading - in -1 makes a device that is not in use.
            dbAction act = new dbAction(",Copy,Phone/DCIM,,,,");
            act.name = "a,b;c";
            act.folder = "{MyPictures}/x;y";
            act.masks = "*.jpg,*.png";
            Program.actions.Add(act.name, act);
            dbDevice dev = new dbDevice("-1,Old phone");
            dev.actions = new[] { act.name };
            Program.devices.Add("1", dev);
            dbTask task = new dbTask(",/bin/true,,,True,False");
            task.Name = "t;1";
            task.Parameters = "x,y";
            task.Actions = new[] { act.name };
            Program.tasks.Add(task.Name, task);
            Program.SaveSettings();

            ActionCollection actions = new ActionCollection(Program.settings.Actions);
            DeviceCollection devices = new DeviceCollection(Program.settings.Devices);
            TaskCollection tasks = new TaskCollection(Program.settings.Tasks);
            Assert.AreEqual("*.jpg,*.png", actions["a,b;c"].masks);
            Assert.AreEqual("{MyPictures}/x;y", actions["a,b;c"].folder);
            Assert.IsFalse(devices["1"].use);
            CollectionAssert.AreEqual(new[] { "a,b;c" }, devices["1"].actions);
            Assert.AreEqual("x,y", tasks["t;1"].Parameters);
            CollectionAssert.AreEqual(new[] { "a,b;c" }, tasks["t;1"].Actions);
        }

        [Test]
        public void NewDeviceGetsNumberAndActionsFromFirstScan()
        {
            // Without the serial file the device is new: the scan numbers it from
            // NextDeviceNumber, writes that number to nnSync.txt on the device, advances the
            // counter, and assigns Photos but not Music without copying anything.
            File.Delete(Path.Combine(root, "devices", "Phone1.serial"));
            OnDevice("a.jpg", "jpeg", DateTime.Now);
            Program.actions.Add("Photos", new dbAction("Photos,Copy,Phone/DCIM," + pc + ",,,*.jpg"));
            Program.actions.Add("Music", new dbAction("Music,Copy,," + pc + ",,,*.mp3"));
            Program.mainForm = new formMain();

            Program.ProcessUsbDevices(true);

            Assert.AreEqual("1", File.ReadAllText(Path.Combine(root, "devices", "Phone1", "Phone", "nnSync.txt")).Trim());
            Assert.AreEqual(2UL, Program.settings.NextDeviceNumber);
            CollectionAssert.AreEqual(new[] { "Photos" }, Program.devices["1"].actions);
            Assert.IsFalse(File.Exists(Path.Combine(pc, "a.jpg")), "the first scan copies nothing");
        }

        [Test]
        public void CopyIntoFolderNamedByFileDate()
        {
            string photo = OnDevice("a.jpg", "jpeg", new DateTime(2021, 3, 4));
            OnDevice("b.txt", "text", DateTime.Now);

            // Going by these tests, the fields are name, type, device folder, computer folder,
            // subfolder pattern, name pattern and masks: the file dated 2021-03-04 lands in
            // 2021/03, b.txt fails *.jpg, and Copy leaves the device file in place.
            Perform("Photos,Copy,Phone/DCIM," + pc + ",{fYYYY}/{fMM},,*.jpg");

            Assert.AreEqual("jpeg", File.ReadAllText(Path.Combine(pc, "2021", "03", "a.jpg")));
            Assert.IsTrue(File.Exists(photo));
            Assert.AreEqual(1, Directory.GetFiles(pc, "*", SearchOption.AllDirectories).Length);
        }

        [Test]
        public void ActionsWithFoldersOfACommonPrefixBothCopy()
        {
            // Phone/DCIM and Phone/Docs share the prefix D; both actions must copy their files,
            // and no folder named after the shared prefix may appear on the device.
            OnDevice("a.jpg", "jpeg", DateTime.Now);
            string docs = Path.Combine(root, "devices", "Phone1", "Phone", "Docs");
            Directory.CreateDirectory(docs);
            File.WriteAllText(Path.Combine(docs, "b.pdf"), "pdf");

            Perform("Photos,Copy,Phone/DCIM," + pc + ",,,", "Docs,Copy,Phone/Docs," + pc + ",,,");

            Assert.IsTrue(File.Exists(Path.Combine(pc, "a.jpg")));
            Assert.IsTrue(File.Exists(Path.Combine(pc, "b.pdf")));
            Assert.IsFalse(Directory.Exists(Path.Combine(root, "devices", "Phone1", "Phone", "D")));
        }

        [Test]
        public void MoveRemovesTheDeviceFile()
        {
            string photo = OnDevice("a.jpg", "jpeg", DateTime.Now);

            // {f} in the name pattern is the whole file name, so a.jpg is stored as a.jpg.bak;
            // Move then deletes the device file.
            Perform("Photos,Move,Phone/DCIM," + pc + ",,{f}.bak,");

            Assert.AreEqual("jpeg", File.ReadAllText(Path.Combine(pc, "a.jpg.bak")));
            Assert.IsFalse(File.Exists(photo));
        }

        [Test]
        public void SyncCopiesBothWays()
        {
            // Sync copies device-only files down and computer-only files up, keeping subfolders
            // such as sub and loc; old.jpg exists on both sides, and the newer device copy
            // replaces the computer copy dated 2020.
            OnDevice(Path.Combine("sub", "c.jpg"), "device", DateTime.Now);
            File.WriteAllText(Path.Combine(pc, "new.jpg"), "local");
            Directory.CreateDirectory(Path.Combine(pc, "loc"));
            File.WriteAllText(Path.Combine(pc, "loc", "x.jpg"), "local x");
            OnDevice("old.jpg", "newer on device", DateTime.Now);
            File.WriteAllText(Path.Combine(pc, "old.jpg"), "older on computer");
            File.SetLastWriteTime(Path.Combine(pc, "old.jpg"), new DateTime(2020, 1, 1));

            Perform("Sync,Sync,Phone/DCIM," + pc + ",,,*.jpg");

            Assert.AreEqual("device", File.ReadAllText(Path.Combine(pc, "sub", "c.jpg")));
            Assert.AreEqual("local", File.ReadAllText(Path.Combine(dcim, "new.jpg")));
            Assert.AreEqual("local x", File.ReadAllText(Path.Combine(dcim, "loc", "x.jpg")));
            Assert.AreEqual("newer on device", File.ReadAllText(Path.Combine(pc, "old.jpg")));
        }

        [Test]
        public void UploadReplacesAnOlderDeviceCopy()
        {
            // The device's a.jpg dates from 2020, so the computer copy written now replaces it;
            // the device's b.jpg is dated a day ahead, so it keeps its content; Up2 uploads c.jpg
            // from another folder into the same device folder.
            string photo = OnDevice("a.jpg", "old", new DateTime(2020, 1, 1));
            string kept = OnDevice("b.jpg", "device b", DateTime.Now.AddDays(1));
            File.WriteAllText(Path.Combine(pc, "a.jpg"), "new");
            File.WriteAllText(Path.Combine(pc, "b.jpg"), "local b");
            string pc2 = Directory.CreateDirectory(Path.Combine(root, "pc2")).FullName;
            File.WriteAllText(Path.Combine(pc2, "c.jpg"), "local c");

            Perform("Up,Upload,Phone/DCIM," + pc + ",,,", "Up2,Upload,Phone/DCIM," + pc2 + ",,,");

            Assert.AreEqual("new", File.ReadAllText(photo));
            Assert.AreEqual("device b", File.ReadAllText(kept));
            Assert.AreEqual("local c", File.ReadAllText(Path.Combine(dcim, "c.jpg")), "a second action on the same device folder");
        }

        [Test]
        public void SyncWithoutSourceFolderMirrorsTheWholeDevice()
        {
            OnDevice("a.jpg", "device", DateTime.Now);
            Directory.CreateDirectory(Path.Combine(pc, "Phone", "DCIM"));
            File.WriteAllText(Path.Combine(pc, "Phone", "DCIM", "n.jpg"), "local");
            // With no device folder the action covers the whole device, so the device's Phone/DCIM
            // pairs with pc/Phone/DCIM in both directions; Perform() with no arguments still
            // attaches the action, since it takes every action already in Program.actions.
            dbAction act = new dbAction("All,Sync,," + pc + ",,,*.jpg");
            act.srcFolder = null;
            Program.actions.Add(act.name, act);

            Perform();

            Assert.AreEqual("device", File.ReadAllText(Path.Combine(pc, "Phone", "DCIM", "a.jpg")));
            Assert.AreEqual("local", File.ReadAllText(Path.Combine(dcim, "n.jpg")));
        }

        [Test]
        public void TaskOfAPerformedActionRunsAfterIt()
        {
            OnDevice("a.jpg", "jpeg", DateTime.Now);
            File.WriteAllText(Path.Combine(root, "run.sh"), "echo ran > done.txt\n");
            dbTask task = new dbTask("After (1)+,/bin/sh,run.sh," + root + ",True,False,Photos");
            Program.tasks.Add(task.Name, task);
            Assert.IsTrue(Program.RegisterTask(task));

            Perform("Photos,Copy,Phone/DCIM," + pc + ",,,*.jpg");

            string done = Path.Combine(root, "done.txt");
            // The task may finish after ProcessUsbDevices returns, so the test polls for done.txt
            // up to 50 times at 100 ms, about 5 seconds.
            for (int i = 0; i < 50 && !File.Exists(done); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.IsTrue(File.Exists(done));
            // Unregistering must leave no file under ts, the scheduler's folder.
            Assert.IsTrue(Program.UnregisterTask(task));
            Assert.IsEmpty(Directory.GetFiles(Path.Combine(root, "ts"), "*", SearchOption.AllDirectories));
        }

        [Test]
        public void DeleteActionRemovesItFromDevices()
        {
            // DeleteAction removes the action and drops its name from every device's list while
            // keeping the other names.
            Program.actions.Add("Photos", new dbAction("Photos,Copy,,,,,"));
            Program.devices.Add("1", new dbDevice("+1,Phone,Music,Photos"));

            Program.DeleteAction(Program.actions["Photos"]);

            Assert.IsFalse(Program.actions.ContainsKey("Photos"));
            CollectionAssert.AreEqual(new[] { "Music" }, Program.devices["1"].actions);
        }

        [Test]
        public void InstallArgumentRegistersTheDeviceConnectTask()
        {
            Assert.IsFalse(Installer.CheckInstallTask());

            // Main is static and non-public, so it is called through reflection; after /Install
            // the device-connect task exists, Install is false and Installed true, and
            // NextDeviceNumber=7 has been applied as a setting.
            typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { "/Install", "NextDeviceNumber=7" } });

            Assert.IsTrue(Installer.CheckInstallTask());
            Assert.IsTrue(Program.settings.Installed);
            Assert.IsFalse(Program.settings.Install);
            Assert.AreEqual(7UL, Program.settings.NextDeviceNumber);
        }

        /// <summary>
        /// Presses OK, answers the message box that refuses it, then presses Cancel; true when OK was refused.
        /// </summary>
        private static bool RefusesOk(Form form)
        {
            bool refused = false;
            // Counts the ticks; only the first tick clicks OK.
            int step = 0;
            // A Windows Forms timer ticks on this thread, even inside the modal loops of
            // ShowDialog and of any box that the OK click opens.
            Timer timer = new Timer();
            timer.Interval = 300;
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                if (step++ == 0)
                {
                    // Posted with BeginInvoke so this tick returns before the click runs; the
                    // click may then open a modal box that refuses it.
                    form.BeginInvoke((MethodInvoker)(() => ((Button)form.AcceptButton).PerformClick()));
                }
                else if (box != null)
                {
                    // Any other visible open form counts as the refusal and is closed; ticks
                    // repeat until none is left.
                    refused = true;
                    box.Close();
                }
                else
                {
                    // Once no other form is visible, the timer stops and Cancel, found by name
                    // anywhere in the form, is pressed, which ends ShowDialog.
                    timer.Stop();
                    Control cancel = form.Controls.Find("buttonCancel", true).First();
                    ((Button)cancel).PerformClick();
                }
            };
            timer.Start();
            DialogResult result = form.ShowDialog();
            timer.Dispose();
            // True only if some box appeared and the dialog ended with Cancel rather than with the
            // refused OK.
            return refused && result == DialogResult.Cancel;
        }

        [Test]
        public void TaskAndActionFormsRefuseAnEmptyName()
        {
            // Both forms open with an empty name, so OK must be refused.
            Assert.IsTrue(RefusesOk(new formTask()));
            Assert.IsTrue(RefusesOk(new formAction(null)));
        }
    }
}
