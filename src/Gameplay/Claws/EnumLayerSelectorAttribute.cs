using System;

namespace Gameplay.Claws
{
    /// <summary>
    /// Inspector hint: the int field holds a single layer index, shown as a layer picker.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumLayerSelectorAttribute : Attribute
    {
    }
}
