using System;
using System.IO;
using System.Linq;
using System.Management;

namespace TORBETOR.Utility
{
    /// <summary>
    /// The machine's hardware UUID: the SMBIOS system UUID (WMI on Windows, DMI elsewhere), or the
    /// machine id when the firmware one can't be read.
    /// </summary>
    public static class HardwareUuid
    {
        private static readonly Lazy<string> Uuid = new Lazy<string>(Read);

        public static string GetHardwareUuid()
        {
            return Uuid.Value;
        }

        private static string Read()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    return searcher.Get().Cast<ManagementBaseObject>().Select(o => (string)o["UUID"]).FirstOrDefault();
                }
            }

            foreach (var file in new[] { "/sys/class/dmi/id/product_uuid", "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                try
                {
                    var text = File.ReadAllText(file).Trim();
                    if (Guid.TryParse(text, out var guid))
                    {
                        return guid.ToString().ToUpperInvariant();
                    }
                }
                catch (Exception)
                {
                    // not readable here, try the next source
                }
            }

            return null;
        }
    }
}
