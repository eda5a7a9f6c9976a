/*
 * Wraps one device of the Windows Portable Devices API. Connect opens a COM session and keeps its
 * content and properties interfaces; walks, reads, writes and deletes all use them, so Connect
 * must come first, and Disconnect drops them. Walk fills a tree of PortableDeviceFolder objects
 * keyed by name. It reads each child with ReadObject and raises events per object and per folder;
 * GetContents and its wrappers start it from a new root or a given folder, and All flattens the
 * result. Transfers copy through COM streams, and property reads turn absent values into defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PortableDeviceApiLib;
using ComStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace brirolio.lib.wpd
{
    /// <summary>
    /// One device reached through the Windows Portable Devices API. Objects are classified by the
    /// content type they report: functional objects are storages, folders are walked into, the
    /// rest are files.
    /// </summary>
    public class PortableDevice
    {
        /// <summary>
        /// DeviceType is cast straight from the device's number, so member order sets the mapping
        /// (Generic is 0); a number past the last member gives an unnamed enum value.
        /// </summary>
        public enum DeviceTypes { Generic, Camera, MediaPlayer, Phone, Video, PersonalInformationManager, AudioRecorder }

        /// <summary>
        /// The object that device-level properties are read from; GetFolder also refuses to create
        /// a folder directly under an object with this id.
        /// </summary>
        internal const string DeviceObjectId = "DEVICE";

        /// <summary>
        /// Each key is a format GUID plus a property number, built by Key. The fields are not
        /// readonly because the interop calls take them by ref, which C# forbids for readonly
        /// fields outside a static constructor.
        /// </summary>
        static _tagpropertykey WPD_OBJECT_ID = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 2);
        static _tagpropertykey WPD_OBJECT_PARENT_ID = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 3);
        static _tagpropertykey WPD_OBJECT_NAME = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 4);
        static _tagpropertykey WPD_OBJECT_CONTENT_TYPE = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 7);
        static _tagpropertykey WPD_OBJECT_SIZE = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 11);
        static _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 12);
        static _tagpropertykey WPD_OBJECT_DATE_CREATED = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 18);
        static _tagpropertykey WPD_OBJECT_DATE_MODIFIED = Key("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C", 19);
        static _tagpropertykey WPD_DEVICE_SERIAL_NUMBER = Key("26D4979A-E643-4626-9E2B-736DC0C92FDC", 9);
        static _tagpropertykey WPD_DEVICE_FRIENDLY_NAME = Key("26D4979A-E643-4626-9E2B-736DC0C92FDC", 12);
        static _tagpropertykey WPD_DEVICE_TYPE = Key("26D4979A-E643-4626-9E2B-736DC0C92FDC", 15);
        static _tagpropertykey WPD_STORAGE_CAPACITY = Key("01A3057A-74D6-4E80-BEA7-DC4C212CE50A", 4);
        static _tagpropertykey WPD_STORAGE_FREE_SPACE_IN_BYTES = Key("01A3057A-74D6-4E80-BEA7-DC4C212CE50A", 5);
        static _tagpropertykey WPD_RESOURCE_DEFAULT = Key("E81E79BE-34F0-41BF-B53F-F1A06AE87842", 0);

        private IPortableDevice device;
        /// <summary>
        /// A non-null content means connected; Connect and Disconnect test only this field.
        /// </summary>
        private IPortableDeviceContent content;
        private IPortableDeviceProperties properties;

        public string DeviceId { get; private set; }
        public string FriendlyName { get; private set; }
        public string SerialNumber { get; private set; }
        public DeviceTypes DeviceType { get; private set; }

        /// <summary>
        /// A handler sets this to stop the walk under way; each walk clears it first.
        /// </summary>
        public bool CancelEnum { get; set; }

        /// <summary>
        /// Raised after each object is stored in its folder and before any descent into it, so a
        /// handler can set CancelEnum to stop the walk.
        /// </summary>
        public event EventHandler<PortableDeviceEventArgs> OnObjectEnum;
        /// <summary>
        /// Raised before the folder's Files is cleared, so a handler still sees the previous
        /// contents.
        /// </summary>
        public event EventHandler<PortableDeviceEventArgs> BeforeFolderEnumEvent;
        /// <summary>
        /// Raised once a folder's children are listed, so its Files holds them; not raised for a
        /// folder whose walk was cancelled.
        /// </summary>
        public event EventHandler<PortableDeviceEventArgs> AfterFolderEnumEvent;

        internal PortableDevice(string deviceId)
        {
            DeviceId = deviceId;
            // The session is opened only to read the device's identity, and the finally closes it
            // even on failure, so a new instance is disconnected.
            Connect();
            try
            {
                IPortableDeviceValues values = GetValues(DeviceObjectId, WPD_DEVICE_FRIENDLY_NAME, WPD_DEVICE_SERIAL_NUMBER, WPD_DEVICE_TYPE);
                FriendlyName = GetString(values, WPD_DEVICE_FRIENDLY_NAME);
                SerialNumber = GetString(values, WPD_DEVICE_SERIAL_NUMBER);
                // Stays 0, which is Generic, when the device does not report a type.
                uint type = 0;
                try
                {
                    values.GetUnsignedIntegerValue(ref WPD_DEVICE_TYPE, out type);
                }
                catch (COMException)
                {
                }
                DeviceType = (DeviceTypes)type;
            }
            finally
            {
                Disconnect();
            }
        }

        public void Connect()
        {
            // A second Connect is a no-op, so the open session and its interfaces are reused.
            if (content != null)
            {
                return;
            }
            device = new PortableDeviceClass();
            device.Open(DeviceId, NewValues());
            device.Content(out content);
            content.Properties(out properties);
        }

        public void Disconnect()
        {
            if (content == null)
            {
                return;
            }
            // The fields are cleared before Close, so the object counts as disconnected even if
            // Close throws.
            content = null;
            properties = null;
            device.Close();
        }

        /// <summary>
        /// Walks from root (null: the device's root object) and returns it with Files filled.
        /// </summary>
        public PortableDeviceFolder GetContents(PortableDeviceFolder root = null, bool subfolders = true)
        {
            if (root == null)
            {
                root = new PortableDeviceFolder();
            }
            // Cleared here so that a cancel left over from an earlier walk does not stop this one
            // at its first object.
            CancelEnum = false;
            Walk(root, subfolders);
            return root;
        }

        public PortableDeviceFolder GetFolderContents(PortableDeviceFolder folder)
        {
            return GetContents(folder, false);
        }

        public PortableDeviceFile[] GetFiles()
        {
            // Walks the whole device with subfolders on every call, then keeps only the files.
            return All(GetContents()).OfType<PortableDeviceFile>().ToArray();
        }

        /// <summary>
        /// With subFolders false, only the root's direct children are listed.
        /// </summary>
        public PortableDeviceFolder[] GetFolders(bool subFolders = true)
        {
            return All(GetContents(null, subFolders)).OfType<PortableDeviceFolder>().ToArray();
        }

        public PortableDeviceStorage[] GetStorages()
        {
            // One level below the root: the functional objects found there are the storages.
            return GetFolderContents(new PortableDeviceFolder()).Files.Values.OfType<PortableDeviceStorage>().ToArray();
        }

        /// <summary>
        /// Finds a folder by its device path (storage first, either separator); with create, the
        /// missing folders below the storage are made. Null when not found.
        /// </summary>
        public PortableDeviceFolder GetFolder(string path, bool create = false)
        {
            // The path is resolved one name at a time, relisting each level from the device. Split
            // drops empty parts, so "Store/DCIM\\100", "/Store//DCIM/100/" and "Store\\DCIM\\100"
            // all give Store, DCIM, 100.
            PortableDeviceFolder folder = GetFolderContents(new PortableDeviceFolder());
            foreach (string name in path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                PortableDeviceObject obj;
                // An absent name leaves obj null, and a name that is a file also gives null
                // through the as cast.
                folder.Files.TryGetValue(name, out obj);
                PortableDeviceFolder next = obj as PortableDeviceFolder;
                // Creation is never tried directly under the device object, so an unknown first
                // name, the storage, returns null even with create.
                if (next == null && create && folder.Id != DeviceObjectId)
                {
                    next = CreateFolder(folder, name);
                }
                if (next == null)
                {
                    return null;
                }
                // The next name is looked up among the children just listed here.
                folder = GetFolderContents(next);
            }
            return folder;
        }

        public PortableDeviceFolder CreateFolder(PortableDeviceFolder parent, string name)
        {
            IPortableDeviceValues values = NewValues();
            values.SetStringValue(ref WPD_OBJECT_PARENT_ID, parent.Id);
            values.SetStringValue(ref WPD_OBJECT_NAME, name);
            values.SetStringValue(ref WPD_OBJECT_ORIGINAL_FILE_NAME, name);
            values.SetGuidValue(ref WPD_OBJECT_CONTENT_TYPE, ref ContentType.WPD_CONTENT_TYPE_FOLDER);
            string id = null;
            // The device returns the new object's id through the ref argument; storing the folder
            // in the parent's Files lets later lookups find it without relisting.
            content.CreateObjectWithPropertiesOnly(values, ref id);
            PortableDeviceFolder folder = new PortableDeviceFolder(id, name, parent.FullName);
            parent.Files[name] = folder;
            return folder;
        }

        /// <summary>
        /// Saves the file in saveToPath under saveToName (default: its own name), with the
        /// device's times, so later comparisons of times see the two as equal.
        /// </summary>
        public void DownloadFile(PortableDeviceFile file, string saveToPath, string saveToName = null)
        {
            // File.Create replaces an existing file of that name.
            string target = Path.Combine(saveToPath, saveToName ?? file.Name);
            using (FileStream fs = File.Create(target))
            {
                Read(file, fs);
            }
            // The times are set after the stream is closed, because writing the data would
            // otherwise leave the current time as the last write time.
            File.SetCreationTime(target, file.CreationTime);
            File.SetLastWriteTime(target, file.LastWriteTime);
        }

        public string[] GetFileLines(PortableDeviceFile file)
        {
            // The whole file is held in memory. StreamReader decodes as UTF-8 unless a byte order
            // mark says otherwise, and it disposes the MemoryStream too.
            MemoryStream ms = new MemoryStream();
            Read(file, ms);
            ms.Position = 0;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(ms))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Any failure is logged and returns false. The device name defaults to the local file
        /// name.
        /// </summary>
        public bool TransferContentToDevice(string localFilename, string parentId, string devFileName = null)
        {
            try
            {
                using (FileStream fs = File.OpenRead(localFilename))
                {
                    Write(fs, devFileName ?? Path.GetFileName(localFilename), parentId);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.we(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the lines as a text file (UTF-8, one line each); unlike the file upload, a
        /// failure is thrown to the caller.
        /// </summary>
        public bool TransferContentToDevice(string[] lines, string fileName, string parentId)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                sb.AppendLine(line);
            }
            // Encoded without a byte order mark. AppendLine adds Environment.NewLine after every
            // line, including the last, so an empty array gives an empty file.
            using (MemoryStream ms = new MemoryStream(new UTF8Encoding(false).GetBytes(sb.ToString())))
            {
                Write(ms, fileName, parentId);
            }
            return true;
        }

        public bool DeleteFile(PortableDeviceFile file)
        {
            try
            {
                // The ID goes in as a PROPVARIANT, which a values collection builds from a string.
                IPortableDeviceValues values = NewValues();
                values.SetStringValue(ref WPD_OBJECT_ID, file.Id);
                tag_inner_PROPVARIANT pv;
                values.GetValue(ref WPD_OBJECT_ID, out pv);
                IPortableDevicePropVariantCollection ids = (IPortableDevicePropVariantCollection)new PortableDeviceTypesLib.PortableDevicePropVariantCollectionClass();
                ids.Add(ref pv);
                IPortableDevicePropVariantCollection results = null;
                // Returns true once Delete does not throw; the per-object results are not
                // examined.
                content.Delete(0, ids, ref results);
                return true;
            }
            catch (Exception ex)
            {
                Log.we(ex);
                return false;
            }
        }

        private void Walk(PortableDeviceFolder folder, bool subfolders)
        {
            Raise(BeforeFolderEnumEvent, folder);
            // Cleared before relisting, so objects gone from the device drop out. Children are
            // keyed by name, so of two children with the same name only the later one is kept.
            folder.Files.Clear();
            IEnumPortableDeviceObjectIDs enumIds;
            content.EnumObjects(0, folder.Id, null, out enumIds);
            List<string> ids = new List<string>();
            uint fetched;
            // IDs are fetched one per Next call until a call returns none; all IDs are gathered
            // before any object's properties are read.
            do
            {
                string id;
                fetched = 0;
                enumIds.Next(1, out id, ref fetched);
                if (fetched > 0)
                {
                    ids.Add(id);
                }
            }
            while (fetched > 0);

            foreach (string id in ids)
            {
                PortableDeviceObject obj = ReadObject(id, folder.FullName);
                folder.Files[obj.Name] = obj;
                Raise(OnObjectEnum, obj);
                // Descent is depth-first. When a nested walk is cancelled, the check below returns
                // from every enclosing level too, so none of them raises AfterFolderEnumEvent.
                if (!CancelEnum && subfolders && obj is PortableDeviceFolder)
                {
                    Walk((PortableDeviceFolder)obj, true);
                }
                if (CancelEnum)
                {
                    return;
                }
            }
            Raise(AfterFolderEnumEvent, folder);
        }

        private PortableDeviceObject ReadObject(string id, string path)
        {
            // One request covers every property a file, folder or storage may need; those the
            // object lacks fall back to defaults through GetString, GetNumber and GetDate.
            IPortableDeviceValues values = GetValues(id, WPD_OBJECT_CONTENT_TYPE, WPD_OBJECT_NAME, WPD_OBJECT_ORIGINAL_FILE_NAME, WPD_OBJECT_SIZE,
                WPD_OBJECT_DATE_MODIFIED, WPD_OBJECT_DATE_CREATED, WPD_STORAGE_CAPACITY, WPD_STORAGE_FREE_SPACE_IN_BYTES);
            Guid type;
            values.GetGuidValue(ref WPD_OBJECT_CONTENT_TYPE, out type);
            // The original file name is preferred; only when it is empty or absent is
            // WPD_OBJECT_NAME used.
            string name = GetString(values, WPD_OBJECT_ORIGINAL_FILE_NAME);
            if (name.Length == 0)
            {
                name = GetString(values, WPD_OBJECT_NAME);
            }
            // The reported content type alone picks the class: functional object, then folder, and
            // anything else is a file.
            if (type == ContentType.WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT)
            {
                return new PortableDeviceStorage(id, name, path, GetNumber(values, WPD_STORAGE_CAPACITY), GetNumber(values, WPD_STORAGE_FREE_SPACE_IN_BYTES));
            }
            if (type == ContentType.WPD_CONTENT_TYPE_FOLDER)
            {
                return new PortableDeviceFolder(id, name, path);
            }
            return new PortableDeviceFile(id, name, path, GetNumber(values, WPD_OBJECT_SIZE), GetDate(values, WPD_OBJECT_DATE_MODIFIED), GetDate(values, WPD_OBJECT_DATE_CREATED));
        }

        private void Read(PortableDeviceFile file, Stream target)
        {
            IPortableDeviceResources resources;
            content.Transfer(out resources);
            PortableDeviceApiLib.IStream wpdStream;
            uint bufferSize = 0;
            // bufferSize goes in as 0 and comes back from GetStream, and it sizes the copy buffer.
            resources.GetStream(file.Id, ref WPD_RESOURCE_DEFAULT, 0, ref bufferSize, out wpdStream); // 0: STGM_READ
            ComStream source = (ComStream)wpdStream;
            byte[] buffer = new byte[bufferSize];
            // IStream.Read reports the byte count through a pointer, so four bytes of unmanaged
            // memory receive it on each call.
            IntPtr pRead = Marshal.AllocCoTaskMem(sizeof(int));
            try
            {
                int read;
                do
                {
                    source.Read(buffer, buffer.Length, pRead);
                    read = Marshal.ReadInt32(pRead);
                    target.Write(buffer, 0, read);
                }
                while (read > 0);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pRead);
                // Releases the COM stream as soon as the copy ends rather than when the runtime
                // collects it.
                if (Marshal.IsComObject(wpdStream))
                {
                    Marshal.ReleaseComObject(wpdStream);
                }
            }
        }

        private void Write(Stream source, string name, string parentId)
        {
            IPortableDeviceValues values = NewValues();
            values.SetStringValue(ref WPD_OBJECT_PARENT_ID, parentId);
            values.SetStringValue(ref WPD_OBJECT_NAME, name);
            values.SetStringValue(ref WPD_OBJECT_ORIGINAL_FILE_NAME, name);
            // The size is declared before any data is sent, so the source's Length must be known;
            // both the FileStream and the MemoryStream used by the callers provide it.
            values.SetUnsignedLargeIntegerValue(ref WPD_OBJECT_SIZE, (ulong)source.Length);
            values.SetGuidValue(ref WPD_OBJECT_CONTENT_TYPE, ref ContentType.WPD_CONTENT_TYPE_GENERIC_FILE);
            PortableDeviceApiLib.IStream wpdStream;
            uint bufferSize = 0;
            string cookie = null;
            content.CreateObjectWithPropertiesAndData(values, out wpdStream, ref bufferSize, ref cookie);
            ComStream target = (ComStream)wpdStream;
            try
            {
                byte[] buffer = new byte[bufferSize];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // IntPtr.Zero means the count of bytes written is not asked for.
                    target.Write(buffer, read, IntPtr.Zero);
                }
                target.Commit(0); // the object is made on commit
            }
            finally
            {
                if (Marshal.IsComObject(wpdStream))
                {
                    Marshal.ReleaseComObject(wpdStream);
                }
            }
        }

        private void Raise(EventHandler<PortableDeviceEventArgs> handler, PortableDeviceObject obj)
        {
            if (handler != null)
            {
                handler(this, new PortableDeviceEventArgs(obj));
            }
        }

        private IPortableDeviceValues GetValues(string id, params _tagpropertykey[] keys)
        {
            // The keys are added in the order given; the returned values are looked up by key, not
            // by position.
            IPortableDeviceKeyCollection keyCollection = (IPortableDeviceKeyCollection)new PortableDeviceTypesLib.PortableDeviceKeyCollectionClass();
            for (int i = 0; i < keys.Length; i++)
            {
                keyCollection.Add(ref keys[i]);
            }
            IPortableDeviceValues values;
            properties.GetValues(id, keyCollection, out values);
            return values;
        }

        private static IPortableDeviceValues NewValues()
        {
            return (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValuesClass();
        }

        /// <summary>
        /// A property the object lacks reads as "" (strings), 0 (numbers) or DateTime.MinValue.
        /// </summary>
        private static string GetString(IPortableDeviceValues values, _tagpropertykey key)
        {
            string value = "";
            try
            {
                values.GetStringValue(ref key, out value);
            }
            catch (COMException)
            {
            }
            // Also turns a null string from the interop into "".
            return value ?? "";
        }

        private static ulong GetNumber(IPortableDeviceValues values, _tagpropertykey key)
        {
            ulong value = 0;
            try
            {
                values.GetUnsignedLargeIntegerValue(ref key, out value);
            }
            catch (COMException)
            {
            }
            return value;
        }

        /// <summary>
        /// Dates come as VT_DATE, an OLE date (double) after the PROPVARIANT's 8-byte header,
        /// which is read from the raw value rather than through the interop's union fields.
        /// </summary>
        private static DateTime GetDate(IPortableDeviceValues values, _tagpropertykey key)
        {
            tag_inner_PROPVARIANT pv;
            try
            {
                values.GetValue(ref key, out pv);
            }
            catch (COMException)
            {
                return DateTime.MinValue;
            }
            // The PROPVARIANT is copied to unmanaged memory so its type tag and raw value can be
            // read by offset; any type other than VT_DATE gives DateTime.MinValue, and the memory
            // is freed in every case.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(pv));
            try
            {
                Marshal.StructureToPtr(pv, p, false);
                const short VT_DATE = 7;
                return Marshal.ReadInt16(p) == VT_DATE ? DateTime.FromOADate(BitConverter.Int64BitsToDouble(Marshal.ReadInt64(p, 8))) : DateTime.MinValue;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        private static _tagpropertykey Key(string fmtid, uint pid)
        {
            _tagpropertykey key = new _tagpropertykey();
            key.fmtid = new Guid(fmtid);
            key.pid = pid;
            return key;
        }

        /// <summary>
        /// Yields each object, then that folder's whole subtree, in Files' own order. It uses only
        /// the tree already filled and makes no device calls: a root holding folder A with x, then
        /// file b, yields A, x, b.
        /// </summary>
        private static IEnumerable<PortableDeviceObject> All(PortableDeviceFolder folder)
        {
            foreach (PortableDeviceObject obj in folder.Files.Values)
            {
                yield return obj;
                if (obj is PortableDeviceFolder)
                {
                    foreach (PortableDeviceObject child in All((PortableDeviceFolder)obj))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
