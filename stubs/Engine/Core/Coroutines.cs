// Stand-in for Unity's coroutines: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_all = new List<Coroutine>();
        static int s_endPhase;

        enum Wait { Frame, Seconds, EndOfFrame, Until }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly string m_method;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        Wait m_wait;
        int m_waitFrame;
        double m_waitUntil;
        Func<bool> m_until;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            m_owner = owner;
            m_root = routine;
            m_method = method;
            m_stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started because the routine is null!");
                return null;
            }
            if (!owner.CoreAlive || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, method);
            s_all.Add(co);
            co.Step();
            return co;
        }

        internal void Stop() => m_done = true;

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_all)
            {
                if (c.m_owner == (object)owner)
                {
                    c.m_done = true;
                }
            }
        }

        // Runs the routine until its next yield (nested IEnumerators run inline, as Unity starts them at once).
        void Step()
        {
            while (!m_done)
            {
                if (m_stack.Count == 0)
                {
                    m_done = true;
                    return;
                }
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_owner);
                    m_done = true;
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    continue;
                }
                m_waitFrame = Time.s_frameCount;
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        m_wait = Wait.Seconds;
                        m_waitUntil = Time.s_time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        m_wait = Wait.EndOfFrame;
                        m_waitFrame = s_endPhase;
                        return;
                    case Coroutine c:
                        m_wait = Wait.Until;
                        m_until = () => c.m_done;
                        return;
                    case AsyncOperation op:
                        m_wait = Wait.Until;
                        m_until = () => op.isDone;
                        return;
                    case IEnumerator nested when nested != top && !m_stack.Contains(nested):
                        m_stack.Push(nested);
                        continue;
                    default:
                        // A yielded WaitForFixedUpdate has no case of its own and falls through to
                        // here, so it resumes on the next frame like a null yield; Unity resumes
                        // it after the next FixedUpdate step.
                        m_wait = Wait.Frame;
                        return;
                }
            }
        }

        bool Ready(bool endPhase)
        {
            switch (m_wait)
            {
                case Wait.EndOfFrame:
                    return endPhase && s_endPhase > m_waitFrame;
                case Wait.Seconds:
                    return !endPhase && Time.s_frameCount > m_waitFrame && Time.s_time + 1e-9 >= m_waitUntil;
                case Wait.Until:
                    if (endPhase || Time.s_frameCount <= m_waitFrame)
                    {
                        return false;
                    }
                    try
                    {
                        return m_until();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, m_owner);
                        return true;
                    }
                default:
                    return !endPhase && Time.s_frameCount > m_waitFrame;
            }
        }

        internal static void RunPhase(bool endPhase)
        {
            if (endPhase)
            {
                s_endPhase++;
            }
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c.m_done)
                {
                    continue;
                }
                if (!c.m_owner.CoreAlive || !c.m_owner.m_gameObject.activeInHierarchy)
                {
                    c.m_done = true;
                    continue;
                }
                if (c.Ready(endPhase))
                {
                    c.Step();
                }
            }
            s_all.RemoveAll(c => c.m_done);
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed partial class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_until = -1;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0)
                {
                    m_until = Time.s_unscaledTime + waitTime;
                }
                bool wait = Time.s_unscaledTime + 1e-9 < m_until;
                if (!wait)
                {
                    m_until = -1;
                }
                return wait;
            }
        }

        public override void Reset() => m_until = -1;
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting => !m_predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting => m_predicate();
    }

    // A subclass (web request, scene load ...) may override isDone/progress or call SetDone().
    public partial class AsyncOperation : YieldInstruction
    {
        volatile bool m_done;
        float m_progress;
        Action<AsyncOperation> m_completed;

        public virtual bool isDone => m_done;

        public virtual float progress => m_done ? 1f : m_progress;

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        // As in Unity: a handler added after completion is called at once.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    m_completed += value;
                }
            }
            remove => m_completed -= value;
        }

        internal void SetProgress(float p) => m_progress = p;

        // May be called from any thread; `completed` handlers run on the main thread.
        internal void SetDone()
        {
            if (m_done)
            {
                return;
            }
            m_progress = 1f;
            m_done = true;
            InvokeCompleted();
        }

        // For subclasses that override isDone: call when the operation finishes (any thread).
        internal void InvokeCompleted()
        {
            if (System.Threading.SynchronizationContext.Current != StandIn.Player.s_syncContext)
            {
                StandIn.Player.s_syncContext.Post(_ => InvokeCompleted(), null);
                return;
            }
            Action<AsyncOperation> handlers = m_completed;
            m_completed = null;
            try
            {
                handlers?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
