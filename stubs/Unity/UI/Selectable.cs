// Stand-in for Unity UI's Selectable: only what the scripts call.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }
}
