// Stand-in for the engine's Application, Screen, QualitySettings, Cursor and UnityEngine.Device (UnityEngine): player settings kept as state.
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
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class Application
    {
        internal static string _persistentDataPath;

        /// <summary>Stand-in flag: Quit ran (OnApplicationQuit sent); the player program ends.</summary>
        public static bool HasQuit { get; internal set; }

        /// <summary>From the setting GAME_DATA_DIR (default ./userdata), absolute, created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    _persistentDataPath = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "userdata" : dir);
                    Directory.CreateDirectory(_persistentDataPath);
                }
                return _persistentDataPath;
            }
        }

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>The game's version: GAME_VERSION if set, else 1.0.0.</summary>
        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("GAME_VERSION");
                return string.IsNullOrEmpty(v) ? "1.0.0" : v;
            }
        }

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL " + url);
        }

        /// <summary>Sends OnApplicationQuit to every behaviour and sets HasQuit.</summary>
        public static void Quit()
        {
            if (!HasQuit)
            {
                Lifecycle.Quit();
                HasQuit = true;
            }
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        internal void Complete()
        {
            isDone = true;
        }
    }
}

namespace UnityEngine.Device
{
    /// <summary>The simulator-aware view of Application; the game names it but uses none of its members.</summary>
    public static class Application
    {
    }

    public static class Screen
    {
        public static int width => UnityEngine.Screen.width;
        public static int height => UnityEngine.Screen.height;
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>The engine's social-platform API; the game names the namespace but uses nothing from it.</summary>
    public interface ISocialPlatform
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>The engine's assertion namespace; the game names it but uses nothing from it.</summary>
    internal static class Placeholder
    {
    }
}

namespace UnityEngine.Scripting
{
    /// <summary>The engine's scripting-attribute namespace; the game names it but uses nothing from it.</summary>
    internal static class Placeholder
    {
    }
}
