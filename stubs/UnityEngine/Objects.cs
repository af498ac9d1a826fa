// Stand-in for the Unity engine: scene objects, their lifecycle, prefabs and the frame loop, as far as
// the plugin depends on them. It is not Unity; see the README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Unlike Unity, which removes the object at the end of the frame, this body is empty: the
        /// object stays in the scene lists, is still found, and a behaviour on it is still updated.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Nothing to free: the garbage collector takes the object once nothing holds it.
        }

        /// <summary>
        /// Copies a GameObject tree with its components and field values; references into the tree
        /// point at the copies. The copy then wakes.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = ((GameObject)(Object)original).Copy(null, map);

            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    // Unity copies only serialized fields, but here every instance field is
                    // copied, private and unserialized ones too, from each class between the
                    // component's type and Component.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
                    }
                }
            }

            copy.Wake();
            return (T)(Object)copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object reference)
                return map.TryGetValue(reference, out Object copy) ? copy : reference;

            // Only arrays get a new copy with remapped elements; a List field is shared between
            // original and copy, whereas Unity copies serialized lists.
            if (value is Array array)
            {
                var result = (Array)array.Clone();

                for (int i = 0; i < result.Length; i++)
                {
                    result.SetValue(Remap(result.GetValue(i), map), i);
                }

                return result;
            }

            return value;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();

        internal bool IsAsset;

        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            All.Add(this);
        }

        public Transform transform { get; }

        internal bool activeInHierarchy
        {
            get { return _activeSelf && !IsAsset && (transform.Parent == null || transform.Parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Unlike Unity, no OnEnable or OnDisable runs; turning the object on only wakes
            // components that have not had Awake yet.
            _activeSelf = value;
            Wake();
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Adds what [RequireComponent] names first; on an active object Awake runs at once.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!Components.Any(required.Type.IsInstanceOfType))
                    AddComponent(required.Type);
            }

            Component component = Attach(type);
            Wake();
            return component;
        }

        private Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            Components.Add(component);

            if (component is MonoBehaviour behaviour)
                MonoBehaviour.All.Add(behaviour);

            return component;
        }

        internal GameObject Copy(Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the original's name, where Unity adds a "(Clone)" suffix.
            var copy = new GameObject(name) { _activeSelf = _activeSelf };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.SetParent(parent);

            foreach (Component component in Components.Where(c => !(c is Transform)))
            {
                map[component] = copy.Attach(component.GetType());
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Copy(copy.transform, map);
            }

            return copy;
        }

        /// <summary>
        /// Runs Awake once for each component of the tree that is active in the scene.
        /// </summary>
        internal void Wake()
        {
            if (!activeInHierarchy)
                return;

            foreach (Component component in Components.Where(c => !c.Awoken).ToList())
            {
                component.Awoken = true;
                component.Call("Awake");
            }

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Wake();
            }
        }
    }

    public class Component : Object
    {
        internal bool Awoken;
        internal bool Started;

        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> All = new List<MonoBehaviour>();
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        internal Transform Parent;

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public void SetParent(Transform parent)
        {
            Parent?._children.Remove(this);
            Parent = parent;
            parent?._children.Add(this);
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        /// <summary>
        /// The host's part: registers a prefab, which as an asset never wakes and is not found in the scene.
        /// </summary>
        public static void Add(string path, GameObject prefab)
        {
            prefab.IsAsset = true;
            _assets[path] = prefab;
        }

        public static T Load<T>(string path) where T : Object
        {
            return _assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }
    }

    /// <summary>
    /// The host's part: one call runs one frame of 1/60 s.
    /// </summary>
    public static class Engine
    {
        public static void RunFrame()
        {
            Time.Frames++;
            Microphone.Advance();
            AudioListener.Mix();

            // A copy, since Awake and Start may add objects; behaviours run in the order they were made.
            foreach (MonoBehaviour behaviour in MonoBehaviour.All.ToList())
            {
                if (!behaviour.enabled || !behaviour.gameObject.activeInHierarchy)
                    continue;

                if (!behaviour.Started)
                {
                    behaviour.Started = true;
                    behaviour.Call("Start");
                }

                behaviour.Call("Update");
            }
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            Type = requiredComponent;
        }

        public Type Type { get; }
    }
}
