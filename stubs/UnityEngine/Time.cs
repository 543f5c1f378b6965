// Stand-in for the engine's Time (UnityEngine): simulated clock advanced by EngineLoop; nothing sleeps.
namespace UnityEngine
{
    public static class Time
    {
        internal static bool _inFixedStep;
        internal static float _deltaTime;
        internal static float _fixedTime;
        internal static float _time;

        /// <summary>Game time of the current frame (scaled).</summary>
        public static float time => _inFixedStep ? _fixedTime : _time;
        public static float deltaTime => _inFixedStep ? fixedDeltaTime : _deltaTime;
        public static float smoothDeltaTime => _deltaTime;
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static double realtimeSinceStartupAsDouble { get; internal set; }
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
    }
}
