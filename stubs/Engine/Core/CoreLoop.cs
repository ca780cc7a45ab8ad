// Stand-in for Unity's player loop: lifecycle messages by reflection, the frame, end-of-frame destroys, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    // The MonoBehaviour (and ScriptableObject) messages of one type, found once by reflection.
    internal sealed class CoreMessages
    {
        static readonly Dictionary<Type, CoreMessages> s_cache = new Dictionary<Type, CoreMessages>();

        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationFocus, OnApplicationPause;
        public int Order;

        public static CoreMessages Get(Type type)
        {
            lock (s_cache)
            {
                if (!s_cache.TryGetValue(type, out CoreMessages m))
                {
                    m = new CoreMessages
                    {
                        Awake = Find(type, "Awake"),
                        OnEnable = Find(type, "OnEnable"),
                        Start = Find(type, "Start"),
                        Update = Find(type, "Update"),
                        LateUpdate = Find(type, "LateUpdate"),
                        FixedUpdate = Find(type, "FixedUpdate"),
                        OnDisable = Find(type, "OnDisable"),
                        OnDestroy = Find(type, "OnDestroy"),
                        OnApplicationQuit = Find(type, "OnApplicationQuit"),
                        OnApplicationFocus = Find(type, "OnApplicationFocus", typeof(bool)),
                        OnApplicationPause = Find(type, "OnApplicationPause", typeof(bool)),
                        Order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0
                    };
                    s_cache[type] = m;
                }
                return m;
            }
        }

        static MethodInfo Find(Type type, string name, params Type[] args)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null && !m.ContainsGenericParameters)
                {
                    return m;
                }
            }
            return null;
        }
    }

    internal static class CoreLoop
    {
        internal sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public double due;
            public float rate;
            public int frame;
        }

        // Every live MonoBehaviour, sorted by execution order then creation.
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, double due)> s_pendingDestroy = new List<(Object, double)>();
        internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        internal static bool s_inFrame;

        // ---- creation and lifecycle ----

        internal static Component CreateComponent(Type type, GameObject go)
        {
            Component c;
            try
            {
                if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    c = (Component)Activator.CreateInstance(type, true);
                }
                else
                {
                    // A script with only constructors that take arguments (ParkEquipment): made without running one of
                    // them, its own fields at their defaults; the engine's base part is constructed.
                    c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                    Type engine = type.BaseType;
                    while (engine.Assembly != typeof(Component).Assembly)
                    {
                        engine = engine.BaseType;
                    }
                    engine.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            c.m_gameObject = go;
            if (c is MonoBehaviour)
            {
                UnityEngine.Serialization.UnitySerializer.FillNullFields(c, 0);
            }
            if (c is MonoBehaviour mb)
            {
                mb.m_order = CoreMessages.Get(type).Order;
                int i = s_behaviours.Count;
                while (i > 0 && s_behaviours[i - 1].m_order > mb.m_order)
                {
                    i--;
                }
                s_behaviours.Insert(i, mb);
            }
            return c;
        }

        internal static object Call(Object target, MethodInfo method, object[] args)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                return null;
            }
        }

        static void Hook(Action hook, Object context)
        {
            try
            {
                hook();
            }
            catch (Exception e)
            {
                Debug.LogException(e, context);
            }
        }

        // Awake (once) then OnEnable, for a component whose GameObject is active in the hierarchy.
        internal static void Activate(Component c)
        {
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Hook(c.CoreAwake, c);
                if (c is MonoBehaviour mb)
                {
                    Call(mb, CoreMessages.Get(mb.GetType()).Awake, null);
                }
            }
            if (c.CoreIsEnabled && c.CoreAlive && c.m_gameObject.activeInHierarchy)
            {
                Enable(c);
            }
        }

        internal static void Enable(Component c)
        {
            if (c.m_enableCalled)
            {
                return;
            }
            c.m_enableCalled = true;
            Hook(c.CoreEnable, c);
            if (c is MonoBehaviour mb)
            {
                Call(mb, CoreMessages.Get(mb.GetType()).OnEnable, null);
            }
        }

        internal static void Disable(Component c, bool stopCoroutines)
        {
            if (c.m_enableCalled)
            {
                c.m_enableCalled = false;
                if (c is MonoBehaviour mb)
                {
                    Call(mb, CoreMessages.Get(mb.GetType()).OnDisable, null);
                }
                Hook(c.CoreDisable, c);
            }
            if (stopCoroutines && c is MonoBehaviour owner)
            {
                Coroutine.StopAll(owner);
            }
        }

        // The GameObject's activeInHierarchy changed to `active`: run Awake/OnEnable or OnDisable down the tree.
        internal static void PropagateActive(GameObject go, bool active)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (go.activeInHierarchy != active)
                {
                    return;
                }
                if (c.m_destroyed)
                {
                    continue;
                }
                if (active)
                {
                    Activate(c);
                }
                else
                {
                    Disable(c, true);
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.m_gameObject.m_activeSelf && child.m_parent == go.m_transform)
                {
                    PropagateActive(child.m_gameObject, active);
                }
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_pendingDestroy.Add((obj, Time.s_time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    if (!obj.m_destroyed)
                    {
                        obj.m_destroyed = true;
                        Hook(obj.CoreDestroy, null);
                    }
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed)
            {
                return;
            }
            Disable(c, true);
            if (c.m_awoken && c is MonoBehaviour mb)
            {
                Call(mb, CoreMessages.Get(mb.GetType()).OnDestroy, null);
            }
            Hook(c.CoreDestroy, c);
            Forget(c);
            c.m_gameObject.m_components.Remove(c);
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutine.StopAll(mb);
                s_invokes.RemoveAll(e => e.owner == mb);
                s_behaviours.Remove(mb);
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed || go.m_destroying)
            {
                return;
            }
            var tree = new List<GameObject>();
            Collect(go.m_transform, tree);
            foreach (GameObject g in tree)
            {
                g.m_destroying = true; // blocks re-entry; the objects stay alive during the callbacks
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    Disable(c, true);
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c.m_awoken && c is MonoBehaviour mb)
                    {
                        Call(mb, CoreMessages.Get(mb.GetType()).OnDestroy, null);
                    }
                    Hook(c.CoreDestroy, c);
                }
            }
            foreach (GameObject g in tree)
            {
                g.m_destroyed = true;
                foreach (Component c in g.m_components)
                {
                    Forget(c);
                }
            }
            Transform t = go.m_transform;
            if (t.m_parent is not null)
            {
                t.m_parent.m_children.Remove(t);
            }
            else
            {
                go.m_scene?.roots.Remove(go);
            }
            Hook(go.CoreDestroy, go);
        }

        static void Collect(Transform t, List<GameObject> into)
        {
            into.Add(t.m_gameObject);
            foreach (Transform child in t.m_children)
            {
                Collect(child, into);
            }
        }

        // ---- find ----

        internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
        {
            foreach (SceneData scene in SceneData.All)
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    foreach (GameObject go in Walk(root.m_transform, includeInactive))
                    {
                        yield return go;
                    }
                }
            }
        }

        static IEnumerable<GameObject> Walk(Transform t, bool includeInactive)
        {
            if (!includeInactive && !t.m_gameObject.m_activeSelf)
            {
                yield break;
            }
            yield return t.m_gameObject;
            foreach (Transform child in t.m_children.ToArray())
            {
                foreach (GameObject go in Walk(child, includeInactive))
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in AllGameObjects(includeInactive))
            {
                if (wantGo)
                {
                    yield return go;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.m_destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, bool allowOneArg)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.ContainsGenericParameters && (m.GetParameters().Length == 0 || (allowOneArg && m.GetParameters().Length == 1)))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        // ---- the frame ----

        static bool Runnable(MonoBehaviour mb) => mb.m_enabled && mb.CoreAlive && mb.m_gameObject.activeInHierarchy;

        internal static void RunFrame()
        {
            s_inFrame = true;
            Time.s_frameCount++;
            try
            {
                Safe(Player.RaiseFrameStart);
                Player.s_syncContext.RunPending();
                RunStarts();
                RunFixedUpdates();
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    MethodInfo m = CoreMessages.Get(mb.GetType()).Update;
                    if (m != null && mb.m_started && Runnable(mb))
                    {
                        Call(mb, m, null);
                    }
                }
                RunInvokes();
                Coroutine.RunPhase(false);
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    MethodInfo m = CoreMessages.Get(mb.GetType()).LateUpdate;
                    if (m != null && mb.m_started && Runnable(mb))
                    {
                        Call(mb, m, null);
                    }
                }
                Safe(Player.RaiseFrameEnd);
                Coroutine.RunPhase(true);
                // Objects scheduled with a delay of zero are destroyed here, after the
                // end-of-frame coroutines have run, so a WaitForEndOfFrame routine still sees them
                // alive; Unity destroys them after the update loop and before rendering, and runs
                // end-of-frame coroutines after rendering, so there they are already gone.
                RunPendingDestroys();
                SceneData.ProcessPendingLoad();
                Input.EndFrame();
            }
            finally
            {
                Time.Advance();
                s_inFrame = false;
            }
        }

        static void Safe(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (!mb.m_started && mb.m_awoken && Runnable(mb))
                    {
                        mb.m_started = true;
                        any = true;
                        if (Call(mb, CoreMessages.Get(mb.GetType()).Start, null) is IEnumerator routine && mb.CoreAlive)
                        {
                            mb.StartCoroutine(routine);
                        }
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        static void RunFixedUpdates()
        {
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-9)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixed = true;
                try
                {
                    foreach (MonoBehaviour mb in s_behaviours.ToArray())
                    {
                        MethodInfo m = CoreMessages.Get(mb.GetType()).FixedUpdate;
                        if (m != null && mb.m_started && Runnable(mb))
                        {
                            Call(mb, m, null);
                        }
                    }
                }
                finally
                {
                    Time.s_inFixed = false;
                }
                Safe(PhysicsMessages.Step);
            }
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(e) || e.frame >= Time.s_frameCount || Time.s_time + 1e-9 < e.due)
                {
                    continue;
                }
                if (!e.owner.CoreAlive)
                {
                    s_invokes.Remove(e);
                    continue;
                }
                if (e.rate > 0f)
                {
                    e.due += e.rate;
                }
                else
                {
                    s_invokes.Remove(e);
                }
                Call(e.owner, e.method, null);
            }
        }

        static void RunPendingDestroys()
        {
            for (int pass = 0; pass < 10 && s_pendingDestroy.Count > 0; pass++)
            {
                var due = s_pendingDestroy.FindAll(p => p.due <= Time.s_time + 1e-9);
                if (due.Count == 0)
                {
                    return;
                }
                s_pendingDestroy.RemoveAll(p => p.due <= Time.s_time + 1e-9);
                foreach (var p in due)
                {
                    if (p.obj.CoreAlive)
                    {
                        DestroyNow(p.obj);
                    }
                }
            }
        }

        internal static void SendToAll(Func<CoreMessages, MethodInfo> pick, object[] args)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.CoreAlive)
                {
                    Call(mb, pick(CoreMessages.Get(mb.GetType())), args);
                }
            }
        }

        // Player.Reset: destroy every object at once, forget scheduled work.
        internal static void Reset()
        {
            // OnDestroy handlers may create objects again (auto-creating singletons): a few passes.
            for (int pass = 0; pass < 5; pass++)
            {
                bool any = false;
                foreach (SceneData scene in SceneData.All)
                {
                    foreach (GameObject root in scene.roots.ToArray())
                    {
                        any = true;
                        DestroyNow(root);
                    }
                }
                if (!any)
                {
                    break;
                }
            }
            foreach (MonoBehaviour mb in s_behaviours)
            {
                mb.m_destroyed = true;
            }
            s_behaviours.Clear();
            s_pendingDestroy.Clear();
            s_invokes.Clear();
            Coroutine.s_all.Clear();
        }
    }
}
