// Stand-in for Unity (UnityEngine) written for this project; it is not the engine.
// The object tree: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform, Resources.
// Plain rules: AddComponent runs Awake at once; Destroy takes an object out of the tree at once and runs OnDestroy;
// a destroyed object compares == null; a static registry of live components answers the Find* calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Component> s_Live = new List<Component>();

        internal bool m_Destroyed;

        public virtual string name { get; set; }

        // Only GameObjects are destroyed here: with their components and children.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject && !gameObject.m_Destroyed)
            {
                gameObject.transform.SetParent(null, false);
                gameObject.DestroyTree();
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Returns the first live T, inactive GameObjects included; Unity skips inactive ones
            // by default.
            return s_Live.OfType<T>().FirstOrDefault();
        }

        // Runs a message method (Awake, OnDestroy) of any visibility that the component's class declares.
        internal static void SendMessageTo(Component target, string message)
        {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.m_Destroyed;
            bool yNull = (object)y == null || y.m_Destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            // Only the flag changes; Unity would also run OnEnable, OnDisable or a delayed Awake.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            Attach(component);
            // Awake runs at once even on an inactive GameObject, such as Boot's item prefabs;
            // Unity waits until the object first becomes active.
            if (component is MonoBehaviour)
            {
                SendMessageTo(component, "Awake");
            }
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            m_Components.Add(component);
            s_Live.Add(component);
        }

        public T GetComponent<T>()
        {
            return m_Components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // This object and its descendants, depth first in hierarchy order; inactive objects skipped unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf)
            {
                return;
            }
            found.AddRange(m_Components.OfType<T>());
            foreach (Transform child in transform.m_Children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        // Destroys this GameObject, its children's subtrees and its components, running each MonoBehaviour's OnDestroy.
        internal void DestroyTree()
        {
            foreach (Transform child in transform.m_Children)
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component component in m_Components)
            {
                if (component is MonoBehaviour)
                {
                    SendMessageTo(component, "OnDestroy");
                }
                component.m_Destroyed = true;
                s_Live.Remove(component);
            }
            m_Destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        /// <summary>
        /// A name set through a component lands in the base property's own storage, which this
        /// getter never reads, so the GameObject is not renamed as it would be in Unity.
        /// </summary>
        public override string name
        {
            get { return gameObject.name; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.m_Components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 position { get; set; }

        public Transform parent { get; private set; }

        public int childCount => m_Children.Count;

        // There is no layout, so worldPositionStays changes nothing here.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.m_Children.Remove(this);
            parent = p;
            p?.m_Children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public int GetSiblingIndex()
        {
            return parent.m_Children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.m_Children.Remove(this);
            parent.m_Children.Insert(index, this);
        }

        public void SetAsLastSibling()
        {
            SetParent(parent, false);
        }

        // A direct child by name.
        public Transform Find(string n)
        {
            // A path such as A/B is compared whole to the child names, so it matches only a child
            // bearing that exact name; Unity walks the path.
            return m_Children.Find(child => child.name == n);
        }

        // Over a copy, so that a loop may destroy the children it visits.
        public IEnumerator GetEnumerator()
        {
            return m_Children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Each value is stored alone: setting sizeDelta does not change offsetMin or offsetMax as
        /// it does in Unity.
        /// </summary>
        public Vector2 anchorMin { get; set; }

        public Vector2 anchorMax { get; set; }

        public Vector2 offsetMin { get; set; }

        public Vector2 offsetMax { get; set; }

        public Vector2 sizeDelta { get; set; }

        public Vector2 pivot { get; set; }

        public Vector2 anchoredPosition { get; set; }
    }

    public sealed class Resources
    {
        // Every live object of type T, active or not, in creation order.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            // Only components are tracked, so a type such as Texture2D or Font gives an empty
            // array; Unity also returns loaded assets.
            return Object.s_Live.OfType<T>().ToArray();
        }
    }
}
