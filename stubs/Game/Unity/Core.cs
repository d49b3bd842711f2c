// Stand-in for Unity (UnityEngine) written for this project; it is not the engine.
// The object tree: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform, Resources.
// Plain rules: AddComponent runs Awake at once; Destroy takes an object out of the tree at once and runs OnDestroy;
// a destroyed object compares == null; a static registry of live objects answers the Find* calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId = 1;
        internal static readonly List<Object> s_Live = new List<Object>();
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Messages =
            new ConcurrentDictionary<(Type, string), MethodInfo>();

        private readonly int m_InstanceId;
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_Destroying;

        public Object()
        {
            m_InstanceId = s_NextInstanceId++;
            // Components are registered when AddComponent attaches them.
            if (!(this is Component))
            {
                s_Live.Add(this);
            }
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        internal bool IsAlive => !m_Destroyed;

        public static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed || obj.m_Destroying)
            {
                return;
            }
            switch (obj)
            {
                case GameObject gameObject:
                    gameObject.DestroyTree(detach: true);
                    break;
                case Transform:
                    // As in Unity, a Transform cannot be removed from its GameObject.
                    break;
                case Component component:
                    component.DestroyComponent();
                    break;
                default:
                    obj.MarkDestroyed();
                    break;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object obj in s_Live.ToArray())
            {
                if (!(obj is T found) || obj.m_Destroyed)
                {
                    continue;
                }
                if (obj is Component component && (component.gameObject == null || !component.gameObject.activeInHierarchy))
                {
                    continue;
                }
                if (obj is GameObject gameObject && !gameObject.activeInHierarchy)
                {
                    continue;
                }
                return found;
            }
            return null;
        }

        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            s_Live.Remove(this);
        }

        // Runs a message method (Awake, OnDestroy) of any visibility declared anywhere in the type's hierarchy.
        internal static void SendMessageTo(object target, string message)
        {
            MethodInfo method = s_Messages.GetOrAdd((target.GetType(), message), key => FindMessage(key.Item1, key.Item2));
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        private static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_Destroyed;
            bool bNull = (object)b == null || b.m_Destroyed;
            if ((object)a == null || (object)b == null)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return (object)exists != null && !exists.m_Destroyed;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return CompareBaseObjects(this, other as Object);
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }
    }

    // Marks the uGUI types that need a RectTransform (what Unity's RequireComponent does for them).
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    internal sealed class RequiresRectTransformAttribute : Attribute
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_ActiveSelf = true;
        private Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            components ??= Type.EmptyTypes;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Transform transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            m_Transform = transform;
            foreach (Type type in components)
            {
                if (type != null && type != typeof(Transform) && type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = m_Transform.m_Parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            m_ActiveSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                throw new ArgumentException("AddComponent needs a concrete Component type, not " + componentType);
            }
            if (m_Destroyed)
            {
                throw new InvalidOperationException("The GameObject '" + name + "' has been destroyed.");
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform))
                {
                    EnsureRectTransform();
                }
                return m_Transform;
            }
            if (Attribute.IsDefined(componentType, typeof(RequiresRectTransformAttribute), true))
            {
                EnsureRectTransform();
            }
            var component = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            Attach(component);
            if (component is MonoBehaviour)
            {
                SendMessageTo(component, "Awake");
            }
            return component;
        }

        private void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
            s_Live.Add(component);
        }

        // Swaps a plain Transform for a RectTransform, keeping its place in the tree.
        private void EnsureRectTransform()
        {
            Transform old = m_Transform;
            if (old is RectTransform)
            {
                return;
            }
            var rect = new RectTransform();
            rect.m_GameObject = this;
            rect.position = old.position;
            rect.localScale = old.localScale;
            rect.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = rect;
            }
            rect.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rect.m_Children)
            {
                child.m_Parent = rect;
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            m_Components[m_Components.IndexOf(old)] = rect;
            old.MarkDestroyed();
            s_Live.Add(rect);
            m_Transform = rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (!component.m_Destroyed && component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (!component.m_Destroyed && type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            CollectComponents(found);
            return found.ToArray();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        // This object and its descendants, depth first in hierarchy order; inactive subtrees skipped unless includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (!m_Destroyed && (includeInactive || activeInHierarchy))
            {
                CollectInChildren(found, includeInactive);
            }
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            CollectComponents(found);
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                GameObject go = child.gameObject;
                if (includeInactive || go.m_ActiveSelf)
                {
                    go.CollectInChildren(found, includeInactive);
                }
            }
        }

        private void CollectComponents<T>(List<T> found)
        {
            foreach (Component component in m_Components)
            {
                if (!component.m_Destroyed && component is T match)
                {
                    found.Add(match);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        // Destroys this GameObject, its components and its children's subtrees (children first).
        internal void DestroyTree(bool detach)
        {
            m_Destroying = true;
            if (detach && m_Transform.m_Parent != null)
            {
                m_Transform.m_Parent.m_Children.Remove(m_Transform);
                m_Transform.m_Parent = null;
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                if (!child.gameObject.m_Destroyed && !child.gameObject.m_Destroying)
                {
                    child.gameObject.DestroyTree(detach: false);
                }
            }
            foreach (Component component in m_Components.ToArray())
            {
                if (component is MonoBehaviour && !component.m_Destroyed && !component.m_Destroying)
                {
                    component.m_Destroying = true;
                    SendMessageTo(component, "OnDestroy");
                }
            }
            foreach (Component component in m_Components.ToArray())
            {
                component.MarkDestroyed();
            }
            MarkDestroyed();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return m_GameObject != null ? m_GameObject.GetComponent<T>() : default;
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject?.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject != null ? m_GameObject.GetComponents<T>() : new T[0];
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_GameObject != null ? m_GameObject.GetComponentInChildren<T>(includeInactive) : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject != null ? m_GameObject.GetComponentInParent<T>() : default;
        }

        // Removes just this component, after running its OnDestroy.
        internal void DestroyComponent()
        {
            m_Destroying = true;
            if (this is MonoBehaviour)
            {
                SendMessageTo(this, "OnDestroy");
            }
            m_GameObject?.m_Components.Remove(this);
            MarkDestroyed();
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
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected internal Transform()
        {
        }

        public Vector3 position { get; set; } = Vector3.zero;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value); }
        }

        public int childCount => m_Children.Count;

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        // Positions are stored, not computed, so worldPositionStays changes nothing here.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.m_Destroyed)
            {
                p = null;
            }
            if (ReferenceEquals(p, m_Parent))
            {
                return;
            }
            for (Transform t = p; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    // A transform cannot become a child of itself or of its own descendant.
                    return;
                }
            }
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            }
            return m_Children[index];
        }

        public int GetSiblingIndex()
        {
            return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0;
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                return;
            }
            List<Transform> siblings = m_Parent.m_Children;
            siblings.Remove(this);
            index = Mathf.Clamp(index, 0, siblings.Count);
            siblings.Insert(index, this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        // A direct child by name; a path "a/b" walks down one name per step.
        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin { get; set; } = new Vector2(-50f, -50f);

        public Vector2 offsetMax { get; set; } = new Vector2(50f, 50f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; } = Vector2.zero;
    }

    public sealed class Resources
    {
        // Every live object of type T, active or not, in creation order.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object obj in Object.s_Live)
            {
                if (obj is T match && !obj.m_Destroyed)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }
    }
}
