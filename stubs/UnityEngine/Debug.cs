// Stand-in for the engine's Debug (UnityEngine): log lines to stderr prefixed by level.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void Log(object message, Object context) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception", exception);

        private static void Write(string level, object message)
        {
            Console.Error.WriteLine($"[{level}] {message}");
        }
    }
}
