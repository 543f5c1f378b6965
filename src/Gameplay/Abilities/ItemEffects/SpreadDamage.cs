/*
 * Modification that scales damage for area spread by a computed multiplier, so damage 20 with
 * multiplier 0.5 gives 10.
 */
using System;
using System.Collections.Generic;
using Gameplay.Combatants;
using Gameplay.Values;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class SpreadDamage : Modification
    {
        public CalculatedValue Multiplier = new Number();

        public double CalculateAOEDamage(double damage, CombatantData combatant, List<BaseValue> baseValues)
        {
            var aoeMult = Multiplier.GetValue(combatant, baseValues);
            return damage * aoeMult;
        }
    }
}
