/*
 * Tests the portable-device wrapper against devices laid out as folders under a temporary
 * directory named by the WPD_DEVICES_DIR environment variable. SetUp builds two device folders,
 * points the variable at them, refreshes a PortableDeviceCollection and connects Phone1. TearDown
 * disconnects, clears the variable and deletes the tree, so each test starts from a fresh copy.
 * The tests cover enumeration event order and cancelling, path lookup and folder creation,
 * transfers both ways with deletion, text-line round trips, and serials read from side files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using brirolio.lib.wpd;
using NUnit.Framework;

namespace tests
{
    /// <summary>
    /// The wrapper on devices made as folders in a temporary WPD_DEVICES_DIR (the stubs/ stand-in).
    /// </summary>
    [TestFixture]
    public class WpdTests
    {
        private string root;
        private PortableDevice dev;

        [SetUp]
        public void MakeDevices()
        {
            // A GUID in the name keeps each run's tree apart from leftovers of earlier runs.
            root = Path.Combine(Path.GetTempPath(), "wpd" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Phone1", "Phone", "DCIM"));
            // Phone2 holds no files; it is there so the collection lists two devices, one without
            // a serial file.
            Directory.CreateDirectory(Path.Combine(root, "Phone2", "Card"));
            File.WriteAllText(Path.Combine(root, "Phone1", "Phone", "DCIM", "a.jpg"), "jpeg");
            File.WriteAllText(Path.Combine(root, "Phone1", "Phone", "b.txt"), "b");
            // The serial file sits beside the device folder, not inside it; the serial test
            // expects the trailing newline to be dropped.
            File.WriteAllText(Path.Combine(root, "Phone1.serial"), "123456\n");
            // Set before Refresh so the collection lists these folders as devices.
            Environment.SetEnvironmentVariable("WPD_DEVICES_DIR", root);
            PortableDeviceCollection devices = new PortableDeviceCollection();
            devices.Refresh();
            dev = devices.First(d => d.FriendlyName == "Phone1");
            dev.Connect();
        }

        [TearDown]
        public void RemoveDevices()
        {
            // Disconnect before the tree is deleted; clearing the variable keeps later fixtures
            // from inheriting it.
            dev.Disconnect();
            Environment.SetEnvironmentVariable("WPD_DEVICES_DIR", null);
            Directory.Delete(root, true);
        }

        [Test]
        public void WalkRaisesEventsInOrderWithFilesFilledAfter()
        {
            List<string> events = new List<string>();
            dev.BeforeFolderEnumEvent += (s, e) => events.Add("before " + e.obj.FullName);
            dev.OnObjectEnum += (s, e) => events.Add(e.obj.GetType().Name + " " + e.obj.Path + "|" + e.obj.FullName);
            // Files is read inside the after-event, so the expected strings prove a folder is
            // already filled when it fires.
            dev.AfterFolderEnumEvent += (s, e) => events.Add("after " + e.obj.FullName + ": " + string.Join(",", ((PortableDeviceFolder)e.obj).Files.Keys));

            PortableDeviceFolder top = dev.GetContents();

            string dcim = Path.Combine("Phone", "DCIM");
            // The walk is depth-first: each container raises "before", then each child in turn (a
            // child folder's whole subtree before the next sibling), then "after" with its filled
            // keys; the root has an empty FullName and the storage an empty Path.
            CollectionAssert.AreEqual(new[]
            {
                "before ",
                "PortableDeviceStorage |Phone",
                "before Phone",
                "PortableDeviceFolder Phone|" + dcim,
                "before " + dcim,
                "PortableDeviceFile " + dcim + "|" + Path.Combine(dcim, "a.jpg"),
                "after " + dcim + ": a.jpg",
                "PortableDeviceFile Phone|" + Path.Combine("Phone", "b.txt"),
                "after Phone: DCIM,b.txt",
                "after : Phone",
            }, events);
            PortableDeviceStorage storage = (PortableDeviceStorage)top.Files["Phone"];
            Assert.That(storage.Capacity, Is.GreaterThan(0UL));
            Assert.That(storage.FreeSpace, Is.InRange(1UL, storage.Capacity));
            PortableDeviceFile file = (PortableDeviceFile)((PortableDeviceFolder)storage.Files["DCIM"]).Files["a.jpg"];
            // "jpeg" written as text is four bytes, hence Size 4.
            Assert.AreEqual(4UL, file.Size);
            Assert.That(file.LastWriteTime, Is.EqualTo(File.GetLastWriteTime(Path.Combine(root, "Phone1", dcim, "a.jpg"))).Within(TimeSpan.FromMilliseconds(1)));
            // GetFiles flattens every folder into files only, leaving out the DCIM folder and the
            // storage.
            CollectionAssert.AreEquivalent(new[] { "a.jpg", "b.txt" }, dev.GetFiles().Select(f => f.Name));
            Assert.AreEqual("Phone", dev.GetStorages().Single().Name);
        }

        [Test]
        public void CancelEnumStopsTheWalk()
        {
            List<string> seen = new List<string>();
            int after = 0;
            // Cancelling on DCIM stops the walk at once: a.jpg and b.txt are never reported and no
            // after-event fires for any folder.
            EventHandler<PortableDeviceEventArgs> stop = (s, e) => { seen.Add(e.obj.Name); dev.CancelEnum = e.obj.Name == "DCIM"; };
            dev.OnObjectEnum += stop;
            dev.AfterFolderEnumEvent += (s, e) => after++;

            dev.GetContents();
            // Unhooked so the walk below is not cancelled again.
            dev.OnObjectEnum -= stop;

            CollectionAssert.AreEqual(new[] { "Phone", "DCIM" }, seen);
            Assert.AreEqual(0, after);
            // GetFiles starts a new walk; finding both files shows CancelEnum was reset.
            Assert.AreEqual(2, dev.GetFiles().Length, "the next walk starts uncancelled");
        }

        [Test]
        public void GetFolderFindsOrCreatesByPath()
        {
            // The first path segment is the storage name; a missing folder gives null unless
            // creation is asked for, and even then no storage is made.
            Assert.AreEqual("a.jpg", dev.GetFolder("Phone/DCIM").Files.Keys.Single());
            Assert.IsNull(dev.GetFolder("Phone/New"));
            Assert.IsNull(dev.GetFolder("Card/New", true), "no storage is made");

            // Both separators are accepted, and each missing level, New and Sub, is created on
            // disk.
            PortableDeviceFolder made = dev.GetFolder("Phone\\DCIM/New/Sub", true);

            Assert.AreEqual(Path.Combine("Phone", "DCIM", "New", "Sub"), made.FullName);
            Assert.IsTrue(Directory.Exists(Path.Combine(root, "Phone1", "Phone", "DCIM", "New", "Sub")));
            Assert.AreEqual(made.Id, dev.GetFolder("Phone/DCIM/New/Sub").Id);
        }

        [Test]
        public void UploadDownloadAndDeleteAFile()
        {
            string local = Path.Combine(root, "local");
            Directory.CreateDirectory(local);
            // A repeating 0 to 255 byte pattern, so a byte-for-byte compare catches shifted or
            // dropped data.
            byte[] data = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(local, "src.bin"), data);
            PortableDeviceFolder dcim = dev.GetFolder("Phone/DCIM");

            // The third argument names the file on the device; a missing source returns false
            // rather than throwing.
            Assert.IsTrue(dev.TransferContentToDevice(Path.Combine(local, "src.bin"), dcim.Id, "up.bin"));
            Assert.IsFalse(dev.TransferContentToDevice(Path.Combine(local, "none.bin"), dcim.Id));

            // GetFolderContents rereads the folder so the upload is listed.
            PortableDeviceFile up = (PortableDeviceFile)dev.GetFolderContents(dcim).Files["up.bin"];
            Assert.AreEqual((ulong)data.Length, up.Size);
            dev.DownloadFile(up, local, "down.bin");
            CollectionAssert.AreEqual(data, File.ReadAllBytes(Path.Combine(local, "down.bin")));
            // Download copies the device file's write time onto the local copy.
            Assert.AreEqual(up.LastWriteTime, File.GetLastWriteTime(Path.Combine(local, "down.bin")));

            Assert.IsTrue(dev.DeleteFile(up));
            Assert.IsFalse(File.Exists(Path.Combine(root, "Phone1", "Phone", "DCIM", "up.bin")));
            Assert.IsFalse(dev.DeleteFile(up), "already gone");
        }

        [Test]
        public void TextLinesRoundTrip()
        {
            PortableDeviceFolder phone = dev.GetFolder("Phone");

            // Lines come first, then the name, then the parent id, unlike the file-path overload;
            // the empty line must survive the round trip.
            dev.TransferContentToDevice(new[] { "42", "", "second line" }, "nnSync.txt", phone.Id);

            PortableDeviceFile file = (PortableDeviceFile)dev.GetFolder("Phone").Files["nnSync.txt"];
            CollectionAssert.AreEqual(new[] { "42", "", "second line" }, dev.GetFileLines(file));
        }

        [Test]
        public void SerialNumberComesFromTheSerialFile()
        {
            PortableDeviceCollection devices = new PortableDeviceCollection();
            devices.Refresh();

            // A device with no serial file reports an empty serial.
            CollectionAssert.AreEqual(new[] { "Phone1:123456", "Phone2:" }, devices.Select(d => d.FriendlyName + ":" + d.SerialNumber));
        }
    }
}
