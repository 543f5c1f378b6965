/*
 * Asset describing one difficulty modifier. Its Type decides which single value
 * DifficultyData.Init reads from it, and the remaining fields are ignored for that modifier.
 */
using System;
using System.Collections.Generic;
using Gameplay.Items.Settings;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Gameplay.Difficulty
{
    [System.Serializable]
    public class DifficultyModifierSetting : ScriptableObjectGUID
    {
        public TranslationTerm Description;
        public EDifficultyModifierType Type;
        public float EnemyDamageIncrease = 0;
        public float PlayerHealthDecrease = 0;
        public float EnemyHealthIncrease = 0;
        public List<StartItem> StarterItems;
        public float UpgradeCostIncrease = 0;
        public float RecycleCostIncrease = 0;
        public float RerollCostIncrease = 0;
        public float TransmuteCostIncrease = 0;
        public float HealingReduction = 0;
        public float GambleCostIncrease = 0;
        public float RemovePercentage = 0;
        public int Cooldown = 0;
        public float BossHealthIncrease = 0f;
        /// <summary>
        /// NonSerialized keeps Unity's serializer off this list, while OdinSerialize has Odin's
        /// serializer store it instead.
        /// </summary>
        [NonSerialized]
        [OdinSerialize]
        public List<PerkAbilityTrigger> Abilities = new();


    }
}
