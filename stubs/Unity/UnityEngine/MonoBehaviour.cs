// Stand-in for Unity's MonoBehaviour: the host calls its Awake, Start and Update as Unity's player does.
namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
    }
}
