// Stand-in for the Windows Portable Devices COM interop (PortableDeviceApiLib): only the types and
// members brirolio.lib.wpd calls, named and typed as tlbimp names them. Each subfolder of
// $WPD_DEVICES_DIR is one connected device (see DiskContent).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// Laid out as a PROPVARIANT as far as the wrapper reads it: vt, then the value at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct tag_inner_PROPVARIANT
    {
        [FieldOffset(0)] internal ushort vt;
        [FieldOffset(8)] internal double date;
        /// <summary>
        /// A real PROPVARIANT keeps a VT_LPWSTR pointer at offset 8, in the same union as the date;
        /// this stub puts the string at offset 16 instead.
        /// </summary>
        [FieldOffset(16)] internal string str;
    }

    public interface IStream
    {
    }

    public interface IPortableDeviceValues
    {
        void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue);
        void SetStringValue(ref _tagpropertykey key, string Value);
        void GetStringValue(ref _tagpropertykey key, out string pValue);
        void GetUnsignedIntegerValue(ref _tagpropertykey key, out uint pValue);
        void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value);
        void GetUnsignedLargeIntegerValue(ref _tagpropertykey key, out ulong pValue);
        void SetGuidValue(ref _tagpropertykey key, ref Guid Value);
        void GetGuidValue(ref _tagpropertykey key, out Guid pValue);
    }

    public interface IPortableDeviceKeyCollection
    {
        void Add(ref _tagpropertykey Key);
    }

    public interface IPortableDevicePropVariantCollection
    {
        void Add(ref tag_inner_PROPVARIANT pValue);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
    }

    public interface IPortableDeviceResources
    {
        void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream);
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum);
        void Properties(out IPortableDeviceProperties ppProperties);
        void Transfer(out IPortableDeviceResources ppResources);
        void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID);
        void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie);
        void Delete(uint dwOptions, IPortableDevicePropVariantCollection pObjectIDs, ref IPortableDevicePropVariantCollection ppResults);
    }

    public interface IPortableDevice
    {
        void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo);
        void Content(out IPortableDeviceContent ppContent);
        void Close();
    }

    public interface IPortableDeviceManager
    {
        // string[] as in the commonly corrected interop (tlbimp gives "ref string", one ID only).
        void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs);
        void RefreshDeviceList();
    }

    /// <summary>
    /// Lists the device folders: each subfolder of $WPD_DEVICES_DIR, by full path, in name order.
    /// </summary>
    public class PortableDeviceManagerClass : IPortableDeviceManager
    {
        public virtual void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            string root = Environment.GetEnvironmentVariable("WPD_DEVICES_DIR");
            string[] dirs = string.IsNullOrEmpty(root) || !Directory.Exists(root) ? new string[0] : Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).ToArray();
            int count = pPnPDeviceIDs == null ? dirs.Length : Math.Min(dirs.Length, pPnPDeviceIDs.Length);
            if (pPnPDeviceIDs != null)
            {
                Array.Copy(dirs, pPnPDeviceIDs, count);
            }
            pcPnPDeviceIDs = (uint)count;
        }

        /// <summary>
        /// Does nothing here, whereas WPD refreshes its device list; GetDevices in this stub
        /// rereads the folder on every call.
        /// </summary>
        public virtual void RefreshDeviceList()
        {
        }
    }

    public class PortableDeviceClass : IPortableDevice
    {
        private DiskContent content;

        /// <summary>
        /// pClientInfo is ignored here, whereas WPD takes it as the identity of the client
        /// application.
        /// </summary>
        public virtual void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            if (!Directory.Exists(pszPnPDeviceID))
            {
                throw DiskContent.NotFound(pszPnPDeviceID);
            }
            content = new DiskContent(pszPnPDeviceID);
        }

        public virtual void Content(out IPortableDeviceContent ppContent)
        {
            ppContent = content;
        }

        public virtual void Close()
        {
            content = null;
        }
    }
}
