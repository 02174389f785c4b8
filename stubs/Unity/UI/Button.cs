// Stand-in for Unity UI's Button: the host invokes onClick when the user clicks it while it is interactable.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }
}
