using System.Collections.ObjectModel;
using PortableDeviceApiLib;

namespace brirolio.lib.wpd
{
    /// <summary>
    /// The portable devices connected to the computer, as of the last Refresh.
    /// </summary>
    public class PortableDeviceCollection : Collection<PortableDevice>
    {
        public void Refresh()
        {
            Clear();
            IPortableDeviceManager manager = new PortableDeviceManagerClass();
            manager.RefreshDeviceList();
            // GetDevices takes string[] (the interop as commonly corrected); tlbimp's "ref string" returns only one ID.
            uint count = 0;
            manager.GetDevices(null, ref count);
            if (count == 0)
            {
                return;
            }
            string[] ids = new string[count];
            manager.GetDevices(ids, ref count);
            for (int i = 0; i < count; i++)
            {
                Add(new PortableDevice(ids[i]));
            }
        }
    }
}
