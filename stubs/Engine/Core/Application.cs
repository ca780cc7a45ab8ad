// Stand-in for Unity's UnityEngine.Application (paths from settings, Quit ends the player, OpenURL only logs).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        // STANDIN_DATA, else ~/.config/unity3d/app; created when asked for.
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("STANDIN_DATA");
                if (string.IsNullOrEmpty(p))
                {
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "app");
                }
                p = Path.GetFullPath(p);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string temporaryCachePath
        {
            get
            {
                string p = Path.Combine(Path.GetTempPath(), "standin-cache");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isBatchMode => false;

        public static bool isMobilePlatform => false;

        public static bool isFocused => true;

        /// <summary>
        /// This is fixed to LinuxPlayer whatever the host, and isEditor, isBatchMode and
        /// isMobilePlatform above are fixed values too. Unity reports the environment the player is
        /// actually running in.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        // The network here is the stand-in server: reachable while STANDIN_SERVER accepts a connection (checked at most once a second).
        public static NetworkReachability internetReachability
        {
            get
            {
                double now = Time.realtimeSinceStartupAsDouble;
                string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
                if (now - s_reachabilityCheckedAt >= 1.0 || now < s_reachabilityCheckedAt || server != s_reachabilityServer)
                {
                    s_reachabilityCheckedAt = now;
                    s_reachabilityServer = server;
                    s_reachability = ServerAcceptsConnection() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                }
                return s_reachability;
            }
        }

        static double s_reachabilityCheckedAt = double.NegativeInfinity;
        static NetworkReachability s_reachability;
        static string s_reachabilityServer;

        static bool ServerAcceptsConnection()
        {
            string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
            if (string.IsNullOrWhiteSpace(server) || !Uri.TryCreate(server.Contains("://") ? server.Trim() : "http://" + server.Trim(), UriKind.Absolute, out Uri uri))
            {
                return false;
            }
            try
            {
                using var client = new System.Net.Sockets.TcpClient();
                return client.ConnectAsync(uri.Host, uri.Port).Wait(500) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// These strings are fixed here. Unity returns the values from the project's Player
        /// Settings and the version of the engine that built the player.
        /// </summary>
        public static string version => "1.0";

        public static string unityVersion => "2022.3.0f1";

        public static string productName => "app";

        public static string companyName => "DefaultCompany";

        public static string identifier => "com.DefaultCompany.app";

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; } = true;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit() => StandIn.Player.RequestQuit();

        /// <summary>
        /// The exit code is dropped, so this behaves exactly like Quit(). Unity passes exitCode on
        /// as the process exit status.
        /// </summary>
        public static void Quit(int exitCode) => StandIn.Player.RequestQuit();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void RaiseQuitting() => quitting?.Invoke();
    }
}
