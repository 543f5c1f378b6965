/*
 * Configuration asset for a playable fighter. It produces the FighterData a run starts with and
 * the items granted as rewards.
 */
using System.Collections.Generic;
using Gameplay.Fighters.Data;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Values;
using Platforms;
using Platforms.Achievements;
using Platforms.Audio;
using Sirenix.OdinInspector;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Fighters.Settings
{
    public class FighterSetting : ScriptableObjectGUID
    {
        public TranslationTerm Name;
        public TranslationTerm Description;
        public SkinSetting DefaultSkin;
        public bool CustomSounds;
        public bool FemaleSounds;
        public SoundEffectSetting GetHitSound;
        public SoundEffectSetting DeathSound;
        public int BaseHealth;
        public PickupItemSetting FighterPerk;
        public List<EItemTag> StartTags = new List<EItemTag>();
        public List<BaseValue> StartValues = new List<BaseValue>();
        public StartConfiguration StartConfiguration;
        public bool DoNotUseForDailyChallenge;
        public PickupItemSetting RewardPaw;
        public List<PickupItemSetting> RewardItems;
        public bool IsHiddenCharacter;
        /// <summary>
        /// Odin Inspector hides this field and the achievement below unless IsHiddenCharacter is
        /// true.
        /// </summary>
        [HideIf(nameof(IsHiddenCharacter), false)]
        public UnlockCondition CharacterUnlockCondition;
        [HideIf(nameof(IsHiddenCharacter), false)]
        public EAchievement CharacterWinAchievement;

        /// <summary>
        /// Health is BaseHealth reduced by the difficulty's PlayerHealthDecrease fraction. For
        /// example, 80 with a 0.25 decrease gives 60 for both max and current health. Strength
        /// starts at 0, and base values are copied from StartValues.
        /// </summary>
        public FighterData GenerateData()
        {
            var health = BaseHealth * (1.0f - Game.Instance.Data.Difficulty.PlayerHealthDecrease);
            FighterData data = new FighterData
            {
                Setting = this,
                MaxHealth = health,
                Health = health,
                Strength = 0
            };

            data.InitBaseValues( StartValues );

            return data;
        }

        /// <summary>
        /// The reward paw always comes first, followed by one freshly generated item for each
        /// RewardItems entry. A null RewardItems list adds nothing more.
        /// </summary>
        public List<PickupItemData> GenerateRewardItems()
        {
            List<PickupItemData> result = new List<PickupItemData>();

           result.Add(RewardPaw.GenerateData());

           if (RewardItems != null)
            {
                foreach (PickupItemSetting item in RewardItems)
                {
                    result.Add(item.GenerateData());
                }
            }

            return result;
        }
    }
}
