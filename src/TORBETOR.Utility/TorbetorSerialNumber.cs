using Microsoft.Win32;

namespace TORBETOR.Utility
{
    /// <summary>
    /// The serial number a TORBETOR appliance keeps in the registry; null on any other machine.
    /// </summary>
    public class TorbetorSerialNumber : ITorbetorSerialNumber
    {
        private const string KeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\TORBETOR";
        private const string ValueName = "SerialNumber";

        public uint? Get()
        {
            var value = Registry.GetValue(KeyName, ValueName, null);
            return value != null && uint.TryParse(value.ToString(), out var serialNumber) ? serialNumber : (uint?)null;
        }
    }
}
