namespace SelneTor.MyoArmbandAPI.Armband
{
    // As the platform plug-ins report it.
    public enum EConnectionState
    {
        /// <summary>
        /// Cast directly from the plug-in's number, so the values must stay as they are.
        /// </summary>
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }
}
