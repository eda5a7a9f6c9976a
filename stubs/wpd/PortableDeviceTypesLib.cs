// Stand-in for the Windows Portable Devices COM interop (PortableDeviceTypesLib): the collection
// classes brirolio.lib.wpd creates, implementing the PortableDeviceApiLib interfaces it casts them to.
using System;
using System.Collections.Generic;
using PortableDeviceApiLib;

namespace PortableDeviceTypesLib
{
    /// <summary>
    /// Property values by key; reading a missing key, or one of another type, throws as WPD does.
    /// </summary>
    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        internal readonly Dictionary<_tagpropertykey, object> map = new Dictionary<_tagpropertykey, object>();

        private T Get<T>(_tagpropertykey key)
        {
            object value;
            if (!map.TryGetValue(key, out value))
            {
                throw DiskContent.NotFound(key.fmtid + "/" + key.pid);
            }
            if (!(value is T))
            {
                throw new System.Runtime.InteropServices.COMException("Type mismatch", unchecked((int)0x80020005));
            }
            return (T)value;
        }

        public virtual void GetValue(ref _tagpropertykey key, out tag_inner_PROPVARIANT pValue)
        {
            object value = Get<object>(key);
            pValue = new tag_inner_PROPVARIANT();
            // Only a DateTime comes back as VT_DATE. Any other stored value, a uint, ulong or Guid
            // included, becomes a VT_LPWSTR string here, whereas WPD returns the stored type.
            if (value is DateTime)
            {
                pValue.vt = 7; // VT_DATE
                pValue.date = ((DateTime)value).ToOADate();
            }
            else
            {
                pValue.vt = 31; // VT_LPWSTR
                pValue.str = Convert.ToString(value);
            }
        }

        public virtual void SetStringValue(ref _tagpropertykey key, string Value) { map[key] = Value; }
        public virtual void GetStringValue(ref _tagpropertykey key, out string pValue) { pValue = Get<string>(key); }
        public virtual void GetUnsignedIntegerValue(ref _tagpropertykey key, out uint pValue) { pValue = Get<uint>(key); }
        public virtual void SetUnsignedLargeIntegerValue(ref _tagpropertykey key, ulong Value) { map[key] = Value; }
        public virtual void GetUnsignedLargeIntegerValue(ref _tagpropertykey key, out ulong pValue) { pValue = Get<ulong>(key); }
        public virtual void SetGuidValue(ref _tagpropertykey key, ref Guid Value) { map[key] = Value; }
        public virtual void GetGuidValue(ref _tagpropertykey key, out Guid pValue) { pValue = Get<Guid>(key); }
    }

    public class PortableDeviceKeyCollectionClass : IPortableDeviceKeyCollection
    {
        internal readonly List<_tagpropertykey> keys = new List<_tagpropertykey>();

        public virtual void Add(ref _tagpropertykey Key) { keys.Add(Key); }
    }

    public class PortableDevicePropVariantCollectionClass : IPortableDevicePropVariantCollection
    {
        internal readonly List<tag_inner_PROPVARIANT> items = new List<tag_inner_PROPVARIANT>();

        public virtual void Add(ref tag_inner_PROPVARIANT pValue) { items.Add(pValue); }
    }
}
