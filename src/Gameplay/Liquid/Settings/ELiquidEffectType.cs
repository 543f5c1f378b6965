/*
 * What a liquid does to items: nothing, apply an item effect, or replace items.
 */
using System;

namespace Gameplay.Liquid.Settings
{
    [Serializable]
    public enum ELiquidEffectType
    {
        None,
        ApplyItemEffect,
        ReplaceItems
    }
}
