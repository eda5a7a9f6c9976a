/*
 * Wraps one PortableDeviceObject in EventArgs; handlers read it from the public obj field.
 */
using System;

namespace brirolio.lib.wpd
{
    public class PortableDeviceEventArgs : EventArgs
    {
        public PortableDeviceObject obj;

        public PortableDeviceEventArgs(PortableDeviceObject obj)
        {
            this.obj = obj;
        }
    }
}
