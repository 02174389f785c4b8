namespace SelneTor.MyoArmbandAPI.Armband
{
    // The Myo Bluetooth protocol's EMG mode codes.
    public enum EEmgMode : byte
    {
        /// <summary>
        /// Sent as the EMG code of SetModes, so the values must stay as they are.
        /// </summary>
        Off = 0x00,
        EmgProcessed = 0x02, // filtered EMG at 200 Hz
        EmgRaw = 0x03
    }
}
