/*
 * Routes the adapter's callbacks. Scan callbacks go to the handlers the last scan set. Device
 * reports go to the armband registered under the report's device id. Reports for an id with no
 * registered armband are dropped without error. The concurrent dictionary keeps adds and lookups
 * consistent when they come from different threads.
 */
using System;
using System.Collections.Concurrent;
using SelneTor.MyoArmbandAPI.ApiAdapter;
using SelneTor.MyoArmbandAPI.Armband;

namespace SelneTor.MyoArmbandAPI.Manager
{
    // Takes the adapter's reports: scan results go to the running scan, the rest to the armband they name.
    internal class ArmbandApiListener : IApiListener
    {
        private readonly ConcurrentDictionary<string, MyoArmband> _armbands = new ConcurrentDictionary<string, MyoArmband>();

        internal Action<DeviceScanResult> OnScanDeviceFound { get; set; }

        internal Action OnScanFinished { get; set; }

        internal void Add(MyoArmband armband)
        {
            // The indexer overwrites, so an armband added under an id already present replaces the
            // earlier one, and later reports reach only the newer.
            _armbands[armband.DeviceId] = armband;
        }

        private MyoArmband Find(string deviceId)
        {
            // Null for an unknown id, which the report handlers' ?. turns into a no-op.
            _armbands.TryGetValue(deviceId, out MyoArmband armband);
            return armband;
        }

        public void OnDeviceFound(string deviceName, ulong deviceAddress)
        {
            // Nothing happens if no scan has set a handler yet.
            OnScanDeviceFound?.Invoke(new DeviceScanResult(deviceName, deviceAddress));
        }

        public void OnDeviceScanFinished()
        {
            OnScanFinished?.Invoke();
        }

        public void OnBatteryLevelUpdated(string deviceId, int batteryLevel)
        {
            Find(deviceId)?.HandleBatteryLevelUpdated(batteryLevel);
        }

        public void OnConnectionStateChanged(string deviceId, int connectionState)
        {
            // The int is cast as is, so any code arrives as an EConnectionState, named or not.
            Find(deviceId)?.HandleConnectionStateChanged((EConnectionState)connectionState);
        }

        // The app reads no IMU data.
        public void OnIMUDataReceived(string deviceId, int w, int x, int y, int z, int ax, int ay, int az, int gx, int gy, int gz)
        {
        }

        public void OnEMGDataReceived(string deviceId, int channel, sbyte[] data)
        {
            // The channel argument is dropped; the armband splits the bytes into 8-channel samples
            // itself.
            Find(deviceId)?.HandleEmgDataReceived(data);
        }

        public void OnClassifierEventReceived(string deviceId, int eventType, int pose)
        {
            Find(deviceId)?.HandleClassifierEventReceived(eventType);
        }
    }
}
