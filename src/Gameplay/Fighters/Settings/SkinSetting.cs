/*
 * One fighter skin: its fighter, the conditions for unlocking it, its sprites and animations, and
 * the pet skins tied to it. The only logic is IsAvailable and PetSkinReference.GetSkin.
 */
using System;
using System.Collections.Generic;
using Gameplay.Enemies.Settings;
using Gameplay.Items.Settings;
using Platforms;
using static Platforms.Runtime;
using UnityEngine;
using Utils;

namespace Gameplay.Fighters.Settings
{
    public class SkinSetting : ScriptableObjectGUID
    {
        public FighterSetting Fighter;
        public PickupItemSetting SkinItem;
        public bool RequiresDLC;
        public EDlcType DLC;
        public bool IsUnlockedInGame;
        public bool RequiresCode;
        public string Code;
        
        public bool UnlockByFollowingSteamGroup;
        public ulong SteamGroupID;

        public List<PetSkinReference> PetSkins;
        
        public Sprite MapSprite;
        public Sprite BackpackSprite;
        
        public Sprite PerkSprite;
        public Sprite DefaultSprite;

        public CharacterAnimation IdleAnimation;
        public CharacterAnimation PerformAbilityAnimation;
        public CharacterAnimation AttackAnimation;
        public CharacterAnimation GetHitAnimation;
        public CharacterAnimation DeathAnimation;

        /// <summary>
        /// A DLC skin depends only on the DLC being installed and ignores IsLocked. Any other skin
        /// is available when the inherited IsLocked is false.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (RequiresDLC)
                {
                    return PlatformHandler.IsDlcInstalled(DLC);
                }

                return !IsLocked;
            }
        }
    }

    [Serializable]
    public class PetSkinReference
    {
        public Pets.Settings.PetSetting Pet;
        public Pets.Settings.PetSkinSetting PetSkin;

        public bool HasRandomSkins;
        public List<Pets.Settings.PetSkinSetting> RandomSkins;

        /// <summary>
        /// With HasRandomSkins, a skin is drawn from RandomSkins using the given rnd; otherwise the
        /// fixed PetSkin is returned.
        /// </summary>
        public Pets.Settings.PetSkinSetting GetSkin(System.Random rnd)
        {
            if (HasRandomSkins)
            {
                return RandomSkins.RandomItem(rnd);
            }

            return PetSkin;
        }
    }
}
