/*
 * Wraps one portable device so that it connects when constructed and disconnects on Dispose, and
 * adds file transfer helpers and a per-device sync number. Most members pass straight through to
 * the wrapped PortableDevice. CopyFile, MoveFile and UploadFile catch every exception, log it
 * through Log.we and return false instead. SerialNumber resolves the sync number lazily. It tries
 * the device's own serial first, then the volume serial of a drive-letter folder, then the first
 * line of nnSync.txt on the device. If all of these fail, it takes a fresh number from the program
 * settings and writes it back to the device.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using brirolio.lib;
using brirolio.lib.wpd;
using brirolio.nnSync.Properties;

namespace brirolio.nnSync
{
    public class Device : IDisposable
    {
        /// <summary>
        /// Получение информации о разделе
        /// </summary>
        /// <param name="strPathName">Полный путь к устройству в формате "A:\\"</param>
        /// <param name="strVolumeNameBuffer">Буфер для получения имени раздела</param>
        /// <param name="lngVolumeNameSize">Размер буфера для получения имени раздела</param>
        /// <param name="lngVolumeSerialNumber">Возвращаемый серийный номер раздела</param>
        /// <param name="lngMaximumComponentLength">Длина самого длинного файла&папки в формате 8.3 </param>
        /// <param name="lngFileSystemFlags">Набор флагов, содержащих характеристики файлового устройства</param>
        /// <param name="strFileSystemNameBuffer">Буфер для строки с логическим именем устрйсва</param>
        /// <param name="lngFileSystemNameSize">Размер буфера для строки с логическим именем</param>
        /// <returns>Код операции. 1 - если операция выполнена успешно, 0 - ошибка.</returns>
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        public static extern int GetVolumeInformation(
            string strPathName,
            System.Text.StringBuilder strVolumeNameBuffer,
            int lngVolumeNameSize,
            out uint lngVolumeSerialNumber,
            out int lngMaximumComponentLength,
            out int lngFileSystemFlags,
            System.Text.StringBuilder strFileSystemNameBuffer,
            int lngFileSystemNameSize);

        public PortableDevice portableDevice { get; private set; }
        ulong serialNumber = 0;
        /// <summary>
        /// Zero also marks the number as not yet computed, so a lookup that ends in 0 runs again on
        /// the next read, including the fallback that takes a new number from the settings.
        /// </summary>
        public ulong SerialNumber { get { if (serialNumber == 0) serialNumber = GetSynchroNumber(); return serialNumber; } }

        public string Name { get { return portableDevice.FriendlyName; } }
        public string Id { get { return portableDevice.DeviceId; } }
        public PortableDevice.DeviceTypes DeviceType { get { return portableDevice.DeviceType; } }
        public PortableDeviceFolder GetContents(PortableDeviceFolder root = null, bool subfolders = true) { return portableDevice.GetContents(root, subfolders); }
        public PortableDeviceFile[] GetFiles() { return portableDevice.GetFiles(); }

        /// <summary>
        /// These events pass subscriptions straight to the wrapped device, so handlers attach to
        /// that device itself and not to this object.
        /// </summary>
        public event EventHandler<PortableDeviceEventArgs> OnEnumObject { add { portableDevice.OnObjectEnum += value; } remove { portableDevice.OnObjectEnum -= value; } }
        public event EventHandler<PortableDeviceEventArgs> BeforeFolderEnumEvent { add { portableDevice.BeforeFolderEnumEvent += value; } remove { portableDevice.BeforeFolderEnumEvent -= value; } }
        public event EventHandler<PortableDeviceEventArgs> AfterFolderEnumEvent { add { portableDevice.AfterFolderEnumEvent += value; } remove { portableDevice.AfterFolderEnumEvent -= value; } }

        /// <summary>
        /// Name of the file that holds the sync number in the folder found by GetSynchroIdFolder;
        /// only its first line is parsed.
        /// </summary>
        private string nnSynchro_id = "nnSync.txt";

        public Device(PortableDevice portableDevice)
        {
            this.portableDevice = portableDevice;
            // A failed Connect is only logged; the object is still built, and later calls go to
            // the device in whatever state it is in.
            try
            {
                this.portableDevice.Connect();
            }
            catch (Exception ex)
            {
                Log.we(ex);
            }
        }

        ulong capacity = 0;
        ulong freeSpace = 0;

        public ulong Capacity
        {
            get
            {
                // Sums the capacity of every storage and keeps the total once it is non-zero, so
                // later reads return that first total; a device that reports 0 is queried again on
                // each read.
                if (capacity == 0)
                    foreach (PortableDeviceStorage pds in portableDevice.GetStorages())
                        capacity += pds.Capacity;
                return capacity;
            }
        }

        public ulong FreeSpace
        {
            get
            {
                // Cached the same way as Capacity, so the value seen on the first non-zero read is
                // kept and does not follow later copies or deletions.
                if (freeSpace == 0)
                    foreach (PortableDeviceStorage pds in portableDevice.GetStorages())
                        freeSpace += pds.FreeSpace;
                return freeSpace;
            }
        }

        public ulong GetSynchroNumber()
        {
            ulong number = 0;
            try
            {
                string serial = portableDevice.SerialNumber;
                // A serial longer than one character becomes the number if it parses as an
                // unsigned integer; if it does not parse, the result is 0 and the fallbacks below
                // are not tried.
                if (serial.Length > 1)
                    ulong.TryParse(serial, out number);
                else
                {
                    PortableDeviceFolder folder = GetSynchroIdFolder();
                    if (folder != null)
                    {
                        // Only a bare drive letter from C to Z, such as "E:", is taken as a volume
                        // whose serial can be read.
                        Regex rx = new Regex(@"^[C-Z]:$");
                        if (rx.IsMatch(folder.Name))
                            number = GetVolumeSerial(folder.Name + "\\"); // The volume API takes a root with its backslash
                        if (number == 0)
                        {
                            try
                            {
                                // The file is read only when the folder listing holds an entry
                                // with that name that is a file; a first line that is not numeric
                                // leaves the number at 0.
                                if (folder.Files.ContainsKey(nnSynchro_id) && folder.Files[nnSynchro_id] is PortableDeviceFile)
                                {
                                    string[] lines = portableDevice.GetFileLines(folder.Files[nnSynchro_id] as PortableDeviceFile);
                                    if (lines.Length > 0)
                                        ulong.TryParse(lines[0], out number);
                                }
                            }
                            catch (Exception ex) { Log.we(ex); }
                        }
                        if (number == 0)
                        {
                            // The post-increment hands out the current counter and advances it,
                            // for example 7 is used and 8 is stored, and the settings are saved
                            // before the device write, so the counter has already moved on even if
                            // that write fails.
                            ulong num = Program.settings.NextDeviceNumber++;
                            Program.SaveSettings();
                            // The number is kept only if it was written; otherwise 0 is returned
                            // and the next SerialNumber read allocates again.
                            if (SetSynchroNumber(num))
                                number = num;
                        }
                    }
                }
            }
            catch (Exception ex) { Log.we(ex); }
            return number;
        }

        public bool SetSynchroNumber(ulong number)
        {
            bool ret = false;
            PortableDeviceFolder folder = GetSynchroIdFolder();
            if (folder != null)
            {
                try
                {
                    // Writes only when the folder listing has no nnSync.txt, so an existing file
                    // is left as it is and the method returns false.
                    if (!folder.Files.ContainsKey(nnSynchro_id))
                    {
                        // The content is a single line holding the decimal number, which is the
                        // form GetSynchroNumber parses back from the first line.
                        portableDevice.TransferContentToDevice(new string[] { number.ToString() }, nnSynchro_id, folder.Id);
                        ret = true;
                    }
                }
                catch (Exception ex) { Log.we(ex); }
            }
            return ret;
        }

        private PortableDeviceFolder GetSynchroIdFolder()
        {
            PortableDeviceFolder folder = null;
            try
            {
                // Lists the top level by passing a newly constructed folder object, then loads the
                // contents of each entry in turn.
                PortableDeviceFolder root = portableDevice.GetFolderContents(new PortableDeviceFolder());
                foreach (PortableDeviceObject pdo in root.Files.Values)
                {
                    folder = portableDevice.GetFolderContents(pdo as PortableDeviceFolder);
                    // Stops at the first entry named "Phone"; if no entry has that name, the last
                    // entry visited is returned, and the result is null when the top level is
                    // empty.
                    if (folder.Name.Equals("Phone"))
                        break; // телефон
                }
            }
            catch (Exception ex)
            {
                // After an error the result is whichever folder was loaded before it, possibly
                // null.
                Log.we(ex);
            }
            return folder;
        }

        /// <summary>
        /// An existing local file with the target name is left untouched, unless it is older than the
        /// device file, and still reported as success.
        /// </summary>
        public bool CopyFile(PortableDeviceFile poFile, string saveToPath, string saveToName = null)
        {
            bool ret = true;
            try
            {
                if (!Directory.Exists(saveToPath))
                    Directory.CreateDirectory(saveToPath);
                // Target path for the freshness check; when saveToName is null it uses the device
                // file's own name.
                var p = Path.Combine(saveToPath, (saveToName != null ? saveToName : poFile.Name));
                if (!File.Exists(p) || File.GetLastWriteTime(p) < poFile.LastWriteTime)
                    portableDevice.DownloadFile(poFile, saveToPath, saveToName);
            }
            catch (Exception ex)
            {
                Log.we(ex);
                ret = false;
            }
            return ret;
        }

        public bool MoveFile(PortableDeviceFile poFile, string saveToPath, string saveToName = null)
        {
            // The device file is deleted only after CopyFile returns true, and that also happens
            // when a local copy already existed and nothing was downloaded.
            bool ret = CopyFile(poFile, saveToPath, saveToName);
            if (ret)
            {
                try
                {
                    portableDevice.DeleteFile(poFile);
                }
                catch (Exception ex)
                {
                    Log.we(ex);
                    ret = false;
                }
            }
            return ret;
        }

        public bool UploadFile(string localFilename, string devPath, string devFileName = null)
        {
            bool ret = true;

            try
            {
                // Calls GetFolder with create set to true; a null result is raised as an exception
                // so that it is logged and reported as false like any other failure.
                PortableDeviceFolder folder = GetFolder(devPath, true);
                if (folder != null)
                    ret = UploadFile(localFilename, folder, devFileName);
                else
                    throw new Exception("Can't get device folder '" + devPath + '\'');
            }
            catch (Exception ex)
            {
                Log.we(ex);
                ret = false;
            }
            return ret;
        }

        public bool UploadFile(string localFilename, PortableDeviceFolder folder, string devFileName = null)
        {
            bool ret = true;
            try
            {
                // Returns the transfer call's result as is; a null folder or a failing transfer is
                // caught, logged and reported as false.
                ret = portableDevice.TransferContentToDevice(localFilename, folder.Id, devFileName);
            }
            catch (Exception ex)
            {
                Log.we(ex);
                ret = false;
            }
            return ret;
        }

        public PortableDeviceFolder[] GetFolders(bool subFolders = true)
        {
            return portableDevice.GetFolders(subFolders);
        }

        public PortableDeviceFolder GetFolder(string path, bool create = false)
        {
            return portableDevice.GetFolder(path, create);
        }

        public PortableDeviceFolder CreateFolder(PortableDeviceFolder parent, string name)
        {
            return portableDevice.CreateFolder(parent, name);
        }

        public void Dispose()
        {
            try
            {
                // Disconnect errors are logged so that a failed disconnect does not escape
                // Dispose.
                portableDevice.Disconnect();
            }
            catch (Exception ex)
            {
                Log.we(ex);
            }
        }

        /// <summary>
        /// Получение серийного номера устройства на этапе выполнения (runtime)
        /// </summary>
        /// <param name="Path">Полный путь устройства в формтае C:\</param>
        /// <returns>Серийный номер устройства</returns>
        public static ulong GetVolumeSerial(string Path)
        {
            uint serNum = 0;
            int maxCompLen = 0;
            StringBuilder volLabel = new StringBuilder(256);
            int volFlags = 0;
            StringBuilder filesysName = new StringBuilder(256);

            // The return code is ignored; on failure serNum stays 0, which GetSynchroNumber treats
            // as no volume serial before it moves on to the file fallback. The 32-bit serial is
            // widened to ulong on return.
            GetVolumeInformation(
              Path, volLabel, volLabel.Capacity, out serNum, out maxCompLen,
              out volFlags, filesysName, filesysName.Capacity);

            return serNum;
        }
    }
}
