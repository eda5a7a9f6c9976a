namespace brirolio.lib.wpd
{
    /// <summary>
    /// An object on a device. Path is the device path of the folder holding it, without a leading
    /// separator ("" for a storage); FullName is Path joined with Name.
    /// </summary>
    public class PortableDeviceObject
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Path { get; private set; }
        public string FullName { get { return System.IO.Path.Combine(Path, Name); } }

        protected PortableDeviceObject(string id, string name, string path)
        {
            Id = id;
            Name = name;
            Path = path;
        }
    }
}
