// Stand-in for Unity's GameObject: only what the scripts and the host call.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject
    {
        private static readonly List<GameObject> _scene = new List<GameObject>();

        private readonly List<Component> _components = new List<Component>();

        public string name { get; }

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            _scene.Add(this);
        }

        public static GameObject Find(string name)
        {
            // Returns the first match even if it is inactive, unlike Unity, whose Find skips
            // inactive objects.
            return _scene.Find(o => o.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)_components.Find(c => c is T);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }
}
