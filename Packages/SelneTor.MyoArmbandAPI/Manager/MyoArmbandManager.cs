/*
 * Keeps one adapter and one listener in static fields, so initialize must run before any other
 * method. Each scan replaces the listener's scan callbacks, so only the latest scan's handlers are
 * called.
 */
using System;
using SelneTor.MyoArmbandAPI.ApiAdapter;
using SelneTor.MyoArmbandAPI.Armband;

namespace SelneTor.MyoArmbandAPI.Manager
{
    // The package's entry point: works through the platform adapter it is initialized with.
    public static class MyoArmbandManager
    {
        private static IApiAdapter _adapter;
        private static ArmbandApiListener _listener;

        public static void initialize(IApiAdapter adapter)
        {
            _adapter = adapter;
            // A second initialize makes a fresh listener with no armbands, so reports for armbands
            // created earlier are dropped.
            _listener = new ArmbandApiListener();
            _adapter.Initialize(_listener);
        }

        public static void scanForDevices(int duration, Action<DeviceScanResult> onDeviceFound, Action onScanFinished)
        {
            _listener.OnScanDeviceFound = onDeviceFound;
            _listener.OnScanFinished = onScanFinished;
            _adapter.ScanForDevices(duration);
        }

        public static MyoArmband createArmband(DeviceScanResult scanResult)
        {
            _adapter.Create(scanResult.DeviceAddress);
            var armband = new MyoArmband(_adapter, scanResult.DeviceId, scanResult.DeviceName);
            // Registration comes after the adapter's Create, and from then on reports for this id
            // reach the returned armband.
            _listener.Add(armband);
            return armband;
        }

        public static void shutDown()
        {
            _adapter.ShutDown();
        }
    }
}
