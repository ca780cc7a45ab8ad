// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour, ScriptableObject and TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;       // Awake (and CoreAwake) done
        internal bool m_enableCalled; // OnEnable (and CoreEnable) done, OnDisable not yet

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject?.m_transform;

        internal override bool CoreAlive => !m_destroyed && m_gameObject is not null && !m_gameObject.m_destroyed;

        internal override string CoreName
        {
            get => m_gameObject?.CoreName ?? base.CoreName;
            set
            {
                if (m_gameObject is not null)
                {
                    m_gameObject.CoreName = value;
                }
            }
        }

        // Hooks for engine components: CoreAwake when the object first becomes active, CoreEnable/CoreDisable
        // as a Behaviour's OnEnable/OnDisable would run (for other components: with the GameObject's activation).
        internal virtual void CoreAwake() { }

        internal virtual void CoreEnable() { }

        internal virtual void CoreDisable() { }

        internal virtual bool CoreIsEnabled => true;

        // Instantiate: copy this component's state from the original (remap maps objects of the cloned tree to their clones).
        internal virtual void CoreCopyFrom(Component source, Func<Object, Object> remap)
            => Serialization.UnitySerializer.CopyFields(source, this, remap, 0);

        public string tag
        {
            get => m_gameObject.tag;
            set => m_gameObject.tag = value;
        }

        /// <summary>
        /// Here an undefined tag simply compares unequal. Unity reports an error when asked to
        /// compare against a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_gameObject.tag == tag;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);

        public Component GetComponent(string type) => m_gameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);

        public bool TryGetComponent(Type type, out Component component) => m_gameObject.TryGetComponent(type, out component);

        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => m_gameObject.GetComponents(results);

        public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);

        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentInChildren(type, includeInactive);

        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(List<T> results) => m_gameObject.GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_gameObject.GetComponentsInChildren(includeInactive, results);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);

        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive = false) => m_gameObject.GetComponentInParent(type, includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (m_awoken && CoreAlive && m_gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        CoreLoop.Enable(this);
                    }
                    else
                    {
                        CoreLoop.Disable(this, false);
                    }
                }
            }
        }

        internal override bool CoreIsEnabled => m_enabled;

        public bool isActiveAndEnabled => m_enabled && CoreAlive && m_gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal int m_order;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        // ---- Coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = CoreLoop.FindMethod(GetType(), methodName, true);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            return Coroutine.Start(this, m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null && routine.m_owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Coroutine.s_all.ToArray())
            {
                if (c.m_owner == this && c.m_root == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Coroutine.s_all.ToArray())
            {
                if (c.m_owner == this && c.m_method == methodName)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines() => Coroutine.StopAll(this);

        // ---- Invoke ----

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            MethodInfo m = CoreLoop.FindMethod(GetType(), methodName, false);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            CoreLoop.s_invokes.Add(new CoreLoop.InvokeEntry
            {
                owner = this,
                name = methodName,
                method = m,
                due = Time.s_time + Math.Max(0f, time),
                rate = repeatRate,
                frame = Time.s_frameCount
            });
        }

        public void CancelInvoke() => CoreLoop.s_invokes.RemoveAll(e => e.owner == this);

        public void CancelInvoke(string methodName) => CoreLoop.s_invokes.RemoveAll(e => e.owner == this && e.name == methodName);

        public bool IsInvoking() => CoreLoop.s_invokes.Exists(e => e.owner == this);

        public bool IsInvoking(string methodName) => CoreLoop.s_invokes.Exists(e => e.owner == this && e.name == methodName);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in SafeTypes(a))
                {
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        return CreateInstance(t);
                    }
                }
            }
            // An unmatched name returns null without any log here. Unity logs an error saying that
            // no script with that name exists.
            return null;
        }

        public static ScriptableObject CreateInstance(Type type) => CreateInternal(type, null);

        // Resources' .asset files: the serialized fields as JSON, applied before Awake/OnEnable like a loaded asset.
        internal static ScriptableObject CreateFromJson(Type type, string json) => CreateInternal(type, json);

        static ScriptableObject CreateInternal(Type type, string json)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a ScriptableObject type.");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            if (json != null)
            {
                JsonUtility.FromJsonOverwrite(json, so);
            }
            so.CoreWake();
            return so;
        }

        internal void CoreWake()
        {
            CoreMessages msgs = CoreMessages.Get(GetType());
            CoreLoop.Call(this, msgs.Awake, null);
            CoreLoop.Call(this, msgs.OnEnable, null);
        }

        internal override void CoreDestroy()
        {
            CoreMessages msgs = CoreMessages.Get(GetType());
            CoreLoop.Call(this, msgs.OnDisable, null);
            CoreLoop.Call(this, msgs.OnDestroy, null);
        }

        internal override Object CoreClone()
        {
            var copy = (ScriptableObject)Activator.CreateInstance(GetType(), true);
            Serialization.UnitySerializer.CopyFields(this, copy, o => o, 0);
            copy.CoreWake();
            return copy;
        }

        internal static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }
    }

    public partial class TextAsset : Object
    {
        byte[] m_bytes;
        string m_text;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_text = text ?? "";
        }

        internal TextAsset(byte[] bytes, string name)
        {
            m_bytes = bytes ?? Array.Empty<byte>();
            this.name = name ?? "";
        }

        public string text => m_text ??= DecodeText(m_bytes);

        public byte[] bytes => m_bytes ??= Encoding.UTF8.GetBytes(m_text);

        public long dataSize => bytes.LongLength;

        public override string ToString() => text;

        static string DecodeText(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }
}
