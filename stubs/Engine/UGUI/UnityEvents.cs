// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): runtime listeners, invoked in order, after the
// persistent (inspector) calls, which are serialized with the event (Instantiate copies them onto the copy's objects)
// and made by the editor's UnityEventTools (UnityEditor.Events), as a scene or prefab holds them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // One inspector call: a method of an object, with the event's arguments or one fixed argument.
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
        public int mode;            // 0: the event's arguments, 1: none, 2: bool, 3: int, 4: float, 5: string, 6: object
        public bool boolArgument;
        public int intArgument;
        public float floatArgument;
        public string stringArgument;
        public Object objectArgument;

        internal void Invoke(object[] eventArgs)
        {
            if (target == null)
            {
                return;
            }
            object[] args = mode switch
            {
                0 => eventArgs,
                1 => new object[0],
                2 => new object[] { boolArgument },
                3 => new object[] { intArgument },
                4 => new object[] { floatArgument },
                5 => new object[] { stringArgument },
                _ => new object[] { objectArgument }
            };
            // The method is picked by name and parameter count alone, taking the first match
            // without comparing parameter types, so an overload with the same count may be called
            // instead. Unity resolves a persistent call by its argument types as well.
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name == methodName && m.GetParameters().Length == args.Length)
                {
                    m.Invoke(m.IsStatic ? null : target, BindingFlags.DoNotWrapExceptions, null, args, null);
                    return;
                }
            }
            Debug.LogError("UnityEvent: " + target.GetType().Name + " has no method " + methodName);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(PersistentCall call) => m_PersistentCalls.Add(call);

        protected void Add(Delegate d)
        {
            if (d != null)
            {
                listeners.Add(d);
            }
        }

        protected void Remove(Delegate d)
        {
            // Unity removes every registration of the same target and method.
            listeners.RemoveAll(l => l.Equals(d));
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        // A listener's exception reaches the caller, as in Unity (the event system logs it).
        protected void InvokeAll(Action<Delegate> call, params object[] args)
        {
            foreach (PersistentCall p in m_PersistentCalls.ToArray())
            {
                p.Invoke(args);
            }
            foreach (Delegate d in listeners.ToArray())
            {
                call(d);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0), arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(d => ((UnityAction<T0, T1>)d)(arg0, arg1), arg0, arg1);
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2), arg0, arg1, arg2);
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;
    using Object = UnityEngine.Object;

    // The editor's way to wire an inspector call into a scene's or prefab's event; the target must be a UnityEngine.Object.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, Delegate call) => Add(unityEvent, call, 0, c => { });

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => Add(unityEvent, call, 1, c => { });

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
            => Add(unityEvent, call, 2, c => c.boolArgument = argument);

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
            => Add(unityEvent, call, 3, c => c.intArgument = argument);

        public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument)
            => Add(unityEvent, call, 4, c => c.floatArgument = argument);

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
            => Add(unityEvent, call, 5, c => c.stringArgument = argument);

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object
            => Add(unityEvent, call, 6, c => c.objectArgument = argument);

        static void Add(UnityEventBase unityEvent, Delegate call, int mode, Action<PersistentCall> argument)
        {
            if (!(call.Target is Object target))
            {
                throw new ArgumentException("A persistent listener's target must be a UnityEngine.Object.");
            }
            var persistent = new PersistentCall { target = target, methodName = call.Method.Name, mode = mode };
            argument(persistent);
            unityEvent.AddPersistent(persistent);
        }
    }
}
