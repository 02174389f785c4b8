/*
 * EMG resolution codes, sent to the adapter as a byte.
 */
namespace SelneTor.MyoArmbandAPI.Armband
{
    public enum EEmgResolution : byte
    {
        Bit8 = 0
    }
}
