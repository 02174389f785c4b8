/*
 * Sleep mode codes, sent to the adapter as a byte.
 */
namespace SelneTor.MyoArmbandAPI.Armband
{
    public enum ESleepMode : byte
    {
        Normal = 0,
        Deep = 1
    }
}
