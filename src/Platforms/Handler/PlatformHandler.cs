/*
 * Defines the per-platform service surface: every member is virtual with a neutral default (no-op,
 * null or false), so a subclass overrides only what its platform supports. Callers therefore have
 * to cope with null from LoadSettings and LoadProgress and with false from every query.
 */
using Gameplay;
using Platforms.Achievements;
using Platforms.Persistency;
using Platforms.Settings;
using Rewired;
using TMPro;
using UnityEngine;

namespace Platforms.Handler
{
    public abstract class PlatformHandler
    {
        /// <summary>
        /// Init, Update and Release are empty hooks; the subclasses shown call base.Init before
        /// their own setup.
        /// </summary>
        public virtual void Init() { }
        
        public virtual void Release() {} 
        
        public virtual void Update() {}
        
        public virtual SettingsData LoadSettings()
        {
            return null;
        }

        public virtual void SaveSettings(SettingsData activeSettings){}
        
        public virtual PersistentGameData LoadProgress()
        {
            return null;
        }

        public virtual void SaveProgress(PersistentGameData activeSettings){}
        
        public virtual void LoadGame(int saveSlot, GameData game){}
        
        public virtual void SaveGame(int saveSlot, GameData game){}
        
        public virtual bool HasSave(int saveSlot)
        {
            return false;
        }
        
        public virtual bool RunsOnSteamdeck()
        {
            return false;
        }

        public virtual void DeleteSave(int saveSlot){}

        public virtual bool IsDlcInstalled(EDlcType dlc)
        {
            return false;
        }

        public virtual bool IsGamepadTextInputOpen()
        {
            return false;
        }

        /// <summary>
        /// By default no text input is shown and the field is left untouched.
        /// </summary>
        public virtual bool ShowGamepadTextInput(TMP_InputField inputfield, string description, bool clearTextInField = true)
        {
            return false;
        }

        /// <summary>
        /// Reports false, and nothing is recorded.
        /// </summary>
        public virtual bool UnlockAchievement(EAchievement achievement)
        {
            return false;
        }

        public virtual void OnCharacterSelectionChanged()
        {
            
        }

        /// <summary>
        /// Defaults to false without any lookup.
        /// </summary>
        public virtual bool IsPlayerFollowingSteamGroup(ulong steamGroupID)
        {
            return false;
        }

        public virtual void SetStatusMessage(int mapDataFloor, string fighterName){}
    }
}
