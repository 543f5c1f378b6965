// Stand-in for the engine's Debug (UnityEngine): log lines to stderr prefixed by level.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", Trim(exception));

        /// <summary>The exception without the stand-in's reflection frames that called the game's method.</summary>
        private static string Trim(Exception exception)
        {
            return string.Join("\n", exception.ToString().Split('\n')
                .Where(line => !line.Contains("at System.Reflection.") && !line.Contains("at InvokeStub_")));
        }

        private static void Write(string level, object message)
        {
            Console.Error.WriteLine($"[{level}] {message}");
        }
    }
}
