namespace SelneTor.MyoArmbandAPI.Manager
{
    public class DeviceScanResult
    {
        public string DeviceName { get; }

        public ulong DeviceAddress { get; }

        // The id the adapter creates the device under and the plug-in names it by: the address in lower-case hex.
        public string DeviceId { get; }

        internal DeviceScanResult(string deviceName, ulong deviceAddress)
        {
            DeviceName = deviceName;
            DeviceAddress = deviceAddress;
            // Example: address 0x00A1B2C3D4E5 gives "a1b2c3d4e5", with no leading zeros. It must
            // match the id MacOSAdapter.Create builds.
            DeviceId = deviceAddress.ToString("x");
        }
    }
}
