// Stand-in for Unity's UnityEngine.Object (Unity's null semantics, Destroy at end of frame, Instantiate, Find*).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode { None, InstanceID }

    public enum FindObjectsInactive { Exclude, Include }

    public partial class Object
    {
        static int s_nextId;
        int m_id = Interlocked.Increment(ref s_nextId);
        string m_name = "";
        internal bool m_destroyed;

        public string name
        {
            get => CoreName;
            set => CoreName = value;
        }

        internal virtual string CoreName
        {
            get => m_name;
            set => m_name = value ?? "";
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id;

        // Alive: not destroyed (a Component also needs its GameObject).
        internal virtual bool CoreAlive => !m_destroyed;

        // Called once when the object is destroyed (for components: after OnDisable/OnDestroy).
        internal virtual void CoreDestroy() { }

        // Instantiate of an object that is neither a GameObject nor a Component.
        internal virtual Object CoreClone()
        {
            // MemberwiseClone is shallow, so lists, arrays and other reference-type fields of the
            // clone are shared with the original, unlike Unity's Instantiate, which copies the
            // serialized fields and gives the clone its own lists.
            var copy = (Object)MemberwiseClone();
            copy.m_id = Interlocked.Increment(ref s_nextId);
            return copy;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return !CoreAlive;
            }
            return other is Object o && this == o;
        }

        public override int GetHashCode() => m_id;

        public override string ToString() => CoreAlive ? name + " (" + GetType().FullName + ")" : "null";

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || !x.CoreAlive;
            bool yNull = y is null || !y.CoreAlive;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !(exists is null) && exists.CoreAlive;

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>
        /// Unlike Unity, this stub sends a destroyed or null object straight back without logging
        /// anything, and it hands the delay to the frame loop, which decides when the object goes.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || !obj.CoreAlive)
            {
                return;
            }
            CoreLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored here, so nothing marks an object as an asset, unlike
        /// Unity, which refuses to destroy an asset unless this is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj is null || !obj.CoreAlive)
            {
                return;
            }
            CoreLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                return;
            }
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneData.DontDestroy);
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Cloner.Instantiate(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Cloner.Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);

        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object o in CoreLoop.FindAll(type, includeInactive))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in CoreLoop.FindAll(typeof(T), includeInactive))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
            => new List<Object>(CoreLoop.FindAll(type, includeInactive)).ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)FindObjectOfType(typeof(T), findObjectsInactive == FindObjectsInactive.Include);

        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type, false);

        public static Object FindFirstObjectByType(Type type, FindObjectsInactive findObjectsInactive)
            => FindObjectOfType(type, findObjectsInactive == FindObjectsInactive.Include);

        public static T FindAnyObjectByType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)FindObjectOfType(typeof(T), findObjectsInactive == FindObjectsInactive.Include);

        public static Object FindAnyObjectByType(Type type) => FindObjectOfType(type, false);

        public static Object FindAnyObjectByType(Type type, FindObjectsInactive findObjectsInactive)
            => FindObjectOfType(type, findObjectsInactive == FindObjectsInactive.Include);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            T[] found = FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                Array.Sort(found, (a, b) => a.m_id.CompareTo(b.m_id));
            }
            return found;
        }

        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode)
            => FindObjectsByType(type, FindObjectsInactive.Exclude, sortMode);

        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
        {
            Object[] found = FindObjectsOfType(type, findObjectsInactive == FindObjectsInactive.Include);
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                Array.Sort(found, (a, b) => a.m_id.CompareTo(b.m_id));
            }
            return found;
        }
    }
}
