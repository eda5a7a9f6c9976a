/*
 * A device object that also carries the file's size and its last-write and creation times. The
 * internal constructor sets all three once, and they are read-only afterwards.
 */
using System;

namespace brirolio.lib.wpd
{
    public class PortableDeviceFile : PortableDeviceObject
    {
        public ulong Size { get; private set; }
        public DateTime LastWriteTime { get; private set; }
        public DateTime CreationTime { get; private set; }

        internal PortableDeviceFile(string id, string name, string path, ulong size, DateTime lastWriteTime, DateTime creationTime) : base(id, name, path)
        {
            Size = size;
            LastWriteTime = lastWriteTime;
            CreationTime = creationTime;
        }
    }
}
