/*
 * Runtime state for one enemy, extending the shared combatant data with its setting, the index of
 * its current attack, its slot position and a shiny flag. CreateEnemy builds a scene object under
 * a spawn point and attaches an Enemy component initialised from this data. GetCurrentAttack
 * resolves the index against the setting's attack list. GetAllIntents turns that attack's visible
 * abilities into intent entries with name, description, icon and, for damage, a predicted number.
 */
using System;
using System.Collections.Generic;
using Gameplay.Abilities;
using Gameplay.Combatants;
using Gameplay.Enemies.Settings;
using static Platforms.Runtime;
using UnityEngine;
using Utils;

namespace Gameplay.Enemies.Data
{
    public class EnemyData : CombatantData
    {
        public EnemySetting Setting;
        /// <summary>
        /// Index into Setting.Attacks; values outside the list make GetCurrentAttack return null.
        /// </summary>
        public int CurrentAttack = 0;
        public int Position = 0;
        public bool IsShiny = false;

        /// <summary>
        /// The object takes the setting's asset name, sits at its parent spawn point's origin and
        /// uses the dungeon layer from Configuration.
        /// </summary>
        public Enemy CreateEnemy(Dungeon dungeon, Transform spawnPoint, int position)
        {
            GameObject gameObject = new GameObject(Setting.name);
            gameObject.transform.parent = spawnPoint;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.layer = Configuration.DungeonLayer;
            // Position is stored before Enemy.Init runs, so it is already set when Init receives
            // this data.
            Position = position;
            Enemy enemy = gameObject.AddComponent<Enemy>();
            enemy.Init(dungeon, this);
            return enemy;
        }

        public EnemyAttack GetCurrentAttack()
        {
            // Guards a negative index, a missing list and an index past the end; with three
            // attacks, CurrentAttack 3 returns null.
            if (CurrentAttack >= 0 && Setting.Attacks != null && Setting.Attacks.Count > CurrentAttack)
            {
                return Setting.Attacks[CurrentAttack];
            }

            return null;
        }

        public List<EnemyIntent> GetAllIntents()
        {
            // With no current attack the result is an empty list, not null.
            EnemyAttack attack = GetCurrentAttack();
            List<EnemyIntent> results = new List<EnemyIntent>();
            if (attack != null)
            {
                foreach (var enemyAbility in attack.EnemyAbilities)
                {
                    var ability = enemyAbility.Ability;
                    // Hidden abilities add nothing. A repeated ability adds one identical intent
                    // per repetition, so RepetitionCount 3 yields three entries and 0 or less
                    // yields none.
                    if (enemyAbility.HideIntent == false)
                    {
                        int repetitionCount = 1;
                        if (enemyAbility.Repeat)
                        {
                            repetitionCount = enemyAbility.RepetitionCount;
                        }
                        
                        for (int i = 0; i < repetitionCount; i++)
                        {
                            EnemyIntent intent = new EnemyIntent();
                            // Branches are checked in order and the first match wins, so an
                            // ability that both heals and deals damage is shown as a heal only.
                            // Anything matching no branch falls through to the buff intent.
                            if (ability.Heal != null && ability.Heal.Enabled)
                            {
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/Heal");
                                intent.Icon = Configuration.HealIntentSprite;
                            }
                            else if (ability.Damage != null && ability.Damage.Enabled)
                            {
                                // The prediction scales the base amount by the enemy attack
                                // multiplier and rounds it with Math.Round's default to-even rule.
                                // It then adds Strength plus the status-effect increase minus the
                                // decrease, unscaled, and floors the result at 0. Example: base 10
                                // at multiplier 1.25 gives 12.5, rounded to 12; Strength 2,
                                // increase 1 and decrease 5 give -2, so the shown value is 10.
                                double baseDamage = ability.Damage.DamageAmount.GetValue(this, BaseValues);
                                double increase = CalculateAttackDamageIncreaseFromStatusEffects();
                                double decrease = CalculateAttackDamageDecreaseFromStatusEffects();
                                double strengthBoost = Strength + increase - decrease;
                                baseDamage = System.Math.Round(baseDamage * Game.Instance.CalculateEnemyAttackScaleMultiplier(Setting)) + strengthBoost;
                                baseDamage = System.Math.Max(0, baseDamage);
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/Attack");
                                intent.Value = baseDamage.ToCompactNumberString();
                                intent.Icon = Configuration.AttackIntentSprite;
                            }
                            else if (ability.ApplyStatusEffect != null && ability.ApplyStatusEffect.Enabled && ability.ApplyStatusEffect.TargetFriendlies == false && ability.ApplyStatusEffect.Target != Ability.EAbilityTarget.Self)
                            {
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/Debuff");
                                intent.Icon = Configuration.DebuffIntentSprite;
                            }
                            else if ((ability.ApplyEffect != null && ability.ApplyEffect.Enabled) || (ability.ClawItems != null && ability.ClawItems.Enabled) || (ability.ReplaceItems != null && ability.ReplaceItems.Enabled) || (ability.ChangeWater != null && ability.ChangeWater.Enabled) || (ability.StealItem != null && ability.StealItem.Enabled))
                            {
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/ModifyItems");
                                intent.Icon = Configuration.ChangeItemsIntentSprite;
                            }
                            else if (ability.AddItem != null && ability.AddItem.Enabled)
                            {
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/AddItems");
                                intent.Icon = Configuration.AddItemsIntentSprite;
                            }
                            else if (ability.Block != null && ability.Block.Enabled)
                            {
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/Block");
                                intent.Icon = Configuration.BlockIntentSprite;
                            }
                            else if ((ability.SpawnPet != null && ability.SpawnPet.Enabled) || (ability.SpawnEnemy != null && ability.SpawnEnemy.Enabled))
                            {
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/Summon");
                                intent.Icon = Configuration.SummonIntentSprite;
                            }
                            else
                            {
                                intent.Name = Setting.Name.ToString();
                                intent.Description = LocaHelper.GetTranslation("Game/EnemyIntents/Buff");
                                intent.Icon = Configuration.BuffIntentSprite;
                            }
                            results.Add(intent);
                        }
                    }
                }
            }

            return results;
        }
    }
}
