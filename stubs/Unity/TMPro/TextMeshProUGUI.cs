// Stand-in for TextMesh Pro's TextMeshProUGUI: only what the scripts call.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; }
    }
}
