/*
 * Stands in where no platform storage exists: settings come back as a new SettingsData on every
 * call, save and delete calls do nothing, and HasSave always returns false, so no slot ever shows
 * as used.
 */
using Gameplay;
using Platforms.Achievements;
using Platforms.Settings;
using Rewired;
using TMPro;
using UnityEngine;

namespace Platforms.Handler
{
    public class EmptyHandler : PlatformHandler
    {
        public override void Init()
        {
            base.Init();
        }

        public override SettingsData LoadSettings()
        {
            return new SettingsData();
        }

        public override void SaveSettings(SettingsData activeSettings) {}

        public override void SaveGame(int saveSlot, GameData game) {}

        public override void LoadGame(int saveSlot, GameData game) {}

        public override bool HasSave(int saveSlot)
        {
            return false;
        }

        public override void DeleteSave(int saveSlot) {}
        
    }
}
