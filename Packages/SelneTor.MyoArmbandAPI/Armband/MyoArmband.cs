/*
 * Represents one armband. Its public methods and setters become adapter calls keyed by DeviceId.
 * The listener calls its internal Handle methods, which update the cached state and raise the
 * matching events. ConnectionState and BatteryLevel change only through those reports. The EMG
 * mode and resolution hold the last value asked for, not one the device confirmed.
 */
using System;
using SelneTor.MyoArmbandAPI.ApiAdapter;

namespace SelneTor.MyoArmbandAPI.Armband
{
    // One armband: commands go out through the platform's adapter, its reports come in through the manager's listener.
    public class MyoArmband
    {
        /// <summary>
        /// Bytes per EMG sample, one per channel; HandleEmgDataReceived cuts each notification into
        /// pieces of this size.
        /// </summary>
        private const int EMG_CHANNELS = 8;

        private readonly IApiAdapter _adapter;
        /// <summary>
        /// Starts Off and changes only through the setter, never from a device report.
        /// </summary>
        private EEmgMode _emgMode = EEmgMode.Off;
        private EEmgResolution _emgResolution = EEmgResolution.Bit8;

        public event Action<int> OnBatteryLevelUpdated;
        public event Action<EConnectionState> OnConnectionStateChanged;
        public event Action<EmgDataSample[]> OnEmgDataReceived;
        public event Action<ClassifierEvent> OnClassifierEventReceived;

        public string DeviceId { get; }

        public string DeviceName { get; }

        /// <summary>
        /// Set only from reports through HandleConnectionStateChanged; Connect and Disconnect only
        /// ask the adapter and leave this unchanged.
        /// </summary>
        public EConnectionState ConnectionState { get; private set; } = EConnectionState.Disconnected;

        /// <summary>
        /// Zero until the first battery report; UpdateBatteryLevel only asks the adapter for one.
        /// </summary>
        public int BatteryLevel { get; private set; }

        public EEmgMode EmgMode
        {
            get
            {
                return _emgMode;
            }
            set
            {
                // The field is stored before the adapter call, so the getter returns this value
                // whatever SetModes returns.
                _emgMode = value;
                // IMU and classifier stay off
                _adapter.SetModes(DeviceId, 0, (byte)value, 0);
            }
        }

        public EEmgResolution EmgResolution
        {
            get
            {
                return _emgResolution;
            }
            set
            {
                _emgResolution = value;
                _adapter.SetEmgResolution(DeviceId, (byte)value);
            }
        }

        /// <summary>
        /// Internal, so armbands come from MyoArmbandManager.createArmband, which also registers
        /// them with the listener so their reports reach them.
        /// </summary>
        internal MyoArmband(IApiAdapter adapter, string deviceId, string deviceName)
        {
            _adapter = adapter;
            DeviceId = deviceId;
            DeviceName = deviceName;
        }

        public void Connect()
        {
            _adapter.Connect(DeviceId);
        }

        public void Disconnect()
        {
            _adapter.Disconnect(DeviceId);
        }

        public void SetSleepMode(ESleepMode sleepMode)
        {
            _adapter.SetSleepMode(DeviceId, (byte)sleepMode);
        }

        public void UpdateBatteryLevel()
        {
            _adapter.UpdateBatteryLevel(DeviceId);
        }

        internal void HandleBatteryLevelUpdated(int batteryLevel)
        {
            BatteryLevel = batteryLevel;
            OnBatteryLevelUpdated?.Invoke(batteryLevel);
        }

        internal void HandleConnectionStateChanged(EConnectionState connectionState)
        {
            ConnectionState = connectionState;
            OnConnectionStateChanged?.Invoke(connectionState);
        }

        // A notification holds one or more samples one after the other (the Myo sends two in 16 bytes).
        internal void HandleEmgDataReceived(sbyte[] data)
        {
            // Integer division drops a trailing partial sample: 16 bytes give two samples, 20
            // bytes also two, and fewer than 8 give an empty array that is still raised.
            var samples = new EmgDataSample[data.Length / EMG_CHANNELS];
            for (int i = 0; i < samples.Length; i++)
            {
                var values = new sbyte[EMG_CHANNELS];
                // Sample i takes bytes i*8 to i*8+7; the second sample of a 16-byte notification
                // is bytes 8 to 15.
                Array.Copy(data, i * EMG_CHANNELS, values, 0, EMG_CHANNELS);
                samples[i] = new EmgDataSample(values);
            }
            // All samples of one notification go out in a single event, in arrival order.
            OnEmgDataReceived?.Invoke(samples);
        }

        internal void HandleClassifierEventReceived(int eventType)
        {
            OnClassifierEventReceived?.Invoke(new ClassifierEvent(eventType));
        }
    }
}
