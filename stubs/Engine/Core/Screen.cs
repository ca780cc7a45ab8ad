// Stand-in for Unity's UnityEngine.Screen, Resolution, RefreshRate and Cursor (a fixed-size screen, 1920x1080 unless STANDIN_SCREEN="WxH").
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public struct RefreshRate : IEquatable<RefreshRate>, IComparable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;

        public bool Equals(RefreshRate other) => value == other.value;

        public int CompareTo(RefreshRate other) => value.CompareTo(other.value);

        public override string ToString() => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }

        [Obsolete("Use refreshRateRatio")]
        public int refreshRate
        {
            get => (int)Math.Round(refreshRateRatio.value);
            set => refreshRateRatio = new RefreshRate { numerator = (uint)value, denominator = 1 };
        }

        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio + "Hz";
    }

    public partial class Screen
    {
        static int s_width, s_height;

        static void Init()
        {
            if (s_width > 0)
            {
                return;
            }
            s_width = 1920;
            s_height = 1080;
            string env = Environment.GetEnvironmentVariable("STANDIN_SCREEN");
            if (!string.IsNullOrEmpty(env))
            {
                string[] p = env.ToLowerInvariant().Split('x');
                if (p.Length == 2 && int.TryParse(p[0], out int w) && int.TryParse(p[1], out int h) && w > 0 && h > 0)
                {
                    s_width = w;
                    s_height = h;
                }
            }
        }

        public static int width
        {
            get
            {
                Init();
                return s_width;
            }
        }

        public static int height
        {
            get
            {
                Init();
                return s_height;
            }
        }

        public static float dpi => 96f;

        public static bool fullScreen { get; set; } = true;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; }

        public static Rect safeArea => new Rect(0, 0, width, height);

        static RefreshRate Hz60 => new RefreshRate { numerator = 60, denominator = 1 };

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = Hz60 };

        public static Resolution[] resolutions
        {
            get
            {
                var list = new List<Resolution>();
                foreach ((int w, int h) in new[] { (1280, 720), (1366, 768), (1600, 900), (1920, 1080), (2560, 1440), (3840, 2160) })
                {
                    if (w <= Math.Max(width, 1920) && h <= Math.Max(height, 1080) && !(w == width && h == height))
                    {
                        list.Add(new Resolution { width = w, height = h, refreshRateRatio = Hz60 });
                    }
                }
                list.Add(currentResolution);
                list.Sort((a, b) => (a.width * 10000 + a.height).CompareTo(b.width * 10000 + b.height));
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
            => SetResolution(width, height, fullscreenMode, Hz60);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }
            Init();
            s_width = width;
            s_height = height;
            fullScreenMode = fullscreenMode;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }

        internal static void Reset()
        {
            s_width = 0;
            fullScreenMode = FullScreenMode.FullScreenWindow;
            fullScreen = true;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public enum CursorMode { Auto, ForceSoftware }

    public partial class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        // The last cursor set (tests may look at it).
        internal static Texture2D s_texture;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_texture = texture;
        }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
            s_texture = null;
        }
    }
}
