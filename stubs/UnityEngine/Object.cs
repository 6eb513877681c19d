// Stand-in for the Unity engine (not rebuilt), with only the members the project calls: objects,
// components and their hierarchy (world positions only).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
#pragma warning disable 660, 661
    public class Object
    {
        internal bool _destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.ToDestroy.Add(obj);
        public static void DontDestroyOnLoad(Object target) => Owner(target)._kept = true;
        /// <summary>
        /// Includes components on inactive objects in this stub, unlike Unity, which returns only
        /// those on active objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => GameObject.All.SelectMany(g => g._components).OfType<T>().ToArray();

        /// <summary>
        /// Clones the GameObject with its children and components, fields copied as they are.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var clones = new Dictionary<Object, Object>();
            Owner(original).Clone(clones);
            return (T)clones[original];
        }

        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        private static bool Dead(Object o) => (object)o == null || o._destroyed;
        private static GameObject Owner(Object o) => o as GameObject ?? ((Component)o).gameObject;
    }
#pragma warning restore 660, 661

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        internal bool _kept;

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
            transform = AddComponent<Transform>();
            activeSelf = true;
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;
        /// <summary>
        /// Awake waits for the next Engine.Frame in this stub, unlike Unity, which calls it inside
        /// AddComponent when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component => (T)Add(Activator.CreateInstance<T>());
        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));

        /// <summary>
        /// Searches inactive children too in this stub, unlike Unity, which by default returns a
        /// component only from an active GameObject.
        /// </summary>
        public Component GetComponentInChildren(Type type) => _components.FirstOrDefault(type.IsInstanceOfType)
            ?? transform._children.Select(c => c.gameObject.GetComponentInChildren(type)).FirstOrDefault(c => (object)c != null);

        private Component Add(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        internal GameObject Clone(Dictionary<Object, Object> clones)
        {
            // The clone keeps the original name here, unlike Unity, which appends (Clone) to it.
            var clone = new GameObject(name) { activeSelf = activeSelf };
            clone.transform.position = transform.position;
            clones[this] = clone;
            clones[transform] = clone.transform;
            _components.Skip(1).ToList().ForEach(c => clones[c] = clone.Add(c.Copy()));
            transform._children.ForEach(c => c.gameObject.Clone(clones).transform.parent = clone.transform);
            return clone;
        }

        /// <summary>
        /// Destroys the object, its children and its components at once.
        /// </summary>
        internal void Kill()
        {
            transform._children.ToList().ForEach(c => c.gameObject.Kill());
            transform.parent = null;
            _destroyed = true;
            _components.ForEach(c => c._destroyed = true);
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal Component Copy() => (Component)MemberwiseClone();
    }

    /// <summary>
    /// Its Awake, Start and Update are found by reflection and called by the frame loop (Engine.Frame).
    /// </summary>
    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 position { get; set; }

        /// <summary>
        /// Setting it keeps the world position.
        /// </summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                value?._children.Add(this);
            }
        }
    }
}
