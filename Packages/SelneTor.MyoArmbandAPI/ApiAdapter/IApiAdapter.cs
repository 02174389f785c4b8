namespace SelneTor.MyoArmbandAPI.ApiAdapter
{
    // A platform's bridge to the armbands: the manager and the armbands send every command through it.
    public interface IApiAdapter
    {
        /// <summary>
        /// Called once by MyoArmbandManager.initialize, before any other member.
        /// </summary>
        void Initialize(IApiListener apiListener);

        bool ScanForDevices(int duration);

        bool ShutDown();

        /// <summary>
        /// Takes the numeric address. The device id later calls pass is derived from it.
        /// </summary>
        bool Create(ulong deviceAddress);

        bool Connect(string deviceId);

        bool Disconnect(string deviceId);

        bool SetModes(string deviceId, byte imuCode, byte emgCode, byte classifierCode);

        bool SetEmgResolution(string deviceId, byte resolutionCode);

        bool UpdateBatteryLevel(string deviceId);

        bool Vibrate(string deviceId, byte vibrationCode);

        bool SetSleepMode(string deviceId, byte sleepCode);
    }
}
