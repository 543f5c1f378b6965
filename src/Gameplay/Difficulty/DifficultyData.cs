/*
 * Builds the combined effect of a difficulty level from a list of difficulty modifiers. Init(int)
 * selects the leading entries of Configuration.DifficultyLevels and passes them to Init(list).
 * Init(list) walks them in order and adds each modifier's value into the running total chosen by
 * its Type. It also sets the two boolean flags and appends starter items and abilities. The totals
 * are written to the public fields only after the loop.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay.Items.Settings;
using static Platforms.Runtime;
using UnityEngine;
using Utils;

namespace Gameplay.Difficulty
{
    public class DifficultyData
    {
        public float PlayerHealthDecrease;
        public float EnemyHealthIncrease;
        public float EnemyDamageIncrease;
        public float RerollCostIncrease;
        public float UpgradeCostIncrease;
        public float RecycleCostIncrease;
        public float TransmuteCostIncrease;
        public float GambleCostIncrease;
        public bool DoubleBosses;
        public bool ReducedPerkChoices;
        /// <summary>
        /// One minus the summed HealingReduction values, floored at 0; it stays 1 when no
        /// BossHealingReduction modifier is present.
        /// </summary>
        public float BossHealing;
        public float GrannyHealRemoval;
        public float BossHealthIncrease;
        public int ItemCooldown;
        public List<StartItem> StartItems;
        public List<PerkAbilityTrigger> Abilities;
        
        /// <summary>
        /// Levels are cumulative: difficultyLevel 2 takes entries 0, 1 and 2, so each level also
        /// applies every modifier before it. A negative level takes nothing and yields all
        /// defaults, and a level past the end simply takes the whole list.
        /// </summary>
        public void Init(int difficultyLevel)
        {
            List<DifficultyModifierSetting> difficultyLevels = Configuration.DifficultyLevels.Take(difficultyLevel + 1).ToList();
            Init(difficultyLevels);
        }

        /// <summary>
        /// Each modifier contributes only the field matching its Type, and its other values are
        /// ignored. Repeated types add up, so two IncreaseEnemyHealth modifiers of 0.1 give
        /// EnemyHealthIncrease 0.2.
        /// </summary>
        public void Init(List<DifficultyModifierSetting> difficultyLevels)
        {
            float playerHealthDecrease = 0;
            float enemyHealthIncrease = 0;
            float enemyDamageIncrease = 0;
            float rerollCostIncrease = 0;
            float upgradeCostIncrease = 0;
            float transmuteCostIncrease = 0;
            float gambleCostIncrease = 0;
            float recycleCostIncrease = 0;
            // Healing starts at 1 and is reduced by each BossHealingReduction modifier; reductions
            // of 0.3 and 0.5 leave 0.2.
            float healing = 1;
            float grannyHealRemoval = 0;
            float bossHealthIncrease = 0;
            int itemCooldown = 0;
            // Both lists are recreated on every call, so starter items and abilities never carry
            // over from an earlier Init.
            StartItems = new List<StartItem>();
            Abilities = new List<PerkAbilityTrigger>();
            for (int i = 0; i < difficultyLevels.Count; i++)
            {
                DifficultyModifierSetting selectedModifier = difficultyLevels[i];
                switch (selectedModifier.Type)
                {
                    case EDifficultyModifierType.DecreasePlayerHealth:
                        playerHealthDecrease += selectedModifier.PlayerHealthDecrease;
                        break;
                    case EDifficultyModifierType.IncreaseEnemyHealth:
                        enemyHealthIncrease += selectedModifier.EnemyHealthIncrease;
                        break;
                    case EDifficultyModifierType.IncreaseEnemyDamage:
                        enemyDamageIncrease += selectedModifier.EnemyDamageIncrease;
                        break;
                    case EDifficultyModifierType.IncreaseRerollCost:
                        rerollCostIncrease += selectedModifier.RerollCostIncrease;
                        break;
                    case EDifficultyModifierType.IncreaseRecycleCost:
                        recycleCostIncrease += selectedModifier.RecycleCostIncrease;
                        break;
                    case EDifficultyModifierType.IncreaseUpgradeCost:
                        upgradeCostIncrease += selectedModifier.UpgradeCostIncrease;
                        break;
                    case EDifficultyModifierType.IncreaseTransmuteCost:
                        transmuteCostIncrease += selectedModifier.TransmuteCostIncrease;
                        break;
                    case EDifficultyModifierType.BossHealingReduction:
                        healing -= selectedModifier.HealingReduction;
                        break;
                    // DoubleBosses and ReducedPerkChoices are only ever set to true here and are
                    // not reset at the start, so a reused instance keeps a flag set by an earlier
                    // call.
                    case EDifficultyModifierType.DoubleBosses:
                        DoubleBosses = true;
                        break;
                    case EDifficultyModifierType.ReducedPerkChoices:
                        ReducedPerkChoices = true;
                        break;
                    case EDifficultyModifierType.AddItemsToStarterDeck:
                        // AddRange throws ArgumentNullException if the modifier's list is null.
                        StartItems.AddRange(selectedModifier.StarterItems);
                        break;
                    case EDifficultyModifierType.ExecuteAbilities:
                        Abilities.AddRange(selectedModifier.Abilities);
                        break;
                    case EDifficultyModifierType.IncraseGambleCost:
                        gambleCostIncrease += selectedModifier.GambleCostIncrease;
                        break;
                    case EDifficultyModifierType.RemoveHealFromGranny:
                        grannyHealRemoval += selectedModifier.RemovePercentage;
                        break;
                    case EDifficultyModifierType.IncreaseBossHealth:
                        bossHealthIncrease += selectedModifier.BossHealthIncrease;
                        break;
                    case EDifficultyModifierType.ItemCooldown:
                        itemCooldown += selectedModifier.Cooldown;
                        break;
                }
            }

            ItemCooldown = itemCooldown;
            GrannyHealRemoval = grannyHealRemoval;
            PlayerHealthDecrease = playerHealthDecrease;
            EnemyHealthIncrease = enemyHealthIncrease;
            EnemyDamageIncrease = enemyDamageIncrease;
            RerollCostIncrease = rerollCostIncrease;
            RecycleCostIncrease = recycleCostIncrease;
            UpgradeCostIncrease = upgradeCostIncrease;
            TransmuteCostIncrease = transmuteCostIncrease;
            GambleCostIncrease = gambleCostIncrease;
            BossHealthIncrease = bossHealthIncrease;
            // The floor keeps BossHealing from going negative: reductions of 0.6 and 0.6 leave
            // -0.2, which becomes 0.
            BossHealing = Mathf.Max(0, healing);
        }
    }
}
