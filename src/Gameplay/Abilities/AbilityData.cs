/*
 * Groups everything one ability use can read into a single mutable object: the source, target,
 * attacker and status-effect combatants, the current status effect and item, base values, item
 * effect modifications, a random generator, a multiplier, and the enemy and friend lists.
 */
using System;
using System.Collections.Generic;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Combatants;
using Gameplay.Items.Data;
using Gameplay.Values;
using Random = System.Random;

namespace Gameplay.Abilities
{
    public class AbilityData
    {
        public Combatant Source;
        public Combatant Target;
        public Combatant Attacker;
        public Combatant StatusEffectSource;
        public StatusEffectData CurrentStatusEffect;
        public List<BaseValue> BaseValues;
        public List<ItemEffectData> Modifications;
        public Random RandomGenerator;
        public double Multiplier;
        public List<Combatant> Enemies;
        public List<Combatant> Friends;
        public PickupItemData CurrentItem;
    }
}
