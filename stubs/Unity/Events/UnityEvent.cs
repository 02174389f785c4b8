// Stand-in for Unity's UnityEvent: only what the scripts and the host call.
using System;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action _calls;

        public void AddListener(Action call)
        {
            _calls += call;
        }

        public void Invoke()
        {
            _calls?.Invoke();
        }
    }
}
