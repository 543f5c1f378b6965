/*
 * DLC kinds, with None as 0 and SupporterPack as 1.
 */
using System;

namespace Platforms
{
    [Serializable]
    public enum EDlcType
    {
        None,
        SupporterPack,
    }
}
