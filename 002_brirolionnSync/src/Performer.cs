/*
 * Synchronizes one portable device with folders on the computer, using the actions assigned to it.
 * The constructor starts the progress dialog on a thread of its own and waits until it exists.
 * DoFirstScan picks the actions that match files on a new device. DoActions enumerates the device
 * below the folder its actions share: per object, matching device files are copied or moved to the
 * computer, either at once or queued in copyDict; after each folder, local files that are missing
 * or newer are queued for upload. It then runs the queued copies, deletes outdated device files,
 * uploads, closes the dialog and, unless cancelled, runs tasks linked to the actions used.
 * Counters, queues and the Cancel flag are fields shared by these steps and the enumeration
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using brirolio.lib;
using brirolio.lib.wpd;

namespace brirolio.nnSync
{
    /// <summary>
    /// Выполнить действия для данного устройства
    /// </summary>
    public class Performer : IDisposable
    {
        /// <summary>
        /// Device that does the enumeration and transfers; the scan handlers below are attached to
        /// its events only while a scan runs.
        /// </summary>
        private Device dev;
        /// <summary>
        /// Filled by DoFirstScan with the result of dev.GetFiles().
        /// </summary>
        public PortableDeviceFile[] files;
        /// <summary>
        /// Stored record for this device, looked up by serial number; it stays null for an unknown
        /// device. GetActions and DoFirstScan read its actions list.
        /// </summary>
        public dbDevice dbDev;

        /// <summary>
        /// Created on the dialog thread inside lock(this), so the constructor can poll for it under
        /// the same lock.
        /// </summary>
        private formProgress progressForm;
        /// <summary>
        /// Set when the dialog closes with a Cancel result; the phase loops and enumeration
        /// handlers test it to stop early.
        /// </summary>
        private bool Cancel;
        private System.Threading.Thread progressFormTh;
        private MacroParser macroParser;

        /// <summary>
        /// Queued device-to-computer copies, keyed by device path plus name, so the copy phase runs
        /// them in sorted device-path order. Filled only when PerformActionsOnScan is off.
        /// </summary>
        SortedDictionary<string, CopyMsg> copyDict;
        /// <summary>
        /// Queued uploads keyed by device folder path; each entry lists the local files to put into
        /// that folder.
        /// </summary>
        SortedDictionary<string, UploadMsg> uploadDict;
        /// <summary>
        /// Device files that are older than their local counterpart; they are deleted before the
        /// upload phase, which sends the newer local versions.
        /// </summary>
        List<PortableDeviceFile> deleteList;
        /// <summary>
        /// Names of actions that queued or did at least one transfer; DoTasks matches tasks against
        /// it. Kept free of duplicates by AddToPerformed.
        /// </summary>
        List<string> performedActions;

        /// <summary>
        /// Действия 
        /// </summary>
        private List<dbAction> actions;
        /// <summary>
        /// needCopy* grow while scanning; copy* grow only on successful copies in DoCopy. Their
        /// ratio drives the copy progress bar.
        /// </summary>
        private int needCopyCount,
                    copyCount;
        private ulong needCopySize,
                      copySize;
        /// <summary>
        /// startTime marks the start of DoActions and feeds copy speed and estimates;
        /// startUploadTime marks the start of the upload phase.
        /// </summary>
        private DateTime startTime,
                         startUploadTime;

        /// <summary>
        /// Used space on the device, the denominator for scan progress when copies run during the
        /// scan.
        /// </summary>
        private UInt64 allFilesSize;

        /// <summary>
        /// needUpload* grow while folders are compared; upload* grow on successful uploads in
        /// DoUpload.
        /// </summary>
        private int needUploadCount,
                    uploadCount;
        private UInt64 needUploadSize,
                        uploadSize;
        /// <summary>
        /// Counts enumerated objects so the status text is refreshed only on every 20th one.
        /// </summary>
        private int numObj;
        /// <summary>
        /// Total size of device files seen so far during the DoActions scan.
        /// </summary>
        private UInt64 scandedFileSize;
        /// <summary>
        /// Used device space and bytes scanned so far, used only for DoFirstScan progress.
        /// </summary>
        private UInt64 devSize,
                       scanedSize;
        /// <summary>
        /// Counts files in DoFirstScan so progress is refreshed only on every 10th file.
        /// </summary>
        private int scanNum;
        /// <summary>
        /// Operations that make an action send files from the computer to the device. "Sync" is in
        /// both lists, so a Sync action works in both directions. Contains compares exactly, with
        /// case.
        /// </summary>
        private string[] uploadOperations = new string[] { "Sync", "Upload" };
        /// <summary>
        /// Operations that make an action bring device files to the computer.
        /// </summary>
        private string[] copyOperations = new string[] { "Copy", "Move", "Sync" };

        /// <summary>
        /// Both separators, so device paths written with either one are trimmed and split alike.
        /// </summary>
        static char[] pathDCs = new char[] { '\\','/' };

        /// <summary>
        /// Registers the device macros, then blocks until the progress dialog is created on its own
        /// thread.
        /// </summary>
        public Performer(Device dev)
        {
            this.dev = dev;
            
            // An unknown serial number leaves dbDev null, which IsKnownDevice reports.
            if (Program.devices.ContainsKey(dev.SerialNumber.ToString()))
            {
                dbDev = Program.devices[dev.SerialNumber.ToString()];
            }

            // Device and DeviceSerialNumber stay fixed for this device; per-file macros are
            // registered later in GetLocalFilename.
            macroParser = new MacroParser();
            macroParser.RegisterParameter("Device", dev.Name);
            macroParser.RegisterParameter("DeviceSerialNumber", dev.SerialNumber.ToString());

            progressForm = null;
            // The dialog runs ShowDialog on this separate thread, so the calling thread stays free
            // for the blocking device work while the dialog keeps its own message loop.
            progressFormTh = new System.Threading.Thread(ProgressForm);
            progressFormTh.Start();
            // Polls every 100 ms until ProgressForm has assigned the field, so later calls on
            // progressForm never meet null.
            do
            {
                lock(this)
                {
                    if (progressForm != null) break;
                }
                System.Threading.Thread.Sleep(100);
            } while (true);
        }
        /// <summary>
        /// Path plus name of the last storage object met during enumeration.
        /// </summary>
        string storageName = "";

        /// <summary>
        /// Body of the dialog thread: ShowDialog blocks until the dialog closes, and a Cancel
        /// result raises the shared flag under the lock.
        /// </summary>
        private void ProgressForm()
        {
            lock(this) progressForm = new formProgress(dev);
            if (progressForm.ShowDialog() == DialogResult.Cancel)
            {
                lock(this) Cancel = true;
            }
        }

        /// <summary>
        /// Closes the dialog if it was created; Dispose comes here too.
        /// </summary>
        public void Close()
        {
            if (progressForm != null)
            {
                progressForm.Close();
            }
        }

        /// <summary>
        /// The device API takes the target folder and file name separately, so the local path is
        /// split first. Returns the device call's result; only successes add to the copy counters
        /// and speed.
        /// </summary>
        private bool DoCopy(PortableDeviceFile file, string localFilename, bool deleteAfterCopy)
        {
            bool res = true;

            String dir = Path.GetDirectoryName(localFilename);
            String filename = Path.GetFileName(localFilename);

            progressForm.SetProgressStatus(filename);

            if (deleteAfterCopy)
            {
                res = dev.MoveFile(file, dir, filename);
            }
            else
            {
                res = dev.CopyFile(file, dir, filename);
            }

            // One log line per file, with the direction, both paths and the outcome.
            string str = dev.Name + ": " + (deleteAfterCopy ? "move" : "copy") + " " + file.Name + " => " + Path.Combine(dir, filename) + " " + (res ? "Ok" : "Filed");
            if (res)
            {
                // Запоминаем размер, скопированного файла
                copySize += file.Size;
                copyCount++;
                // Speed is cumulative bytes over time since DoActions began, scan time included:
                // 50,000,000 bytes after 20 s gives 2,500,000 B/s, shown as "  2.5 Mb/s".
                string speed = Speed(copySize, DateTime.Now - startTime);
                str += " " + speed;

                // Обновляем общую информацию вверху всех файлов
                progressForm.SetText(progressForm.lbNumSpeed, speed);
                // The "##,#" format groups thousands in the byte total.
                progressForm.SetText(progressForm.lbNumCopied, string.Format("{0} ({1:##,#} bytes)", copyCount, copySize));
            }

            Log.wi(str);

            return res;
        }

        /// <summary>
        /// Uploads one local file into the given device folder under its own name; on success its
        /// local length is added to the upload totals and speed.
        /// </summary>
        private bool DoUpload(PortableDeviceFolder folder, string filePath, bool delAfterCopy = false)
        {
            bool res = true;

            string filename = Path.GetFileName(filePath);
            progressForm.SetProgressStatus(filename);

            res = dev.UploadFile(filePath, folder.FullName, filename);
            if (res)
            {
                FileInfo info = new FileInfo(filePath);

                uploadCount++;
                // Size comes from the local file, because the device call returns only success or
                // failure.
                uploadSize += (UInt64)info.Length;

                progressForm.SetText(progressForm.lbNumStored, string.Format("{0} ({1:##,#} bytes)", uploadCount, uploadSize));

                string speed = Speed(uploadSize, DateTime.Now - startUploadTime);
                progressForm.SetText(progressForm.lbNumSpeed, speed);
            }

            Log.wi(dev.Name + ": upload " + filePath + " " + (res ? "ok" : "filed"));

            return res;
        }

        /// <summary>
        /// True when the constructor found a stored record; DoActions reads dbDev.actions, so it
        /// needs this to be true.
        /// </summary>
        public bool IsKnownDevice()
        {
            return (dbDev != null);
        }

        /// <summary>
        /// Runs the phases in a fixed order: scan (queueing or doing copies and queueing uploads
        /// and deletions), copy, delete, upload. Deletes must come before uploads so newer local
        /// files replace the outdated device copies. Returns false only when cancelled; failed
        /// transfers are logged but do not change the result.
        /// </summary>
        public bool DoActions()
        {
            bool res = true;

            // The flag is shared with the dialog thread, hence the lock.
            lock(this) Cancel = false;

            progressForm.ShowCopyPanel(true);

            // With no actions the method returns true at once: no scan, no closing of the dialog,
            // no tasks.
            actions = GetActions();

            if (actions.Count == 0)
            {
                return true;
            }

            performedActions = new List<string>();
            // Enumeration starts at the deepest folder all actions share; the result is null when
            // they share none, and that null is passed to GetContents as it stands.
            PortableDeviceFolder dev_folder = GetCommonFolder(actions.ToArray());

            Log.wi("Device: " + dev.Name + " Perform actions: " + String.Join(", ", actions.Select(a => a.name).ToArray()));

            // Fresh queues for each run, so items from an earlier run are not repeated.
            copyDict = new SortedDictionary<string, CopyMsg>();
            uploadDict = new SortedDictionary<string, UploadMsg>();
            deleteList = new List<PortableDeviceFile>();

            needCopyCount = copyCount = 0;
            needCopySize = copySize = 0;

            startTime = DateTime.Now;
            // When copies run during the scan, scan progress is measured in bytes against the
            // device's used space.
            if (Program.settings.PerformActionsOnScan)
            {
                allFilesSize = dev.Capacity - dev.FreeSpace;
            }

            // Every phase uses the same 0..1000 progress scale.
            progressForm.SetProgress(progressForm.progress, 0, 1000);
            progressForm.SetStatus("Scan" + (Program.settings.PerformActionsOnScan ? " and Copy/Move" : ""));

            // OnEnumObject handles each object (device-to-computer copies); AfterFolderEnumEvent
            // handles each folder, comparing its Files to the local folder for uploads. Both are
            // detached right after, so later scans are not affected.
            dev.OnEnumObject += dev_OnEnumObject;
            dev.AfterFolderEnumEvent += dev_AfterFolderEnumEvent;
            dev.GetContents(dev_folder, true);
            dev.OnEnumObject -= dev_OnEnumObject;
            dev.AfterFolderEnumEvent -= dev_AfterFolderEnumEvent;

            // The copy phase runs only when copies were queued rather than done during the scan.
            if (!Program.settings.PerformActionsOnScan)
            {
                progressForm.SetStatus("Copy/Move");
                progressForm.SetProgress(progressForm.progress, 0, 1000);

                copySize = 0;

                foreach (CopyMsg copyMsg in copyDict.Values)
                {
                    // Cancel is tested both before and after each copy, so a cancel during a copy
                    // stops before the next one.
                    if (Cancel)
                    {
                        break;
                    }

                    // The result is ignored; a failed copy adds nothing to copySize, so the bar
                    // can end below 1000.
                    DoCopy(copyMsg.file, copyMsg.localFileFullPath, copyMsg.deleteAfterCopy);

                    // Byte-based progress: 300,000,000 copied of 1,200,000,000 needed gives 250.
                    // Min caps it at 1000; a zero total is replaced by 1 to avoid dividing by
                    // zero.
                    int val = Math.Min((int)((copySize * 1000) / (needCopySize != 0 ? needCopySize : 1)), 1000);
                    progressForm.SetValueProgress(progressForm.progress, val);
                    // The estimate uses startTime, so the scan time counts as part of the copy
                    // phase.
                    SetEstimatedRest(val, 1000, startTime);

                    if (Cancel)
                    {
                        break;
                    }
                }
            }

            // Outdated device files found during the scan are removed here; each outcome is only
            // logged.
            if (deleteList.Count > 0)
            {
                progressForm.SetProgress(progressForm.progress, 0, 1000);
                progressForm.SetStatus("Delete old");

                int num = 0;
                foreach (var file in deleteList)
                {
                    if (Cancel)
                    {
                        break;
                    }

                    progressForm.SetProgressStatus("Delete " + file.Name);
                    bool b = dev.portableDevice.DeleteFile(file);
                    Log.wi(dev.Name + ": Delete " + file.Name + " " + (b ? "ok" : "failed"));

                    num++;

                    // Progress by count: the 3rd of 12 files gives 3*1000/12 = 250.
                    int val = Math.Min((num * 1000) / deleteList.Count, 1000);
                    progressForm.SetValueProgress(progressForm.progress, val);

                    if (Cancel)
                    {
                        break;
                    }
                }
            }

            // Each queue entry is resolved to its device folder by path, and its files are
            // uploaded there one by one.
            if (uploadDict.Count > 0)
            {
                startUploadTime = DateTime.Now;
                uploadSize = 0;
                progressForm.SetProgress(progressForm.progress, 0, 1000);
                progressForm.SetStatus("Upload");

                foreach (UploadMsg uploadMsg in uploadDict.Values)
                {
                    if (Cancel)
                    {
                        break;
                    }

                    PortableDeviceFolder folder = dev.GetFolder(uploadMsg.folder, true);
                    foreach (string filePath in uploadMsg.localFiles)
                    {
                        DoUpload(folder, filePath);

                        // Same byte-based scale as the copy phase, measured against
                        // needUploadSize.
                        int val = Math.Min((int)((uploadSize * 1000) / (needUploadSize != 0 ? needUploadSize : 1)), 1000);
                        progressForm.SetValueProgress(progressForm.progress, val);
                        SetEstimatedRest(val, 1000, startUploadTime);

                        // This leaves only the inner loop; the outer loop's own test then stops at
                        // the next folder.
                        if (Cancel)
                        {
                            break;
                        }
                    }
                }
            }

            // Closed under the lock that also guards the field's creation.
            lock(this)
            {
                if (progressForm != null)
                {
                    progressForm.Close();
                }
            }
            
            // Only cancellation makes the run fail.
            res = !Cancel;

            Log.wi("Device: " + dev.Name + " " + (res ? "ok" : "failed"));
            if (res)
            {
                // Follow-up tasks run only after a run that was not cancelled.
                DoTasks();
            }

            return res;
        }

        /// <summary>
        /// Runs each task whose action list shares a name with performedActions. The try wraps the
        /// whole loop, so one task that throws stops the remaining ones and the exception is only
        /// logged.
        /// </summary>
        private void DoTasks()
        {
            if (Program.tasks.Count > 0)
            {
                try
                {
                    foreach (dbTask t in Program.tasks.Values)
                    {
                        // Intersect compares names with default string equality, so case matters.
                        if (t.Actions != null && t.Actions.Length > 0 && t.Actions.Intersect(performedActions).Count() > 0)
                        {
                            Program.RunTask(t);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.we(ex);
                }
            }
        }

        /// <summary>
        /// Records each action name once, however many files it handled.
        /// </summary>
        private void AddToPerformed(dbAction act)
        {
            if (!performedActions.Contains(act.name))
            {
                performedActions.Add(act.name);
            }
        }

        /// <summary>
        /// Получить список действий назначенных на это устройство
        /// </summary>
        private List<dbAction> GetActions()
        {
            // Names in dbDev.actions with no entry in Program.actions are skipped silently. List
            // order is kept, and GetAction takes the first match in this order.
            List<dbAction> res = new List<dbAction>();
            for (int i = 0; i < dbDev.actions.Length; i++)
            {
                if (Program.actions.ContainsKey(dbDev.actions[i]))
                {
                    dbAction act = Program.actions[dbDev.actions[i]];
                    res.Add(act);
                }
            }

            return res;
        }

        /// <summary>
        /// Записать оставшееся примерное время до окончания операции
        /// </summary>
        private void SetEstimatedRest(int val, int max, DateTime start)
        {
            // Total time is extrapolated from the time since the phase's start and the fraction
            // done: 60 s elapsed at val 250 of 1000 gives 240 s, so 180 s are left. Max(val, 1)
            // keeps a zero progress from dividing by zero.
            TimeSpan elapsed = DateTime.Now - start;
            TimeSpan interimTime = TimeSpan.FromSeconds(elapsed.TotalSeconds * max / Math.Max(val, 1)) - elapsed;
            // это означает что <interimTime> в формате {hh:}mm:ss,
            // т.е. часы не пишутся если = 0, а минуты и секунды всегда
            StringBuilder sb = new StringBuilder();
            // Hours appear only when at least one; TotalHours is used so a span over a day is not
            // wrapped. 3725 s gives "01:02:05"; 125 s gives "02:05".
            if (interimTime.TotalHours >= 1)
            {
                sb.AppendFormat("{0:00}:", (int)interimTime.TotalHours);
            }

            sb.AppendFormat("{0:00}:", interimTime.Minutes);
            sb.AppendFormat("{0:00}", interimTime.Seconds);
            
            progressForm.SetText(progressForm.lbNumEstimated, sb.ToString());
        }

        /// <summary>
        /// Определение общей папки для всех действий. (Самое начало пути до папки)
        /// </summary>
        private PortableDeviceFolder GetCommonFolder(dbAction[] actions)
        {
            // Builds the longest common prefix, character by character, of the actions' srcFolder
            // values. The first action seeds it; any later action with an empty srcFolder resets
            // it to "". Characters are compared with case. Example: "Phone/DCIM/Camera" and
            // "Phone/DCIM/Shots" give "Phone/DCIM/".
            string commonPath = null;
            foreach (dbAction act in actions)
            {
                if (commonPath == null)
                {
                    commonPath = (act.srcFolder != null ? act.srcFolder : "");
                }
                else
                {
                    if (!string.IsNullOrEmpty(act.srcFolder))
                    {
                        String curCommon = "";
                        int c_len = Math.Min(commonPath.Length, act.srcFolder.Length);
                        for (int i = 0; i < c_len; i++)
                        {
                            if (commonPath[i].Equals(act.srcFolder[i]))
                            {
                                curCommon += commonPath[i];
                            }
                            else
                            {
                                break;
                            }
                        }
                        commonPath = curCommon;
                    }
                    else
                    {
                        commonPath = "";
                    }
                }
            }

            // A prefix that ends inside a folder name ("Phone/D" of Phone/DCIM and Phone/Docs) is cut
            // back to the last whole folder.
            if (actions.Any(a => (a.srcFolder ?? "").Length > commonPath.Length && !pathDCs.Contains(a.srcFolder[commonPath.Length])))
            {
                // With no separator in the prefix, LastIndexOfAny gives -1 and the prefix becomes
                // "". No cut happens when each longer srcFolder continues with a separator right
                // after the prefix.
                commonPath = commonPath.Substring(0, commonPath.LastIndexOfAny(pathDCs) + 1);
            }

            // Null is returned when there is no shared folder.
            PortableDeviceFolder folder = null;
            if (!string.IsNullOrEmpty(commonPath))
            {
                folder = dev.GetFolder(commonPath, true);
            }
            return folder;
        }

        /// <summary>
        /// After a device folder is enumerated, each upload-type action that covers it maps the
        /// folder to a local folder. Local files that match the action and are missing on the
        /// device, or newer than the device copy, are queued for upload; the outdated device copy
        /// is queued for deletion. Local subfolders missing on the device are queued with all their
        /// contents through AddDirToUpload.
        /// </summary>
        private void dev_AfterFolderEnumEvent(object sender, PortableDeviceEventArgs e)
        {
            PortableDeviceObject pdo = e.obj; 

            if (pdo is PortableDeviceFolder)
            {
                PortableDeviceFolder f = (PortableDeviceFolder)pdo;
                dbAction[] acts = GetActions(f);

                // Local listings are cached only within this call, so actions that map to the same
                // local folder read the disk once.
                Dictionary<string, string[]> files = new Dictionary<string, string[]>();
                Dictionary<string, string[]> folders = new Dictionary<string, string[]>();
                foreach (dbAction act in acts)
                {
                    // Path of this folder below the action's source: "Phone/Music/Rock" with
                    // srcFolder "Phone/Music" gives "Rock", placed under act.folder. An empty
                    // srcFolder keeps the whole device path.
                    string subPath = f.FullName.Substring((act.srcFolder ?? "").Length).Trim(pathDCs);
                    string local_folder = Path.Combine(act.folder, subPath);

                    string[] local_files = null;
                    string[] local_folders = null;

                    if (files.ContainsKey(local_folder))
                    {
                        local_files = files[local_folder];
                        local_folders = folders[local_folder];
                    }
                    else
                    {
                        // A missing local folder leaves both listings null, so this action uploads
                        // nothing here.
                        if (Directory.Exists(local_folder))
                        {
                            local_files = Directory.GetFiles(local_folder, "*.*", SearchOption.TopDirectoryOnly);
                            local_folders = Directory.GetDirectories(local_folder, "*", SearchOption.TopDirectoryOnly);
                            files.Add(local_folder, local_files);
                            folders.Add(local_folder, local_folders);
                        }
                    }
                    
                    if (local_files != null)
                    {
                        List<string> toUpload = new List<string>();

                        foreach (string local_filePath in local_files)
                        {
                            string local_filename = Path.GetFileName(local_filePath);
                            if (act.IsMatch(local_filename))
                            {
                                // A name not in the folder means upload. A device file of that
                                // name is replaced only when the local copy is newer; an entry
                                // that is not a file, such as a subfolder, blocks the upload.
                                bool needUpload = !f.Files.ContainsKey(local_filename);
                                if (!needUpload && f.Files[local_filename] is PortableDeviceFile)
                                {
                                    PortableDeviceFile device_file = (PortableDeviceFile)f.Files[local_filename];
                                    // CompareTo above zero means the local write time is strictly
                                    // later.
                                    needUpload = File.GetLastWriteTime(local_filePath).CompareTo(device_file.LastWriteTime) > 0;
                                    if (needUpload)
                                    {
                                        deleteList.Add(device_file);
                                        Log.wd("Need update on device " + device_file.Name + " local=" + File.GetLastWriteTime(local_filePath) + " device=" + device_file.LastWriteTime);
                                    }
                                }

                                if (needUpload)
                                {
                                    FileInfo info = new FileInfo(local_filePath);
                                    needUploadCount++;
                                    needUploadSize += (UInt64)info.Length;
                                    toUpload.Add(local_filePath);

                                    AddToPerformed(act);
                                }
                            }
                        }

                        if (toUpload.Count > 0)
                        {
                            // Keys are device folder paths: a second action's files for the same
                            // folder are merged in, as AddDirToUpload does.
                            if (uploadDict.ContainsKey(f.FullName))
                            {
                                uploadDict[f.FullName].localFiles = uploadDict[f.FullName].localFiles.Union(toUpload).ToArray();
                            }
                            else
                            {
                                uploadDict.Add(f.FullName, new UploadMsg(f.FullName, toUpload.ToArray()));
                            }
                        }
                    }

                    // Local subfolders with no device entry of the same name are sent whole; those
                    // that exist are compared when the enumeration reaches them.
                    if (local_folders != null)
                    {
                        foreach (string localFolderPath in local_folders)
                        {
                            string local_folderName = Path.GetFileName(localFolderPath);

                            // f.Files also holds non-file entries, as the type test above shows,
                            // so a device subfolder with this name stops the upload.
                            if (!f.Files.ContainsKey(local_folderName))
                            {
                                AddDirToUpload(act, Path.Combine(f.FullName, local_folderName), localFolderPath);
                                // The action is recorded even when the subfolder held no matching
                                // files.
                                AddToPerformed(act);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively queues every matching file under a local folder, building the device path in
        /// step with the local one. A folder without matching files gets no entry, but its
        /// subfolders are still walked.
        /// </summary>
        private void AddDirToUpload(dbAction act, string remoteFolderPath, string localFolderPath)
        {
            string[] localFiles = Directory.GetFiles(localFolderPath, "*.*", SearchOption.TopDirectoryOnly)
                .Where(f => act.IsMatch(Path.GetFileName(f))).ToArray();

            if (localFiles.Length > 0)
            {
                needUploadCount += localFiles.Length;
                // Aggregate without a seed throws on an empty sequence, which the Length check
                // above rules out.
                needUploadSize += (UInt64)localFiles.Select(f => new System.IO.FileInfo(f).Length).Aggregate((s1, s2) => s1 + s2);
            
                if (uploadDict.ContainsKey(remoteFolderPath))
                {
                    uploadDict[remoteFolderPath].localFiles = uploadDict[remoteFolderPath].localFiles.Union(localFiles.AsEnumerable()).ToArray();
                }
                else
                {
                    uploadDict.Add(remoteFolderPath, new UploadMsg(remoteFolderPath, localFiles));
                }
            }

            foreach (string localFolderPath1 in Directory.GetDirectories(localFolderPath, "*", SearchOption.TopDirectoryOnly))
            {
                AddDirToUpload(act, Path.Combine(remoteFolderPath, Path.GetFileName(localFolderPath1)), localFolderPath1);
            }
        }

        /// <summary>
        /// Per enumerated object: a device file is matched to the first copy-type action, mapped to
        /// a local path and, if needed, copied at once or queued. During a scan with copying,
        /// progress is updated in bytes.
        /// </summary>
        private void dev_OnEnumObject(object sender, PortableDeviceEventArgs e)
        {
            PortableDeviceObject pdo = e.obj;

            // Sets the device's CancelEnum flag and skips this object once the dialog is
            // cancelled.
            lock(this) if (Cancel)
            {
                dev.portableDevice.CancelEnum = true;
                return;
            }

            // True for objects 0, 20, 40 and so on, limiting status updates.
            bool showProgress = ((numObj++ % 20) == 0);
            if (showProgress) progressForm.SetProgressStatus(pdo.Name);

            if (pdo is PortableDeviceFile)
            {
                PortableDeviceFile file = (PortableDeviceFile)pdo;
                scandedFileSize += file.Size;

                dbAction act = GetAction(file);
                if (act != null)
                {
                    string localFilename = GetLocalFilename(act, file);

                    if (NeedCopy(act, file, localFilename))
                    {
                        needCopyCount += 1;
                        needCopySize += file.Size;
                        // Only "Move" (any case) deletes the device file after copying; "Copy" and
                        // "Sync" keep it.
                        CopyMsg msg = new CopyMsg(file, localFilename, act.operation.Equals("Move", StringComparison.OrdinalIgnoreCase));

                        AddToPerformed(act);
                        if (Program.settings.PerformActionsOnScan)
                        {
                            DoCopy(msg.file, msg.localFileFullPath, msg.deleteAfterCopy);
                        }
                        else
                        {
                            // Keyed by device path plus name, the order later used by the copy
                            // phase.
                            copyDict.Add(Path.Combine(file.Path, file.Name), msg);
                        }
                    }
                }

                if (Program.settings.PerformActionsOnScan)
                {
                    // Scan progress against used space: 2,000,000,000 bytes scanned of
                    // 8,000,000,000 used gives 250.
                    int v = Math.Min((int)((scandedFileSize * 1000) / (allFilesSize != 0 ? allFilesSize : 1)), 1000);
                    progressForm.SetValueProgress(progressForm.progress, v);
                    // The estimate is refreshed only on every 20th object.
                    if (showProgress) SetEstimatedRest(v, 1000, startTime);
                }
            }
            else if (pdo is PortableDeviceStorage)
            {
                PortableDeviceStorage storage = (PortableDeviceStorage)pdo;
                // Holds the last storage seen.
                storageName = Path.Combine(storage.Path, storage.Name);
            }
        }

        /// <summary>
        /// Получить действие необходимое для копирования данного файла
        /// <para>Возвращает null если действия для копирования не найдено</para>
        /// </summary>
        private dbAction GetAction(PortableDeviceFile file)
        {
            // Returns the first copy-type action, in list order, whose wildcard matches the file
            // name and whose srcFolder is a case-insensitive prefix of the file's path; an action
            // without srcFolder matches any path.
            dbAction res = null;
            List<dbAction>  copyActions = actions.Where(a => copyOperations.Contains(a.operation)).ToList();

            foreach (var act in copyActions)
            {
                if (act.IsMatch(file.Name))
                {
                    if (!string.IsNullOrEmpty(act.srcFolder))
                    {
                        if (file.Path.StartsWith(act.srcFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            res = act;
                        }
                    }
                    else
                    {
                        res = act;
                    }
                }

                // Stops at the first hit, so an earlier action wins over later ones.
                if (res != null) break;
            }

            return res;
        }

        private dbAction[] GetActions(PortableDeviceFolder folder)
        {
            // Unlike GetAction, this collects every upload-type action whose srcFolder is a
            // case-insensitive prefix of the folder path, or that has no srcFolder. The test is a
            // plain string prefix.
            List<dbAction> res = new List<dbAction>();
            List<dbAction> uploadActions = actions.Where(a => uploadOperations.Contains(a.operation)).ToList();

            foreach (var act in uploadActions)
            {
                if (!string.IsNullOrEmpty(act.srcFolder))
                {
                    if (folder.FullName.StartsWith(act.srcFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        res.Add(act);
                    }
                }
                else
                {
                    res.Add(act);
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Получить путь и имя файла для сохранения на компьютере
        /// </summary>
        private string GetLocalFilename(dbAction act, PortableDeviceFile file)
        {
            // These macros are re-registered for every file, replacing the previous file's values;
            // "f" is the device file name.
            macroParser.RegisterParameter("LastWriteTime", file.LastWriteTime);
            macroParser.RegisterParameter("CreationTime", file.CreationTime);
            macroParser.RegisterParameter("f", file.Name);

            string name = "";
            // Sync mirrors the device layout under act.folder. Other operations build the path
            // from the expanded folder and sort templates, using either the expanded fname
            // template or the original name.
            if (act.operation.Equals("Sync", StringComparison.OrdinalIgnoreCase))
            {
                // для Sync sort & fname не используется - копирование идет без переименования
                string actPath = act.srcFolder ?? "";
                // Sync keeps the device folder layout under act.folder. file.Path starts with
                // srcFolder, as GetAction checks.
                string localPath = file.Path.Substring(actPath.Length).Trim(pathDCs);
                // Relative device path, placed under the action's local folder.
                string file_path = Path.Combine(act.folder, localPath);

                name = Path.Combine(file_path, file.Name);
            }
            else
            {
                // Folder and sort templates are expanded with the current file's macros and joined
                // as folder, then subfolder.
                string path = Path.Combine(macroParser.ExpandMacros(act.folder), macroParser.ExpandMacros(act.sort));
                // An empty fname template keeps the device file name.
                string filename = (string.IsNullOrEmpty(act.fname) ? file.Name : macroParser.ExpandMacros(act.fname));

                name = Path.Combine(path, filename);
            }

            return name;
        }

        /// <summary>
        /// Проверяем нужно ли сохранять, или уже скопирован this файл
        /// </summary>
        private bool NeedCopy(dbAction act, PortableDeviceFile file, string localFilename)
        {
            // A missing local file is always copied. An existing one is copied again only for
            // Sync, and only when it is older than the device file; Copy and Move leave existing
            // local files alone.
            bool needCopy = (!File.Exists(localFilename));
            if (!needCopy && act.operation.Equals("Sync", StringComparison.OrdinalIgnoreCase))
            {
                // CompareTo below zero means the local write time is earlier than the device's.
                needCopy = File.GetLastWriteTime(localFilename).CompareTo(file.LastWriteTime) < 0;
                if (needCopy)
                {
                    Log.wd("Need update on computer " + localFilename + " local=" + File.GetLastWriteTime(localFilename) + " device=" + file.LastWriteTime);
                }
            }
            return needCopy;
        }

        /// <summary>
        /// Picks actions for a new device: walks all device files and keeps each action that
        /// matches at least one file name, then stores their names in dbDev.actions. Returns true
        /// in every case.
        /// </summary>
        public bool DoFirstScan()
        {
            bool res = true;

            if (Program.settings.DoNotScanNewDevice)
            {
                return res;
            }

            System.Threading.Thread.Sleep(100);
            
            progressForm.ShowCopyPanel(false);

            progressForm.SetProgress(progressForm.progress, 0, 1000);
            progressForm.SetStatus("First Scan");
            
            System.Threading.Thread.Sleep(100);

            // Used space is the denominator for scan progress.
            devSize = dev.Capacity-dev.FreeSpace;
            scanedSize = 0;

            List<dbAction> ActionsToCheck = new List<dbAction>();
            List<dbAction> usedActions = new List<dbAction>();

            List<Wildcard> usedWildcards = new List<Wildcard>();

            // Every configured action is a candidate, not only those already assigned to the
            // device.
            ActionsToCheck.AddRange(Program.actions.Select(d => d.Value));

            dev.OnEnumObject += dev_OnEnumObjectScan;
            // The scan handler is attached only while GetFiles runs, to show progress.
            files = dev.GetFiles();
            dev.OnEnumObject -= dev_OnEnumObjectScan;

            // A file already matched by a chosen action is skipped; otherwise the first remaining
            // action that matches it is chosen. Each file adds at most one action, and the walk
            // stops once none are left.
            foreach (var file in files)
            {
                bool check = true;
                if (usedActions.Count > 0)
                {
                    check = (usedActions.Any(a => a.IsMatch(file.Name)) == false);
                }

                if (check)
                {
                    foreach (dbAction ac in ActionsToCheck)
                    {
                        if (ac.IsMatch(file.Name))
                        {
                            usedWildcards.Add(ac.LastMatchedWildcard());

                            usedActions.Add(ac);
                            // Removing from the list being iterated is allowed here only because
                            // the loop breaks right after.
                            ActionsToCheck.Remove(ac);
                            break;
                        }
                    }
                }

                if (ActionsToCheck.Count == 0)
                {
                    break;
                }
            }

            // dbDev.actions is replaced only when something matched, in order of discovery;
            // otherwise it is left as it was.
            if (usedActions.Count > 0)
            {
                dbDev.actions = new string[usedActions.Count];
                for (int i = 0; i < usedActions.Count; i++)
                {
                    dbDev.actions[i] = usedActions[i].name;
                }
            }

            return res;
        }

        /// <summary>
        /// Progress handler for DoFirstScan: stops the enumeration on cancel and updates the name
        /// and byte-based bar on every 10th file.
        /// </summary>
        private void dev_OnEnumObjectScan(object sender, PortableDeviceEventArgs e)
        {
            PortableDeviceObject pdo = e.obj;

            lock(this) if (Cancel)
            {
                dev.portableDevice.CancelEnum = true;
                return;
            }

            if (pdo is PortableDeviceFile)
            {
                PortableDeviceFile file = (PortableDeviceFile)pdo;
                scanedSize += file.Size;

                bool needUpdate = (scanNum++ % 10 == 0);
                if (needUpdate)
                {
                    progressForm.SetProgressStatus(file.Name);

                    if (devSize != 0)
                    {
                        // 1,000,000 bytes scanned of 4,000,000 used gives 250, capped at 1000.
                        int val = Math.Min((int)((scanedSize * 1000) / (devSize != 0 ? devSize : 1)), 1000);
                        progressForm.SetValueProgress(progressForm.progress, val);
                    }
                }
            }
        }

        /// <summary>
        /// Bytes per millisecond times 1000 gives bytes per second, with decimal units: 3,000,000
        /// bytes in 2 s is 1,500,000 B/s, shown as "  1.5 Mb/s". A zero time span returns an empty
        /// string.
        /// </summary>
        public static String Speed(UInt64 size, TimeSpan time)
        {
            String res = "";
            if (time.TotalMilliseconds != 0)
            {
                double bs = size / time.TotalMilliseconds * 1000;
                if (bs > 1000000)
                {
                    res = String.Format("{0,5:F1} Mb/s", bs / 1000000);
                }
                else if (bs > 1000)
                {
                    res = String.Format("{0,5:F1} Kb/s", bs / 1000);
                }
                else
                {
                    res = String.Format("{0,5:F0} b/s", bs);
                }
            }

            return res;
        }

        /// <summary>
        /// Disposing only closes the progress dialog.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
    }

    /// <summary>
    /// One queued device-to-computer transfer: source file, full local target path, and whether to
    /// move instead of copy.
    /// </summary>
    public class CopyMsg
    {
        public PortableDeviceFile file;
        public String localFileFullPath;
        public bool deleteAfterCopy;

        public CopyMsg(PortableDeviceFile file, String localFileFullPath, bool deleteAfterCopy = false)
        {
            this.file = file;
            this.localFileFullPath = localFileFullPath;
            this.deleteAfterCopy = deleteAfterCopy;
        }
    }

    /// <summary>
    /// One upload batch: a device folder path and the local files to place in it; entries for the
    /// same folder are merged by Union.
    /// </summary>
    public class UploadMsg
    {
        public string folder;
        public string[] localFiles;
        public bool deleteAfterCopy;

        public UploadMsg(string folder, string[] localFiles, bool deleteAfterCopy = false)
        {
            this.folder = folder;
            this.localFiles = localFiles;
            this.deleteAfterCopy = deleteAfterCopy;
        }
    }

    /// <summary>
    /// Pairs a device folder with an action.
    /// </summary>
    public class BackSyncMsg
    {
        public PortableDeviceFolder folder;
        public dbAction act;

        public BackSyncMsg(PortableDeviceFolder folder, dbAction act)
        {
            this.folder = folder;
            this.act = act;
        }
    }

    /// <summary>
    /// Pairs a form control with a text value.
    /// </summary>
    public class ProgressMsg
    {
        public System.Windows.Forms.Control control;
        public string value;

        public ProgressMsg(Control control, string value)
        {
            this.control = control;
            this.value = value;
        }
    }

}
