// Stand-in for Unity's Application: Quit raises quitting, once, as the player does before it ends.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            Action handlers = quitting;
            quitting = null;
            handlers?.Invoke();
        }
    }
}
