// Stand-in for Unity's UnityEngine.SceneManagement: one active scene plus DontDestroyOnLoad; loading a scene resets to an empty scene of that name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        static int s_nextHandle;
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static SceneData Active = Create("Main", 0);
        internal static readonly SceneData DontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, handle = ++s_nextHandle };
        static (string name, int index, AsyncOperation op)? s_pending;

        internal readonly List<GameObject> roots = new List<GameObject>();
        internal string name;
        internal int buildIndex;
        internal int handle;

        internal Scene Handle => new Scene(handle);

        // Loaded scenes first, then DontDestroyOnLoad.
        internal static IEnumerable<SceneData> All
        {
            get
            {
                foreach (SceneData s in Loaded.ToArray())
                {
                    yield return s;
                }
                yield return DontDestroy;
            }
        }

        internal static SceneData Find(int handle)
        {
            if (DontDestroy.handle == handle)
            {
                return DontDestroy;
            }
            return Loaded.Find(s => s.handle == handle);
        }

        static SceneData Create(string name, int buildIndex)
        {
            var s = new SceneData { name = name, buildIndex = buildIndex, handle = ++s_nextHandle };
            Loaded.Add(s);
            return s;
        }

        internal static AsyncOperation RequestLoad(string name, int index)
        {
            var op = new AsyncOperation();
            s_pending = (name, index, op);
            return op;
        }

        // At the end of the frame in which LoadScene was called.
        internal static void ProcessPendingLoad()
        {
            if (s_pending == null)
            {
                return;
            }
            (string name, int index, AsyncOperation op) = s_pending.Value;
            s_pending = null;
            SceneData old = Active;
            foreach (SceneData s in Loaded.ToArray())
            {
                foreach (GameObject root in s.roots.ToArray())
                {
                    CoreLoop.DestroyNow(root);
                }
                Loaded.Remove(s);
            }
            Active = Create(name, index);
            Time.s_levelLoadTime = Time.s_time;
            SceneManager.Raise(old.Handle, Active.Handle);
            op.SetDone();
        }

        // Player.Reset: one empty "Main" scene.
        internal static void Reset()
        {
            s_pending = null;
            Loaded.Clear();
            DontDestroy.roots.Clear();
            Active = Create("Main", 0);
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        SceneData Data => SceneData.Find(m_Handle);

        public int handle => m_Handle;

        public string name => Data?.name;

        public string path => Data == null ? "" : "Assets/Scenes/" + Data.name + ".unity";

        public int buildIndex => Data?.buildIndex ?? -1;

        public bool isLoaded => Data != null;

        public bool isDirty => false;

        public int rootCount => Data?.roots.Count ?? 0;

        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects() => Data?.roots.ToArray() ?? Array.Empty<GameObject>();

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;

        public override bool Equals(object obj) => obj is Scene s && Equals(s);

        public override int GetHashCode() => m_Handle;

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;

        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public partial class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => SceneData.Loaded.Count;

        public static int sceneCountInBuildSettings => 1;

        public static Scene GetActiveScene() => SceneData.Active.Handle;

        public static bool SetActiveScene(Scene scene)
        {
            SceneData s = SceneData.Loaded.Find(d => d.handle == scene.handle);
            if (s == null)
            {
                return false;
            }
            SceneData.Active = s;
            return true;
        }

        public static Scene GetSceneAt(int index) => SceneData.Loaded[index].Handle;

        public static Scene GetSceneByName(string name) => SceneData.Loaded.Find(d => d.name == name)?.Handle ?? default;

        public static Scene GetSceneByBuildIndex(int buildIndex) => SceneData.Loaded.Find(d => d.buildIndex == buildIndex)?.Handle ?? default;

        static string NameOf(int index) => index == 0 ? "Main" : "Scene" + index;

        static int IndexOf(string name) => name == "Main" ? 0 : -1;

        public static void LoadScene(string sceneName) => SceneData.RequestLoad(sceneName, IndexOf(sceneName));

        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName);

        public static void LoadScene(int sceneBuildIndex) => SceneData.RequestLoad(NameOf(sceneBuildIndex), sceneBuildIndex);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName) => SceneData.RequestLoad(sceneName, IndexOf(sceneName));

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => SceneData.RequestLoad(NameOf(sceneBuildIndex), sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex);

        internal static void Raise(Scene old, Scene now)
        {
            try
            {
                sceneUnloaded?.Invoke(old);
                activeSceneChanged?.Invoke(old, now);
                sceneLoaded?.Invoke(now, LoadSceneMode.Single);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
