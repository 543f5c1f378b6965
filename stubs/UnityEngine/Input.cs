// Stand-in for the engine's legacy Input and KeyCode (UnityEngine): key and mouse state set by the player program.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> _changedFrame = new Dictionary<KeyCode, int>();

        /// <summary>Stand-in: the pointer stays at (0, 0).</summary>
        public static Vector3 mousePosition { get; }

        /// <summary>Stand-in: the player program presses or releases a key (Mouse0.. for mouse buttons).</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down ? _down.Add(key) : _down.Remove(key))
            {
                _changedFrame[key] = Time.frameCount;
            }
        }

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key) && ChangedNow(key);

        /// <summary>Released this frame (buttons 0..6 are KeyCode.Mouse0..Mouse6).</summary>
        public static bool GetMouseButtonUp(int button) => !_down.Contains(KeyCode.Mouse0 + button) && ChangedNow(KeyCode.Mouse0 + button);

        private static bool ChangedNow(KeyCode key) => _changedFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }
}
