// Stand-in for Unity UI's Image: shown or hidden through its GameObject.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }
}
