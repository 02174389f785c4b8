namespace SelneTor.MyoArmbandAPI.Armband
{
    // One sample of the armband's 8 EMG channels.
    public class EmgDataSample
    {
        private readonly sbyte[] _data;

        internal EmgDataSample(sbyte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Returns the stored array itself, so any change to it shows to every holder.
        /// </summary>
        public sbyte[] get()
        {
            return _data;
        }
    }
}
