// Stand-in for Unity's RectTransform: only what the scripts call.
namespace UnityEngine
{
    public class RectTransform : Component
    {
        public Vector2 offsetMax { get; set; }
    }
}
