// Stand-in for Unity's Component: only what the scripts call.
namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }
    }
}
