// Stand-in for the Unity player: starts the engine, runs frames and reads the input script (see README, "The input script").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    // Classes marked so get their `public static void Install()` called once when the player starts.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StandInModuleAttribute : Attribute
    {
    }

    public static class Player
    {
        public static TextWriter Out = Console.Out;
        public static readonly List<Func<string, bool>> ClickHandlers = new List<Func<string, bool>>();
        public static readonly List<Func<string, bool>> HoverHandlers = new List<Func<string, bool>>();  // `mouse X`: the pointer onto element X
        public static readonly List<Func<string, string, bool>> TypeHandlers = new List<Func<string, string, bool>>();
        public static readonly List<Action<TextWriter>> DumpHandlers = new List<Action<TextWriter>>();

        public static event Action<KeyCode, bool> KeyChanged;
        public static event Action<int, bool> MouseButtonChanged;
        public static event Action MouseMoved;
        public static event Action<float> Scrolled;
        public static event Action FrameStart;
        public static event Action FrameEnd;

        // Set by `quit` or Application.Quit(); Run stops reading the script.
        public static bool QuitRequested { get; private set; }

        internal static readonly MainThreadContext s_syncContext = new MainThreadContext();
        static readonly object s_outLock = new object();
        static readonly Queue<string> s_fileAnswers = new Queue<string>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static double s_lastPacedFrame;
        static int s_work;
        static bool s_modulesInstalled;
        static bool s_started;

        // ---- start and run ----

        // Installs the [StandInModule]s (once), runs every [RuntimeInitializeOnLoadMethod] (once, and again after Reset),
        // then runs the first frame. Execute calls it, so tests need not.
        public static void Start()
        {
            if (s_started)
            {
                return;
            }
            s_started = true;
            SynchronizationContext prev = Enter();
            try
            {
                if (!s_modulesInstalled)
                {
                    s_modulesInstalled = true;
                    InstallModules();
                }
                RunInitializers();
                CoreLoop.RunFrame();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prev);
            }
        }

        public static void Run(TextReader script)
        {
            SynchronizationContext.SetSynchronizationContext(s_syncContext);
            Start();
            string line;
            while (!QuitRequested && (line = script.ReadLine()) != null)
            {
                Execute(line);
            }
            CoreLoop.SendToAll(m => m.OnApplicationQuit, null);
            try
            {
                Application.RaiseQuitting();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            PlayerPrefs.Save();
        }

        static void InstallModules()
        {
            foreach (Type t in ScriptableObject.SafeTypes(typeof(Player).Assembly))
            {
                if (t.IsDefined(typeof(StandInModuleAttribute), false))
                {
                    MethodInfo install = t.GetMethod("Install", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    try
                    {
                        install?.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        static bool IsSystemName(string n)
            => n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal)
               || n == "netstandard" || n == "mscorlib";

        // Assemblies that use the engine: the loaded ones and, through their references, the ones not loaded yet.
        static List<Assembly> GameAssemblies()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var result = new List<Assembly>();
            string engine = typeof(Player).Assembly.GetName().Name;
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                AssemblyName an = a.GetName();
                if (a.IsDynamic || IsSystemName(an.Name) || !seen.Add(an.Name))
                {
                    continue;
                }
                AssemblyName[] refs = a.GetReferencedAssemblies();
                if (an.Name == engine || Array.Exists(refs, r => r.Name == engine))
                {
                    result.Add(a);
                }
                foreach (AssemblyName r in refs)
                {
                    if (!IsSystemName(r.Name) && !seen.Contains(r.Name))
                    {
                        try
                        {
                            queue.Enqueue(Assembly.Load(r));
                        }
                        catch (Exception)
                        {
                            // not loadable here: it holds nothing for us
                        }
                    }
                }
            }
            return result;
        }

        static void RunInitializers()
        {
            var found = new List<(int rank, MethodInfo method)>();
            foreach (Assembly a in GameAssemblies())
            {
                foreach (Type t in ScriptableObject.SafeTypes(a))
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                        {
                            int rank = attr.loadType switch
                            {
                                RuntimeInitializeLoadType.SubsystemRegistration => 0,
                                RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
                                RuntimeInitializeLoadType.BeforeSplashScreen => 2,
                                RuntimeInitializeLoadType.BeforeSceneLoad => 3,
                                _ => 4
                            };
                            found.Add((rank, m));
                        }
                    }
                }
            }
            for (int rank = 0; rank <= 4; rank++)
            {
                foreach ((int r, MethodInfo m) in found)
                {
                    if (r == rank)
                    {
                        try
                        {
                            m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        static SynchronizationContext Enter()
        {
            SynchronizationContext prev = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_syncContext);
            return prev;
        }

        // ---- frames ----

        // Runs n frames; while web requests are in flight each frame also takes 1/60 s of real time.
        public static void Frames(int n)
        {
            Start();
            SynchronizationContext prev = Enter();
            try
            {
                for (int i = 0; i < n; i++)
                {
                    Frame();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prev);
            }
        }

        static void Frame()
        {
            // Frames run back to back with no waiting unless web requests are in flight, unlike a
            // Unity player, whose frames follow real time.
            if (Volatile.Read(ref s_work) > 0)
            {
                double wait = s_lastPacedFrame + Time.FrameSeconds - s_clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                s_lastPacedFrame = s_clock.Elapsed.TotalSeconds;
            }
            CoreLoop.RunFrame();
        }

        // Keeps running frames while work is in flight (30 s of real time at most), then a few more to let results land.
        static void WaitForWork()
        {
            var sw = Stopwatch.StartNew();
            int settle = 0;
            while (true)
            {
                if (Volatile.Read(ref s_work) > 0)
                {
                    if (sw.Elapsed.TotalSeconds > 30)
                    {
                        WriteLine("[Warning] wait: " + s_work + " request(s) still in flight after 30 s");
                        return;
                    }
                    Frame();
                    settle = 3;
                    continue;
                }
                if (settle == 0)
                {
                    return;
                }
                settle--;
                Frame();
            }
        }

        public static void BeginWork() => Interlocked.Increment(ref s_work);

        public static void EndWork()
        {
            if (Interlocked.Decrement(ref s_work) < 0)
            {
                Interlocked.Exchange(ref s_work, 0);
            }
        }

        internal static void RaiseFrameStart() => FrameStart?.Invoke();

        internal static void RaiseFrameEnd() => FrameEnd?.Invoke();

        internal static void RequestQuit() => QuitRequested = true;

        // ---- output ----

        internal static void WriteLine(string text)
        {
            lock (s_outLock)
            {
                Out.WriteLine(text);
            }
        }

        // ---- file dialogs ----

        // The next queued `file` answer; null (cancel) when none is queued or the script said `file` alone.
        public static string NextFileAnswer()
        {
            lock (s_fileAnswers)
            {
                return s_fileAnswers.Count > 0 ? s_fileAnswers.Dequeue() : null;
            }
        }

        // ---- reset (tests) ----

        // Destroys every GameObject and clears the engine's state (input, queued answers, PlayerPrefs in memory,
        // scheduled work); time goes on. The next Execute/Start runs the [RuntimeInitializeOnLoadMethod]s again.
        public static void Reset()
        {
            SynchronizationContext prev = Enter();
            try
            {
                CoreLoop.Reset();
                SceneData.Reset();
                Input.Reset();
                Time.Reset();
                Screen.Reset();
                Cursor.Reset();
                PlayerPrefs.Reset();
                s_syncContext.Clear();
                lock (s_fileAnswers)
                {
                    s_fileAnswers.Clear();
                }
                Interlocked.Exchange(ref s_work, 0);
                QuitRequested = false;
                s_started = false;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prev);
            }
        }

        // ---- the input script ----

        // One command of the input script. False when the command is unknown, malformed or found nothing to act on.
        public static bool Execute(string line)
        {
            Start();
            SynchronizationContext prev = Enter();
            try
            {
                return ExecuteCore((line ?? "").Trim());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prev);
            }
        }

        static bool ExecuteCore(string line)
        {
            if (line.Length == 0 || line[0] == '#')
            {
                return true;
            }
            int sp = line.IndexOf(' ');
            string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (cmd)
            {
                case "frames":
                    if (!int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 0)
                    {
                        return Fail("frames: expected a frame count");
                    }
                    Frames(n);
                    WaitForWork();
                    return true;
                case "wait":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double s) || s < 0)
                    {
                        return Fail("wait: expected seconds");
                    }
                    Frames(Math.Max(1, (int)Math.Ceiling(s / Time.FrameSeconds - 1e-6)));
                    WaitForWork();
                    return true;
                case "click":
                {
                    string target = Unquote(rest);
                    bool handled = Dispatch(() => ClickHandlers.Exists(h => h(target)));
                    if (!handled)
                    {
                        WriteLine("click: no element '" + target + "'");
                    }
                    Frames(1);
                    return handled;
                }
                case "type":
                {
                    string field = NextToken(ref rest);
                    string text = Unquote(rest);
                    if (field.Length == 0)
                    {
                        return Fail("type: expected a field and a text");
                    }
                    bool handled = Dispatch(() => TypeHandlers.Exists(h => h(field, text)));
                    if (!handled)
                    {
                        WriteLine("type: no field '" + field + "'");
                    }
                    Frames(1);
                    return handled;
                }
                case "key":
                {
                    if (!ParseKeys(rest, out List<KeyCode> keys))
                    {
                        return false;
                    }
                    foreach (KeyCode k in keys)
                    {
                        SetKey(k, true);
                    }
                    Frames(1);
                    for (int i = keys.Count - 1; i >= 0; i--)
                    {
                        SetKey(keys[i], false);
                    }
                    Frames(1);
                    return true;
                }
                case "hold":
                case "release":
                {
                    if (!ParseKeys(rest, out List<KeyCode> keys))
                    {
                        return false;
                    }
                    foreach (KeyCode k in keys)
                    {
                        SetKey(k, cmd == "hold");
                    }
                    Frames(1);
                    return true;
                }
                case "mouse":
                {
                    string[] p = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length != 2 || !float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                        || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                    {
                        // `mouse X`: onto the displayed UI element named (or showing the text) X, as `click` finds it.
                        string target = Unquote(rest);
                        if (target.Length == 0 || !Dispatch(() => HoverHandlers.Exists(h => h(target))))
                        {
                            return Fail("mouse: expected X Y or a UI element");
                        }
                        Frames(1);
                        return true;
                    }
                    Input.SetMousePosition(new Vector3(x, y, 0f));
                    Dispatch(() => MouseMoved?.Invoke());
                    Frames(1);
                    return true;
                }
                case "down":
                case "up":
                {
                    int b = 0;
                    if (rest.Length > 0 && (!int.TryParse(rest, out b) || b < 0 || b > 6))
                    {
                        return Fail(cmd + ": expected a button 0 (left), 1 (right) or 2 (middle)");
                    }
                    bool down = cmd == "down";
                    if (Input.s_mouseHeld[b] != down)
                    {
                        Input.SetMouseButton(b, down);
                        Dispatch(() => MouseButtonChanged?.Invoke(b, down));
                    }
                    Frames(1);
                    return true;
                }
                case "scroll":
                {
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float d))
                    {
                        return Fail("scroll: expected an amount");
                    }
                    Input.s_scroll = d;
                    Dispatch(() => Scrolled?.Invoke(d));
                    Frames(1);
                    return true;
                }
                case "file":
                    lock (s_fileAnswers)
                    {
                        s_fileAnswers.Enqueue(rest.Length == 0 ? null : Unquote(rest));
                    }
                    return true;
                case "dump":
                    if (DumpHandlers.Count == 0)
                    {
                        WriteLine("dump: no UI");
                        return false;
                    }
                    lock (s_outLock)
                    {
                        foreach (Action<TextWriter> h in DumpHandlers.ToArray())
                        {
                            try
                            {
                                h(Out);
                            }
                            catch (Exception e)
                            {
                                Out.WriteLine("[Error] " + e);
                            }
                        }
                    }
                    return true;
                case "scene":
                    PrintScene();
                    return true;
                case "quit":
                    QuitRequested = true;
                    return true;
                default:
                    return Fail("unknown command: " + cmd);
            }
        }

        static bool Fail(string message)
        {
            WriteLine(message);
            return false;
        }

        static bool Dispatch(Func<bool> f)
        {
            try
            {
                return f();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return true;
            }
        }

        static void Dispatch(Action a)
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

        static void SetKey(KeyCode k, bool down)
        {
            if (Input.s_held.Contains(k) == down)
            {
                return;
            }
            Input.SetKey(k, down);
            Dispatch(() => KeyChanged?.Invoke(k, down));
        }

        // "Z", "Ctrl+Z", "Ctrl+Shift+Z", "Return", "a", "5" (Alpha5).
        static bool ParseKeys(string text, out List<KeyCode> keys)
        {
            keys = new List<KeyCode>();
            foreach (string raw in text.Split('+'))
            {
                string part = raw.Trim();
                KeyCode k;
                switch (part.ToLowerInvariant())
                {
                    case "ctrl":
                    case "control":
                        k = KeyCode.LeftControl;
                        break;
                    case "shift":
                        k = KeyCode.LeftShift;
                        break;
                    case "alt":
                        k = KeyCode.LeftAlt;
                        break;
                    case "cmd":
                    case "command":
                        k = KeyCode.LeftCommand;
                        break;
                    case "enter":
                        k = KeyCode.Return;
                        break;
                    case "esc":
                        k = KeyCode.Escape;
                        break;
                    default:
                        if (part.Length == 1 && char.IsDigit(part[0]))
                        {
                            k = KeyCode.Alpha0 + (part[0] - '0');
                        }
                        else if (part.Length == 0 || char.IsDigit(part[0]) || !Enum.TryParse(part, true, out k))
                        {
                            return Fail("key: unknown key '" + part + "'");
                        }
                        break;
                }
                keys.Add(k);
            }
            return keys.Count > 0;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }

        // The first word of s, or a "quoted phrase"; s keeps the rest.
        static string NextToken(ref string s)
        {
            s = s.TrimStart();
            int end;
            string token;
            if (s.StartsWith("\""))
            {
                end = s.IndexOf('"', 1);
                if (end < 0)
                {
                    end = s.Length;
                }
                token = s.Substring(1, end - 1);
                end = Math.Min(end + 1, s.Length);
            }
            else
            {
                end = s.IndexOf(' ');
                if (end < 0)
                {
                    end = s.Length;
                }
                token = s.Substring(0, end);
            }
            s = s.Substring(end).TrimStart();
            return token;
        }

        // `scene`: every active GameObject: path [components, a disabled one marked (off)] world position, rotation (euler), scale.
        static void PrintScene()
        {
            var sb = new StringBuilder();
            foreach (SceneData scene in SceneData.All)
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    PrintTree(root.transform, "", sb);
                }
            }
            lock (s_outLock)
            {
                Out.Write(sb.ToString());
            }
        }

        static void PrintTree(Transform t, string prefix, StringBuilder sb)
        {
            GameObject go = t.gameObject;
            if (!go.m_activeSelf)
            {
                return;
            }
            string path = prefix + go.name;
            var names = new List<string>();
            foreach (Component c in go.m_components)
            {
                if (c.GetType() != typeof(Transform))
                {
                    bool off = c is Behaviour b ? !b.enabled : c is Renderer r ? !r.enabled : c is Collider k && !k.enabled;
                    names.Add(off ? c.GetType().Name + " (off)" : c.GetType().Name);
                }
            }
            sb.Append(path).Append(" [").Append(string.Join(", ", names)).Append("] pos=").Append(Vec(t.position))
                .Append(" rot=").Append(Vec(t.eulerAngles)).Append(" scale=").Append(Vec(t.lossyScale)).Append('\n');
            foreach (Transform child in t.m_children.ToArray())
            {
                PrintTree(child, path + "/", sb);
            }
        }

        static string Vec(Vector3 v) => "(" + Num(v.x) + ", " + Num(v.y) + ", " + Num(v.z) + ")";

        static string Num(float f) => (Math.Round((double)f, 2) + 0.0).ToString("0.00", CultureInfo.InvariantCulture);
    }

    // async/await continuations posted here run on the main thread at the start of the next frame.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly object m_lock = new object();
        List<(SendOrPostCallback callback, object state)> m_queue = new List<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_lock)
            {
                m_queue.Add((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s =>
            {
                try
                {
                    d(s);
                }
                finally
                {
                    done.Set();
                }
            }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void RunPending()
        {
            List<(SendOrPostCallback callback, object state)> batch;
            lock (m_lock)
            {
                if (m_queue.Count == 0)
                {
                    return;
                }
                batch = m_queue;
                m_queue = new List<(SendOrPostCallback, object)>();
            }
            foreach ((SendOrPostCallback callback, object state) in batch)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (m_lock)
            {
                m_queue.Clear();
            }
        }
    }
}
