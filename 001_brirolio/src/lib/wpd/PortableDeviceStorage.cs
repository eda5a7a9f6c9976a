/*
 * A folder that is a storage. It adds the capacity and free space, both fixed by the internal
 * constructor and read-only afterwards.
 */
namespace brirolio.lib.wpd
{
    public class PortableDeviceStorage : PortableDeviceFolder
    {
        public ulong Capacity { get; private set; }
        public ulong FreeSpace { get; private set; }

        internal PortableDeviceStorage(string id, string name, string path, ulong capacity, ulong freeSpace) : base(id, name, path)
        {
            Capacity = capacity;
            FreeSpace = freeSpace;
        }
    }
}
