// Stand-in for Unity's Debug (UnityEngine): log lines go to standard output, warnings and errors with
// a prefix; exceptions as "Type: message" and the stack trace.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object gate = new object();

        /// <summary>
        /// This is always true here, whereas Unity returns true only in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        private static void Write(string prefix, object message)
        {
            lock (gate) Console.Out.WriteLine(prefix + (message ?? "Null"));
        }

        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }

        public static void LogFormat(Object context, string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write("Error: ", string.Format(format, args)); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Write("Exception: ", exception.GetType().Name + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
        }
    }
}
