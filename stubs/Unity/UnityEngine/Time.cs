// Stand-in for Unity's Time: the host sets deltaTime before each frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; set; }
    }
}
