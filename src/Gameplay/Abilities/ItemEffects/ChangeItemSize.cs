/*
 * Item modification that carries only a calculated Size, defaulting to a Number.
 */
using System;
using Gameplay.Values;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class ChangeItemSize : Modification
    {
        public CalculatedValue Size = new Number();
    }
}
