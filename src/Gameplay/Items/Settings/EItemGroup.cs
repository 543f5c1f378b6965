/*
 * Names item groups: None by default, or Fluff.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    public enum EItemGroup
    {
        None,
        Fluff
    }
}
