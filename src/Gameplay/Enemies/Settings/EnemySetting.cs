/*
 * Describes one enemy type and creates its runtime data. GenerateData builds an EnemyData with
 * scaled health, a starting attack index, a shiny roll and base values, and health-decreasing
 * perks may then lower it. GetAnimation combines a skin sprite with the default or overridden
 * animation setting. CalculateSpawnProbability returns a weight for picking this enemy, and the
 * sound getters fall back to size-based sounds from the audio settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Enemies.Data;
using Gameplay.Items.Settings;
using Gameplay.Values;
using Platforms.Audio;
using static Platforms.Runtime;
using Sirenix.Serialization;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Gameplay.Enemies.Settings
{
    public class EnemySetting : ScriptableObjectGUID
    {
        public TranslationTerm Name = new TranslationTerm();
        public TranslationTerm Description = new TranslationTerm();

        public Vector3 IntentOffset;
        public Sprite MapIcon;
        
        public bool CustomSounds;
        public SoundEffectSetting HitSound;
        public SoundEffectSetting DeathSound;

        public EEnemySize EnemySize;
        
        public List<BaseValue> StartValues = new List<BaseValue>();

        /// <summary>
        /// Serialized by Odin rather than Unity. Fight indexes this list through
        /// EnemyData.CurrentAttack.
        /// </summary>
        [NonSerialized]
        [OdinSerialize]
        public List<EnemyAttack> Attacks = new List<EnemyAttack>();
        
        public Sprite DefaultSprite;
        
        public bool HasStickerSpriteOverride;
        public Sprite StickerSpriteOverride;

        public List<AnimationOverride> AnimationOverrides;

        public EnemySkin NormalSkin;
        public bool HasShinySkin;
        public EnemySkin ShinySkin;
        
        public EEnemyDifficulty Difficulty;
        
        public bool CustomCoinReward;
        public int CoinReward;

        public bool ShowInCompendium;

        public int BaseHealth;
        public int BaseLevel;

        /// <summary>
        /// These control what Fight does after the last attack: OnlyExecuteOnce sets the index to
        /// -1, otherwise it jumps to LoopPoint capped at the last attack. HasRandomStartPoint makes
        /// GenerateData start at a random attack.
        /// </summary>
        public bool OnlyExecuteOnce;
        public int LoopPoint;
        public bool HasRandomStartPoint;

        /// <summary>
        /// The shiny skin is used only when shiny is requested and HasShinySkin is set. The
        /// configured defaults supply the setting, and the first matching AnimationOverrides entry
        /// replaces it. First throws if the defaults have no entry for the type.
        /// </summary>
        public CharacterAnimation GetAnimation(EAnimation type, bool shiny = false)
        {
            Sprite sprite = NormalSkin.GetSprite(type);

            if (shiny && HasShinySkin)
            {
                sprite = ShinySkin.GetSprite(type);
            }

            // Try get default animation values
            CharacterAnimationSetting animSetting = Configuration.DefaultEnemyAnimations.First(a => a.Animation == type).Override;
            
            // Apply overrides
            if (AnimationOverrides != null)
            {
                AnimationOverride aOverride = AnimationOverrides.FirstOrDefault(a => a.Animation == type);

                if (aOverride != null)
                {
                    animSetting = aOverride.Override;
                }
            }
            
            CharacterAnimation anim = new CharacterAnimation()
            {
                EnemySprite = sprite,
                AnimationSetting = animSetting
            };

            return anim;
        }

        public bool IsBoss
        {
            get { return Difficulty == EEnemyDifficulty.EasyBoss || Difficulty == EEnemyDifficulty.MediumBoss || Difficulty == EEnemyDifficulty.HardBoss; }
        }
        
        public EnemyData GenerateData(System.Random rnd)
        {
            // Apply enemy difficulty into hp and values
            float healthMultiplier = Game.Instance.CalculateEnemyHealthScaleMultiplier(this);
            // Example: BaseHealth 40 with a multiplier of 1.5 gives 60 for both Health and
            // MaxHealth; the value is not rounded.
            float finalHp = BaseHealth * healthMultiplier;
            
            var data = new EnemyData
            {
                Setting = this,
                Health = finalHp,
                MaxHealth = finalHp,
                CurrentAttack = 0,
                Strength = 0
            };

            if (HasRandomStartPoint)
            {
                // The int overload of Random.Range excludes the maximum, so any index from 0 to
                // Count-1 can come up. This draw uses Unity's global generator, not rnd.
                data.CurrentAttack = Random.Range(0, Attacks.Count);
            }

            if (HasShinySkin)
            {
                // With zero recorded encounters the chance is 0. rnd.Next(0, 100) returns 0..99,
                // so a probability of 5 succeeds on 0..4, and 100 always succeeds.
                int encounters = ProgressData.GetEncounters(this);
                
                // 5% base chance
                int probability = encounters <= 0 ? 0 : 5;
            
                if (!ProgressData.IsShinyUnlocked(this))
                {
                    // Guarantee that shiny appears after 20 encounters
                    if (encounters >= 20)
                    {
                        probability = 100;
                    }
                }

                if (rnd.Next(0, 100) < probability)
                {
                    data.IsShiny = true;       
                }
            }
            else
            {
                data.IsShiny = false;
            }
            
            data.InitBaseValues(StartValues);
            
            // Each perk removes its percentage of the health left after the previous perks, so
            // they compound. Example: 100 HP with 10% and 20% perks gives 90 and then 72, not 70.
            // Both Health and MaxHealth are overwritten.
            if (Game.HasSpecialPerk(ESpecialPerkEffect.DecreaseEnemyHp))
            {
                double finalHpResult = finalHp;
            
                foreach (SpecialPerkEffectData spe in Game.GetAllSpecialPerks(ESpecialPerkEffect.DecreaseEnemyHp))
                {
                    finalHpResult -= (finalHpResult / 100) * spe.Effect.EnemyHpDecreasePercentage.GetValue(Game.Instance.Data.Fighter, spe.BaseValues);
                }

                data.MaxHealth = finalHpResult;
                data.Health = finalHpResult;
            }

            return data;
        }

        /// <summary>
        /// Values above 1 show this is a weight, not a 0..1 chance. In a boss fight it is 0 if the
        /// boss is already on this floor, 100 if it was never visited, and otherwise 10 divided by
        /// visits. In a normal fight it is 2 if the enemy is already in the room, otherwise 1
        /// halved per earlier fight on this floor (two fights give 0.25). Bosses are matched by
        /// PersistentId, normal enemies by reference.
        /// </summary>
        public float CalculateSpawnProbability(bool isBossFight, List<string> alreadyVisitedBosses, List<string> bossesOnSameFloor, List<EnemySetting> enemiesThisRoom, List<EnemySetting> enemiesThisFloor)
        {
            if (isBossFight)
            {
                if (bossesOnSameFloor.Contains(PersistentId))
                {
                    return 0;
                }
                
                int visited = alreadyVisitedBosses.Count(p => p == PersistentId);
                
                if (visited > 0)
                {
                    return 10f / visited;
                }

                return 100;
            }

            if (enemiesThisRoom.Any(e => e == this))
            {
                return 2;
            }
            
            int visitedFight = enemiesThisFloor.Count(p => p == this);
            
            if (visitedFight >= 1)
            {
                return Mathf.Pow(0.5f, visitedFight);
            }
            
            return 1;
        }

        /// <summary>
        /// With CustomSounds, HitSound is returned as set. Otherwise the size picks a shared sound,
        /// and a size not listed returns null. GetDeathSound follows the same rule.
        /// </summary>
        public SoundEffectSetting GetHitSound()
        {
            if (CustomSounds)
            {
                return HitSound;
            }
            
            switch (EnemySize)
            {
                case EEnemySize.Small:
                    return Configuration.AudioSettings.SmallEnemyHitSound;
                
                case EEnemySize.Medium:
                    return Configuration.AudioSettings.MediumEnemyHitSound;
                
                case EEnemySize.Large:
                    return Configuration.AudioSettings.LargeEnemyHitSound;
            }

            return null;
        }

        public SoundEffectSetting GetDeathSound()
        {
            if (CustomSounds)
            {
                return DeathSound;
            }
            
            switch (EnemySize)
            {
                case EEnemySize.Small:
                    return Configuration.AudioSettings.SmallEnemyDeadSound;
                
                case EEnemySize.Medium:
                    return Configuration.AudioSettings.MediumEnemyDeadSound;
                
                case EEnemySize.Large:
                    return Configuration.AudioSettings.LargeEnemyDeadSound;
            }

            return null;
        }
    }
}
