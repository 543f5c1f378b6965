/*
 * Adjusts an integer lucky chance by a computed amount, added or, with Multiply, multiplied. The
 * result is cast back to int, which truncates: chance 10 with amount 1.25 gives 11 added or 12
 * multiplied.
 */
using System;
using System.Collections.Generic;
using Gameplay.Combatants;
using Gameplay.Values;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class IncreaseLuckyChance : Modification
    {
        public CalculatedValue Amount = new Number();
        public bool Multiply;

        public int CalculateLuckyChance(int chance, CombatantData combatant, List<BaseValue> baseValues)
        {
            var amount = Amount.GetValue(combatant, baseValues);

            return (int)(Multiply == false ? chance + amount : chance * amount);
        }
    }
}
