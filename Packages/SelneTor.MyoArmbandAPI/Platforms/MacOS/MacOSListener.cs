/*
 * Receives events from the native macOS plugin and relays them to one IApiListener held in a
 * static field. Register hands the plugin seven static delegates in a fixed order. When the plugin
 * later invokes one of them, the matching Handle method converts the native arguments into managed
 * values and calls the listener. Conversion happens only for device addresses and EMG samples;
 * every other value passes straight through.
 */
using System;
using System.Runtime.InteropServices;
using AOT;
using SelneTor.MyoArmbandAPI.ApiAdapter;

namespace SelneTor.MyoArmbandAPI.MacOS 
{
    public class MacOSListener
    {
        /// <summary>
        /// These signatures must match what the native plugin invokes. Strings arrive as
        /// null-terminated ANSI char pointers, and numeric values as 32-bit ints.
        /// </summary>
        delegate void OnDeviceFoundDelegate([MarshalAs(UnmanagedType.LPStr)]string deviceName, [MarshalAs(UnmanagedType.LPStr)] string deviceAddress); 
        delegate void OnDeviceScanFinishedDelegate();
        delegate void OnBatteryLevelUpdatedDelegate([MarshalAs(UnmanagedType.LPStr)]string deviceId, int batteryLevel); 
        delegate void OnConnectionStateChangedDelegate([MarshalAs(UnmanagedType.LPStr)]string deviceId, int connectionState); 
        delegate void OnIMUDataReceivedDelegate([MarshalAs(UnmanagedType.LPStr)]string deviceId, int w, int x, int y, int z, int ax, int ay, int az, int gx, int gy, int gz); 
        delegate void OnEMGDataReceivedDelegate([MarshalAs(UnmanagedType.LPStr)]string deviceId, int channel, IntPtr data, int length); 
        delegate void OnClassifierEventReceivedDelegate([MarshalAs(UnmanagedType.LPStr)]string deviceId, int eventType, int pose); 

        const string NATIVE_LIB = "SelneTor.MyoArmbandAPI.MacOSPlugin";

        /// <summary>
        /// Static because the callback handlers are static, so every instance shares it.
        /// Constructing another MacOSListener redirects all events to the newer IApiListener.
        /// </summary>
        static IApiListener apiCallback;

        internal MacOSListener(IApiListener adapterCallback)
        {
            apiCallback = adapterCallback;
        }

        [DllImport(NATIVE_LIB)]
        static extern void MyoArmbandMacOSPluginAdapter_RegisterApiListener(
            OnDeviceFoundDelegate onDeviceFound,
            OnDeviceScanFinishedDelegate onDeviceScanFinished,
            OnBatteryLevelUpdatedDelegate onBatteryLevelUpdated, 
            OnConnectionStateChangedDelegate onConnectionStateChanged, 
            OnIMUDataReceivedDelegate onIMUDataReceived, 
            OnEMGDataReceivedDelegate onEMGDataReceived, 
            OnClassifierEventReceivedDelegate onClassifierEventReceived);

        /// <summary>
        /// Holding each delegate in a static readonly field keeps it reachable for the whole
        /// process. The garbage collector could otherwise reclaim a delegate whose function pointer
        /// the native plugin still holds.
        /// </summary>
        static readonly OnDeviceFoundDelegate onDeviceFound = HandleDeviceFound;
        static readonly OnDeviceScanFinishedDelegate onDeviceScanFinished = HandleDeviceScanFinished;
        static readonly OnBatteryLevelUpdatedDelegate onBatteryLevelUpdated = HandleBatteryLevelUpdated;
        static readonly OnConnectionStateChangedDelegate onConnectionStateChanged = HandleConnectionStateChanged;
        static readonly OnIMUDataReceivedDelegate onIMUDataReceived = HandleIMUDataReceived;
        static readonly OnEMGDataReceivedDelegate onEMGDataReceived = HandleEMGDataReceived;
        static readonly OnClassifierEventReceivedDelegate onClassifierEventReceived = HandleClassifierEventReceived;

        /// <summary>
        /// The order of the arguments must match the native parameter order, since each delegate is
        /// bound by position.
        /// </summary>
        internal void Register()
        {
            MyoArmbandMacOSPluginAdapter_RegisterApiListener(onDeviceFound, onDeviceScanFinished, onBatteryLevelUpdated, onConnectionStateChanged, onIMUDataReceived, onEMGDataReceived, onClassifierEventReceived);
        }

        /// <summary>
        /// MonoPInvokeCallback marks static methods that ahead-of-time compiled runtimes allow
        /// native code to call back into.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnDeviceFoundDelegate))]
        static void HandleDeviceFound(string deviceName, string deviceAddress)
        {
            // This reverses the adapter's address formatting by removing the colons and parsing
            // base 16, so "0A:1B:2C:3D:4E:5F" becomes 0x0A1B2C3D4E5F. A null address throws
            // NullReferenceException, and non-hex text throws FormatException.
            apiCallback?.OnDeviceFound(deviceName, Convert.ToUInt64(deviceAddress.Replace(":", ""), 16));
        }

        [MonoPInvokeCallback(typeof(OnDeviceScanFinishedDelegate))]
        static void HandleDeviceScanFinished()
        {
            apiCallback?.OnDeviceScanFinished();
        }

        [MonoPInvokeCallback(typeof(OnBatteryLevelUpdatedDelegate))]
        static void HandleBatteryLevelUpdated(string deviceId, int batteryLevel)
        {
            apiCallback?.OnBatteryLevelUpdated(deviceId, batteryLevel);
        }

        [MonoPInvokeCallback(typeof(OnConnectionStateChangedDelegate))]
        static void HandleConnectionStateChanged(string deviceId, int connectionState)
        {
            apiCallback?.OnConnectionStateChanged(deviceId, connectionState);
        }
        
        [MonoPInvokeCallback(typeof(OnIMUDataReceivedDelegate))]
        static void HandleIMUDataReceived(string deviceId, int w, int x, int y, int z, int ax, int ay, int az, int gx, int gy, int gz)
        {
            apiCallback?.OnIMUDataReceived(deviceId, w, x, y, z, ax, ay, az, gx, gy, gz);
        }

		[MonoPInvokeCallback(typeof(OnEMGDataReceivedDelegate))]
		static void HandleEMGDataReceived(string deviceId, int channel, IntPtr data, int length)
        {
			// The samples are copied out of native memory into a managed array, so the array
			// handed to the listener no longer depends on the native buffer. A negative length
			// throws when the array is allocated.
			byte[] bytes = new byte[length];
			Marshal.Copy(data, bytes, 0, length);
			
			// BlockCopy reinterprets each raw byte as a signed sample without changing its bits,
			// so 0xFF becomes -1 and 0x80 becomes -128.
			sbyte[] emg = new sbyte[length];
			Buffer.BlockCopy(bytes, 0, emg, 0, length);
			apiCallback?.OnEMGDataReceived(deviceId, channel, emg);
        }

        [MonoPInvokeCallback(typeof(OnClassifierEventReceivedDelegate))]
        static void HandleClassifierEventReceived(string deviceId, int eventType, int pose)
        {
            apiCallback?.OnClassifierEventReceived(deviceId, eventType, pose);
        }
    }
}
