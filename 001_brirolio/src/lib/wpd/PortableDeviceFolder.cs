using System.Collections.Generic;

namespace brirolio.lib.wpd
{
    /// <summary>
    /// A folder; Files holds its children by name once it has been enumerated.
    /// </summary>
    public class PortableDeviceFolder : PortableDeviceObject
    {
        public Dictionary<string, PortableDeviceObject> Files { get; private set; }

        /// <summary>
        /// The device's root object.
        /// </summary>
        public PortableDeviceFolder() : this(PortableDevice.DeviceObjectId, "", "")
        {
        }

        internal PortableDeviceFolder(string id, string name, string path) : base(id, name, path)
        {
            Files = new Dictionary<string, PortableDeviceObject>();
        }
    }
}
