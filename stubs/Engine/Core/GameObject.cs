// Stand-in for Unity's UnityEngine.GameObject (components, activation with lifecycle messages, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_destroying;
        internal SceneData m_scene; // set on root objects only

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            CoreName = name;
            Type transformType = typeof(Transform);
            foreach (Type t in components)
            {
                if (typeof(Transform).IsAssignableFrom(t))
                {
                    transformType = t;
                }
            }
            m_transform = (Transform)CoreLoop.CreateComponent(transformType, this);
            m_components.Add(m_transform);
            m_scene = SceneData.Active;
            m_scene.roots.Add(this);
            CoreLoop.Activate(m_transform);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        // Clone constructor: no scene registration, no lifecycle.
        internal GameObject(string name, Transform template)
        {
            CoreName = name;
            m_transform = (Transform)CoreLoop.CreateComponent(template.GetType(), this);
            m_components.Add(m_transform);
        }

        public Transform transform => m_transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is accepted here; Unity only allows layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed)
                {
                    return false;
                }
                for (Transform t = m_transform; t is not null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal SceneData SceneData => m_transform.root.m_gameObject.m_scene;

        public Scene scene => SceneData?.Handle ?? default;

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                CoreLoop.PropagateActive(this, now);
            }
        }

        internal void MoveToScene(SceneData scene)
        {
            if (m_transform.m_parent is not null || m_scene == scene)
            {
                return;
            }
            m_scene?.roots.Remove(this);
            m_scene = scene;
            scene.roots.Add(this);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(m_transform) ? m_transform : ReplaceTransform(componentType);
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && typeof(Transform).IsAssignableFrom(t) && !t.IsInstanceOfType(m_transform))
                    {
                        ReplaceTransform(t);
                    }
                    else if (t != null && !t.IsAbstract && !typeof(Transform).IsAssignableFrom(t) && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            Component c = CoreLoop.CreateComponent(componentType, this);
            if (c is null)
            {
                return null;
            }
            m_components.Add(c);
            if (activeInHierarchy)
            {
                CoreLoop.Activate(c);
            }
            return c;
        }

        Transform ReplaceTransform(Type type)
        {
            Transform old = m_transform;
            var t = (Transform)CoreLoop.CreateComponent(type, this);
            t.m_localPosition = old.m_localPosition;
            t.m_localRotation = old.m_localRotation;
            t.m_localScale = old.m_localScale;
            t.m_parent = old.m_parent;
            if (old.m_parent is not null)
            {
                old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            }
            t.m_children.AddRange(old.m_children);
            foreach (Transform child in t.m_children)
            {
                child.m_parent = t;
            }
            old.m_children.Clear();
            m_transform = t;
            m_components[0] = t;
            old.m_destroyed = true;
            if (activeInHierarchy)
            {
                CoreLoop.Activate(t);
            }
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
            {
                if (c.GetType().Name == type || c.GetType().FullName == type)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component is not null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_components)
            {
                if (c is T t)
                {
                    results.Add(t);
                }
            }
        }

        public Component[] GetComponents(Type type) => m_components.FindAll(c => type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        // As Unity: the object itself is searched whether active or not; its children only when active (or includeInactive).
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in EnumerateInChildren<T>(m_transform, includeInactive, true))
            {
                return t;
            }
            return default;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Component c in EnumerateInChildren<Component>(m_transform, includeInactive, true))
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => new List<T>(EnumerateInChildren<T>(m_transform, includeInactive)).ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(EnumerateInChildren<T>(m_transform, includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            foreach (Component c in EnumerateInChildren<Component>(m_transform, includeInactive))
            {
                if (type.IsInstanceOfType(c))
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        static IEnumerable<T> EnumerateInChildren<T>(Transform root, bool includeInactive, bool searchSelf = false)
        {
            if (!includeInactive && !searchSelf && !root.m_gameObject.activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in root.m_gameObject.m_components.ToArray())
            {
                if (c is T t)
                {
                    yield return t;
                }
            }
            foreach (Transform child in root.m_children.ToArray())
            {
                if (includeInactive || child.m_gameObject.m_activeSelf)
                {
                    foreach (T t in EnumerateInChildren<T>(child, includeInactive))
                    {
                        yield return t;
                    }
                }
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t is not null; t = t.m_parent)
            {
                if (includeInactive || t.m_gameObject.activeInHierarchy)
                {
                    T found = t.m_gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = m_transform; t is not null; t = t.m_parent)
            {
                if (includeInactive || t.m_gameObject.activeInHierarchy)
                {
                    Component found = t.m_gameObject.GetComponent(type);
                    if (found is not null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_transform; t is not null; t = t.m_parent)
            {
                if (includeInactive || t.m_gameObject.activeInHierarchy)
                {
                    list.AddRange(t.m_gameObject.GetComponents<T>());
                }
            }
            return list.ToArray();
        }

        // ---- Messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && c.CoreAlive)
                {
                    MethodInfo m = CoreLoop.FindMethod(mb.GetType(), methodName, true);
                    if (m != null)
                    {
                        received = true;
                        object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
                        CoreLoop.Call(mb, m, args);
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            foreach (GameObject go in CoreLoop.AllGameObjects(false))
            {
                if (slash < 0)
                {
                    if (go.name == path && (!rooted || go.m_transform.m_parent is null))
                    {
                        return go;
                    }
                }
                else if (go.m_transform.m_parent is null || !rooted)
                {
                    if (go.name == path.Substring(0, slash))
                    {
                        Transform t = go.m_transform.Find(path.Substring(slash + 1));
                        if (t is not null && t.m_gameObject.activeInHierarchy)
                        {
                            return t.m_gameObject;
                        }
                    }
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// An undefined tag finds nothing here, giving null, and FindGameObjectsWithTag gives an
        /// empty array; Unity throws a UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in CoreLoop.AllGameObjects(false))
            {
                if (go.tag == tag)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in CoreLoop.AllGameObjects(false))
            {
                if (go.tag == tag)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }
}
