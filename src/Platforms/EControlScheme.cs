/*
 * The input method in use: mouse, keyboard or gamepad.
 */
using System;

namespace Platforms
{
    [Serializable]
    public enum EControlScheme
    {
        Mouse,
        Keyboard,
        Gamepad
    }
}
