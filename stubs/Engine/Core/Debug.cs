// Stand-in for Unity's UnityEngine.Debug: writes to Player.Out ("[Warning] ", "[Error] " marks), raises Application.logMessageReceived.
using System;
using System.Globalization;

namespace UnityEngine
{
    public partial class Debug
    {
        public static bool developerConsoleEnabled { get; set; }

        public static bool developerConsoleVisible { get; set; }

        /// <summary>
        /// Fixed at true here; Unity gives true only in the editor or a development build, and
        /// false in a release player.
        /// </summary>
        public static bool isDebugBuild => true;

        static string Text(object message) => message == null ? "Null" : message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString();

        static void Write(LogType type, string text)
        {
            string prefix = type == LogType.Warning ? "[Warning] " : type == LogType.Log ? "" : "[Error] ";
            StandIn.Player.WriteLine(prefix + text);
            try
            {
                // The handler's stack-trace argument is always empty here, whereas Unity passes
                // the captured stack trace.
                Application.RaiseLog(text, "", type);
            }
            catch (Exception)
            {
                // a failing log handler must not break the caller
            }
        }

        public static void Log(object message) => Write(LogType.Log, Text(message));

        /// <summary>
        /// Every overload taking a context ignores it here; Unity uses it to select that object
        /// when the console entry is clicked.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, Text(message));

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, Text(message));

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, Text(message));

        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));

        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));

        public static void LogError(object message) => Write(LogType.Error, Text(message));

        public static void LogError(object message, Object context) => Write(LogType.Error, Text(message));

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, Describe(exception));

        // The exception with its stack, less the engine's own reflection frames.
        static string Describe(Exception e)
        {
            if (e == null)
            {
                return "Null";
            }
            var sb = new System.Text.StringBuilder();
            foreach (string line in e.ToString().Split('\n'))
            {
                string l = line.TrimStart();
                if (!l.StartsWith("at System.Reflection.") && !l.StartsWith("at InvokeStub_") && !l.StartsWith("at UnityEngine.CoreLoop.")
                    && !l.StartsWith("at UnityEngine.Coroutine."))
                {
                    sb.Append(sb.Length > 0 ? "\n" : "").Append(line.TrimEnd('\r'));
                }
            }
            return sb.ToString();
        }

        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed: " + Text(message));
            }
        }

        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed: " + string.Format(format, args));
            }
        }

        /// <summary>
        /// The Draw methods and Break do nothing here; Unity draws the line in the Scene view, and
        /// Break pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }

        public static void DrawRay(Vector3 start, Vector3 dir) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }

        public static void Break() { }
    }
}
