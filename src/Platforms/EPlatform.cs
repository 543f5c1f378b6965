/*
 * Platforms the game can identify, with Unknown as 0; Android is fixed at 5, so no member has the
 * value 4.
 */
using System;

namespace Platforms
{
    [Serializable]
    public enum EPlatform
    {
        Unknown,
        Windows,
        Mac,
        Linux,
        Android = 5
    }
}
