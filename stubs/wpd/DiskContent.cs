// Stand-in for the Windows Portable Devices COM interop (PortableDeviceApiLib): the content of one
// device, served from its folder on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PortableDeviceTypesLib;
using ComStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace PortableDeviceApiLib
{
    /// <summary>
    /// A device folder: its subfolders are storages (capacity and free space of their disk), below
    /// them folders and files are what is on disk. Object IDs are paths relative to the device
    /// folder, "DEVICE" being the device object, whose serial number is read from the file
    /// "&lt;device folder&gt;.serial" beside it (empty without one).
    /// </summary>
    internal class DiskContent : IPortableDeviceContent, IPortableDeviceProperties, IPortableDeviceResources
    {
        const string DeviceId = "DEVICE";
        const uint BufferSize = 65536;
        static readonly Guid ObjectKeys = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        static readonly Guid DeviceKeys = new Guid("26D4979A-E643-4626-9E2B-736DC0C92FDC");
        static readonly Guid StorageKeys = new Guid("01A3057A-74D6-4E80-BEA7-DC4C212CE50A");
        static readonly Guid FunctionalObject = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");
        static readonly Guid Folder = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        static readonly Guid GenericFile = new Guid("0085E0A6-8D34-45D7-BC5C-447E59C73D48");

        private readonly string dir;

        internal DiskContent(string dir)
        {
            this.dir = dir;
        }

        internal static COMException NotFound(string what)
        {
            return new COMException("Not found: " + what, unchecked((int)0x80070490)); // ERROR_NOT_FOUND
        }

        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum)
        {
            string path = PathOf(pszParentObjectID);
            if (!Directory.Exists(path))
            {
                throw NotFound(pszParentObjectID);
            }
            string[] entries = pszParentObjectID == DeviceId ? Directory.GetDirectories(path) : Directory.GetFileSystemEntries(path);
            ppenum = new IdEnumerator(entries.Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).Select(n => ChildId(pszParentObjectID, n)));
        }

        public void Properties(out IPortableDeviceProperties ppProperties)
        {
            ppProperties = this;
        }

        public void Transfer(out IPortableDeviceResources ppResources)
        {
            ppResources = this;
        }

        public void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues)
        {
            PortableDeviceValuesClass values = new PortableDeviceValuesClass();
            Dictionary<_tagpropertykey, object> map = values.map;
            string path = PathOf(pszObjectID);
            bool isDir = Directory.Exists(path);
            if (!isDir && !File.Exists(path))
            {
                throw NotFound(pszObjectID);
            }
            map[Key(ObjectKeys, 4)] = Path.GetFileName(path);
            if (pszObjectID == DeviceId)
            {
                string serial = dir + ".serial";
                map[Key(DeviceKeys, 12)] = Path.GetFileName(dir);
                map[Key(DeviceKeys, 9)] = File.Exists(serial) ? File.ReadAllText(serial).Trim() : "";
                map[Key(DeviceKeys, 15)] = 0u; // WPD_DEVICE_TYPE_GENERIC
                map[Key(ObjectKeys, 7)] = FunctionalObject;
            }
            else if (isDir && Path.GetDirectoryName(pszObjectID) == "")
            {
                // Capacity and free space are those of the host disk holding the folder, so all
                // storages on one disk report the same figures; a real device reports each
                // storage's own.
                DriveInfo drive = new DriveInfo(path);
                map[Key(ObjectKeys, 7)] = FunctionalObject;
                map[Key(StorageKeys, 4)] = (ulong)drive.TotalSize;
                map[Key(StorageKeys, 5)] = (ulong)drive.AvailableFreeSpace;
            }
            else
            {
                map[Key(ObjectKeys, 7)] = isDir ? Folder : GenericFile;
                map[Key(ObjectKeys, 12)] = Path.GetFileName(path);
                map[Key(ObjectKeys, 18)] = File.GetCreationTime(path);
                map[Key(ObjectKeys, 19)] = File.GetLastWriteTime(path);
                if (!isDir)
                {
                    map[Key(ObjectKeys, 11)] = (ulong)new FileInfo(path).Length;
                }
            }
            List<_tagpropertykey> wanted = ((PortableDeviceKeyCollectionClass)pKeys).keys;
            foreach (_tagpropertykey key in map.Keys.Where(k => !wanted.Contains(k)).ToList())
            {
                map.Remove(key);
            }
            ppValues = values;
        }

        public void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream)
        {
            string path = PathOf(pszObjectID);
            if (!File.Exists(path))
            {
                throw NotFound(pszObjectID);
            }
            pdwOptimalBufferSize = BufferSize;
            // The whole file is read into memory before the stream is returned, unlike a real
            // device stream, which delivers data as it is read.
            ppStream = new DiskStream(new MemoryStream(File.ReadAllBytes(path)), null);
        }

        public void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID)
        {
            ppszObjectID = NewChild(pValues);
            Directory.CreateDirectory(PathOf(ppszObjectID));
        }

        public void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie)
        {
            pdwOptimalWriteBufferSize = BufferSize;
            ppData = new DiskStream(new MemoryStream(), PathOf(NewChild(pValues)));
        }

        public void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults)
        {
            // dwOptions is ignored and ppResults is never set; only files can be deleted, and a
            // folder ID throws not found, whereas WPD can remove folders when recursion is
            // requested.
            foreach (tag_inner_PROPVARIANT id in ((PortableDevicePropVariantCollectionClass)pObjectIDs).items)
            {
                string path = PathOf(id.str);
                if (!File.Exists(path))
                {
                    throw NotFound(id.str);
                }
                File.Delete(path);
            }
        }

        /// <summary>
        /// The ID of a new object from its WPD_OBJECT_PARENT_ID and WPD_OBJECT_ORIGINAL_FILE_NAME.
        /// </summary>
        private string NewChild(IPortableDeviceValues values)
        {
            string parent, name;
            _tagpropertykey parentKey = Key(ObjectKeys, 3), nameKey = Key(ObjectKeys, 12);
            values.GetStringValue(ref parentKey, out parent);
            values.GetStringValue(ref nameKey, out name);
            if (!Directory.Exists(PathOf(parent)))
            {
                throw NotFound(parent);
            }
            return ChildId(parent, name);
        }

        private string PathOf(string id)
        {
            return id == DeviceId ? dir : Path.Combine(dir, id);
        }

        private static string ChildId(string parentId, string name)
        {
            return parentId == DeviceId ? name : Path.Combine(parentId, name);
        }

        private static _tagpropertykey Key(Guid fmtid, uint pid)
        {
            return new _tagpropertykey { fmtid = fmtid, pid = pid };
        }
    }

    internal class IdEnumerator : IEnumPortableDeviceObjectIDs
    {
        private readonly Queue<string> ids;

        internal IdEnumerator(IEnumerable<string> ids)
        {
            this.ids = new Queue<string>(ids);
        }

        public void Next(uint cObjects, out string pObjIDs, ref uint pcFetched)
        {
            pObjIDs = ids.Count > 0 ? ids.Dequeue() : null;
            pcFetched = pObjIDs == null ? 0u : 1u;
        }
    }

    /// <summary>
    /// A resource stream: read from a copy of the file, or written to memory and saved to target on Commit.
    /// </summary>
    internal class DiskStream : IStream, ComStream
    {
        private readonly MemoryStream data;
        private readonly string target;

        internal DiskStream(MemoryStream data, string target)
        {
            this.data = data;
            this.target = target;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            Marshal.WriteInt32(pcbRead, data.Read(pv, 0, cb));
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            // pcbWritten is never filled in, unlike IStream.Write, which reports the number of
            // bytes written when given a pointer.
            data.Write(pv, 0, cb);
        }

        public void Commit(int grfCommitFlags)
        {
            File.WriteAllBytes(target, data.ToArray());
        }

        // The rest of IStream is never called by the wrapper.
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotSupportedException(); }
        public void SetSize(long libNewSize) { throw new NotSupportedException(); }
        public void CopyTo(ComStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Revert() { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) { throw new NotSupportedException(); }
        public void Clone(out ComStream ppstm) { throw new NotSupportedException(); }
    }
}
