/*
 * Carries only the event type of a classifier report; the pose is dropped.
 */
namespace SelneTor.MyoArmbandAPI.Armband
{
    public class ClassifierEvent
    {
        public int EventType { get; }

        internal ClassifierEvent(int eventType)
        {
            EventType = eventType;
        }
    }
}
