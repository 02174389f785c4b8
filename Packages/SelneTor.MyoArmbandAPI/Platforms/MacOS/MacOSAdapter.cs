/*
 * Wraps a native macOS plugin library behind the IApiAdapter interface so the rest of the API can
 * drive Myo armbands through one platform-neutral contract. Building the adapter initializes the
 * native side, and IApiAdapter.Initialize then attaches a MacOSListener so native events can flow
 * back to the caller's IApiListener. Each command method forwards its arguments unchanged to a
 * matching native export and returns that export's success flag. Create is the exception: it turns
 * the numeric device address into the two string forms the plugin expects.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SelneTor.MyoArmbandAPI.ApiAdapter;

namespace SelneTor.MyoArmbandAPI.MacOS 
{
    public class MacOSAdapter : IApiAdapter
    {
        /// <summary>
        /// MacOSListener loads its callback-registration export from this same library name, so
        /// both classes must keep the name in step.
        /// </summary>
        const string NATIVE_LIB = "SelneTor.MyoArmbandAPI.MacOSPlugin";
        /// <summary>
        /// The six two-character groups split a 12-digit hex address into bytes, and the
        /// replacement rejoins them with colons. For example, "0A1B2C3D4E5F" becomes
        /// "0A:1B:2C:3D:4E:5F".
        /// </summary>
        const string DEVICE_ADDRESS_REGEX_PATTERN = "(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
        const string DEVICE_ADDRESS_REPLACE_PATTERN = "$1:$2:$3:$4:$5:$6";

        /// <summary>
        /// Stays null until IApiAdapter.Initialize runs, and is replaced each time Initialize is
        /// called again.
        /// </summary>
        private MacOSListener listener;

        // Calls
        [DllImport(NATIVE_LIB)]
        static extern void MyoArmbandMacOSPluginAdapter_Initialize();

        /// <summary>
        /// UnmanagedType.I1 reads the native boolean result as a single byte rather than the
        /// default four-byte Win32 BOOL.
        /// </summary>
        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_ScanForDevices(int duration);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_ShutDown();

        /// <summary>
        /// LPStr passes each string as a null-terminated ANSI char pointer. This is the id that the
        /// later per-device calls take as deviceId.
        /// </summary>
        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_Create([MarshalAs(UnmanagedType.LPStr)] string deviceId, [MarshalAs(UnmanagedType.LPStr)] string deviceAddress);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_Connect([MarshalAs(UnmanagedType.LPStr)]string deviceId);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_Disconnect([MarshalAs(UnmanagedType.LPStr)]string deviceId);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_SetModes([MarshalAs(UnmanagedType.LPStr)]string deviceId, byte imuCode, byte emgCode, byte classifierCode);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_SetEmgResolution([MarshalAs(UnmanagedType.LPStr)]string deviceId, byte resolutionCode);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_UpdateBatteryLevel([MarshalAs(UnmanagedType.LPStr)]string deviceId);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_Vibrate([MarshalAs(UnmanagedType.LPStr)]string deviceId, byte vibrationCode);

        [DllImport(NATIVE_LIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool MyoArmbandMacOSPluginAdapter_SetSleepMode([MarshalAs(UnmanagedType.LPStr)]string deviceId, byte sleepCode);

        /// <summary>
        /// The native plugin is initialized as soon as the adapter exists, before any listener is
        /// registered. Scan results can only reach managed code once IApiAdapter.Initialize has
        /// run.
        /// </summary>
        public MacOSAdapter()
        {
            MyoArmbandMacOSPluginAdapter_Initialize();
        }

        /// <summary>
        /// Callbacks are registered with the native plugin here, so this should come before
        /// ScanForDevices or any device command whose events the caller wants to receive.
        /// </summary>
        void IApiAdapter.Initialize(IApiListener apiListener)
        {
            listener = new MacOSListener(apiListener);
            listener.Register();
        }

        bool IApiAdapter.ScanForDevices(int duration)
        {
            return MyoArmbandMacOSPluginAdapter_ScanForDevices(duration);
        }

        bool IApiAdapter.ShutDown()
        {
            return MyoArmbandMacOSPluginAdapter_ShutDown();
        }

        bool IApiAdapter.Create(ulong deviceAddress)
        {
            // The device id is lowercase hex with no padding or separators. For example,
            // 0x0A1B2C3D4E5F gives "a1b2c3d4e5f", so the leading zero nibble is dropped.
            var deviceId = deviceAddress.ToString("x").Replace("\0", string.Empty);
            // X12 pads to at least 12 uppercase digits before the colons are inserted, so
            // 0x0A1B2C3D4E5F becomes "0A:1B:2C:3D:4E:5F". A value above 48 bits formats to more
            // than 12 digits; only the first 12 are split, and the rest follow unchanged.
            var deviceAddressHex = Regex.Replace(deviceAddress.ToString("X12"), DEVICE_ADDRESS_REGEX_PATTERN, DEVICE_ADDRESS_REPLACE_PATTERN);
            return MyoArmbandMacOSPluginAdapter_Create(deviceId, deviceAddressHex);
        }

        bool IApiAdapter.Connect(string deviceId)
        {
            return MyoArmbandMacOSPluginAdapter_Connect(deviceId);
        }

        bool IApiAdapter.Disconnect(string deviceId)
        {
            return MyoArmbandMacOSPluginAdapter_Disconnect(deviceId);
        }

        bool IApiAdapter.SetModes(string deviceId, byte imuCode, byte emgCode, byte classifierCode)
        {
            return MyoArmbandMacOSPluginAdapter_SetModes(deviceId, imuCode, emgCode, classifierCode);
        }

        bool IApiAdapter.SetEmgResolution(string deviceId, byte resolutionCode)
        {
            return MyoArmbandMacOSPluginAdapter_SetEmgResolution(deviceId, resolutionCode);
        }

        bool IApiAdapter.UpdateBatteryLevel(string deviceId)
        {
            return MyoArmbandMacOSPluginAdapter_UpdateBatteryLevel(deviceId);
        }

        bool IApiAdapter.Vibrate(string deviceId, byte vibrationCode)
        {
            return MyoArmbandMacOSPluginAdapter_Vibrate(deviceId, vibrationCode);
        }

        bool IApiAdapter.SetSleepMode(string deviceId, byte sleepCode)
        {
            return MyoArmbandMacOSPluginAdapter_SetSleepMode(deviceId, sleepCode);
        }
    }
}
