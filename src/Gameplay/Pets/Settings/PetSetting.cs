/*
 * Serialized definition of a pet type: its names, sounds, skins, starting base values, health
 * formula, abilities and behaviour flags. GenerateData creates PetData at 1 health and 0 strength,
 * fills its base values from StartValues, then evaluates BaseHealth against those values.
 * GetDescription fills the translated description with either a pet's current base values or the
 * starting ones.
 */
using System;
using System.Collections.Generic;
using Gameplay.Abilities;
using Gameplay.Items.Settings;
using Gameplay.Pets.Data;
using Gameplay.Values;
using Platforms.Audio;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Gameplay.Pets.Settings
{
    public class PetSetting : ScriptableObjectGUID
    {
        public TranslationTerm Name;
        public TranslationTerm Description;
        public SoundEffectSetting AttackSound;
        public SoundEffectSetting HitSound;
        public SoundEffectSetting AppearSound;
        public Color TextColor;
        public PetSkinSetting DefaultSkin;
        public bool HasRandomSkin;
        public List<PetSkinSetting> RandomSkins;
        public List<BaseValue> StartValues = new();
        
        public CalculatedValue BaseHealth;

        /// <summary>
        /// Unity's serializer skips these lists because of NonSerialized; Odin serializes them
        /// instead.
        /// </summary>
        [NonSerialized,OdinSerialize] public List<PerkAbilityTrigger> PetAbilities = new();
        [NonSerialized,OdinSerialize] public List<SpecialPerkEffect> PetPerkEffects = new();
        public EffectTarget ItemsToBeConsumed = new();
        
        public bool ConsumeItems;
        public bool SynchronizeStrengthWithPlayer;
        public bool MirrorAllAbilities;
        public bool CannotBeTargetedByEnemies;

        public PetData GenerateData()
        {
            var data = new PetData
            {
                Setting = this,
                MaxHealth = 1,
                Health = 1,
                Strength = 0
            };
            data.InitBaseValues(StartValues);
            // BaseHealth is evaluated only after InitBaseValues because it reads data.BaseValues;
            // health then starts full.
            data.MaxHealth = BaseHealth.GetValue(data, data.BaseValues);
            data.Health = data.MaxHealth;
            return data;
        }
        
        public string GetName()
        {
            return Name.ToString();
        }
        /// <summary>
        /// With data, the pet's current base values are applied to the description; without it, the
        /// setting's StartValues are used.
        /// </summary>
        public string GetDescription(PetData data = null)
        {
            var result = Description.ToString();
            if (data != null)
            {
                LocaHelper.ApplyBaseValueParameters(ref result, data.BaseValues);
            }
            else
            {
                LocaHelper.ApplyBaseValueParameters(ref result, StartValues);
            }
            
            return result;
        }
    }
}
