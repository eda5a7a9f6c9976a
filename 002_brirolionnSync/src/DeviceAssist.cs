/*
 * Reads and writes the stored device list as one string of ';'-separated records, each a
 * ','-separated dbDevice. Fields pass through Tools.ScreenChars when written and
 * Tools.DescreenChars when read. DeviceCollection splits the outer level and keys each dbDevice by
 * its serial number. ToString on both levels rebuilds the string, screening the outer separator on
 * top of the inner one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using brirolio.lib;

namespace brirolio.nnSync
{
    /// <summary>
    /// One known device, stored as a single comma-separated record: '+' (use) or '-' joined to the
    /// serial number, the name, then the names of the device's actions.
    /// </summary>
    public class dbDevice
    {
        public string serialNumber;
        public string name;
        public bool use;
        public string[] actions;

        char[] dcs = new char[] { ',' };

        /// <summary>
        /// With fewer than two fields, ms[1] throws and the exception is only logged. The fields
        /// not yet set keep their defaults, so actions stays null.
        /// </summary>
        public dbDevice(string src)
        {
            try
            {
                string[] ms = src.Split(dcs[0]).Select(s => Tools.DescreenChars(s, dcs)).ToArray();
                // TrimStart drops every leading '+' and '-'. So "+AB12,Phone,Photos,Video" gives
                // use true, serial "AB12", name "Phone" and actions [Photos, Video].
                use = ms[0].StartsWith("+");
                serialNumber = ms[0].TrimStart('+', '-');
                name = ms[1];
                actions = ms.Skip(2).ToArray();
            }
            catch (Exception ex)
            {
                Log.we(ex);
            }
        }

        public override string ToString()
        {
            // This inverts the constructor, writing "+AB12,Phone,Photos,Video" for the record
            // above. Each action carries its own leading comma, so a device without actions ends
            // right after the name.
            return
                    (use ? "+" : "-") + Tools.ScreenChars(serialNumber, dcs) + dcs[0] +
                    Tools.ScreenChars(name, dcs) +
                    string.Concat(actions.Select(s => dcs[0] + Tools.ScreenChars(s, dcs)));
        }
    }

    // Collection keyed by device serial number
    public class DeviceCollection : SortedDictionary<string, dbDevice>
    {
        public char[] dcs = new char[] { ';' };

        public DeviceCollection(string src)
        {
            if (!string.IsNullOrEmpty(src))
            {
                foreach (string s in src.Split(dcs[0]).Select(s => Tools.DescreenChars(s, dcs)))
                {
                    dbDevice dev = new dbDevice(s);
                    // Add throws on a duplicate serial number, and the exception propagates out of
                    // this constructor.
                    Add(dev.serialNumber, dev);
                }
            }
        }

        public override string ToString()
        {
            // Values come out in key order, so the records are written sorted by serial number.
            return string.Join(dcs[0].ToString(), Values.Select(v => Tools.ScreenChars(v.ToString(), dcs)).ToArray());
        }
    }
}
