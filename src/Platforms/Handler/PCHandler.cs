/*
 * Persists settings and progress as JSON and each game slot as a binary file under the app's
 * persistent data directory, using the same Saves/Slot_N.save layout as the Android handler.
 * Loaded settings start from a copy of the defaults with the file's values written over it.
 * Settings and progress errors are logged and give null, HasSave turns errors into false, and slot
 * save and load errors reach the caller. Init must run before the first save so the Saves folder
 * exists.
 */
using System;
using System.IO;
using Gameplay;
using Platforms.Achievements;
using Platforms.Persistency;
using Platforms.Settings;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Debug = UnityEngine.Debug;

namespace Platforms.Handler
{
    public class PCHandler : PlatformHandler
    {
        public static string SaveLocation => Application.persistentDataPath + "/Saves";
        public static string SettingsFileName => "Settings.json";
        public static string ProgressFileName => "Progress.json";

        public override void Init()
        {
            base.Init();

            if (!Directory.Exists(SaveLocation))
            {
                Directory.CreateDirectory(SaveLocation);
            }
        }

        /// <summary>
        /// DLC is always reported as not installed on this handler.
        /// </summary>
        public override bool IsDlcInstalled(EDlcType dlc)
        {
            return false;
        }

        public override SettingsData LoadSettings()
        {
            string filePath = Path.Combine(Application.persistentDataPath, SettingsFileName);
            try
            {
                if (File.Exists(filePath))
                {
                    var settings = Runtime.Settings.DefaultSettings.Settings.Copy();
                    string json = File.ReadAllText(filePath);
                    // FromJsonOverwrite only sets fields present in the JSON, so a field missing
                    // from the file keeps the value from the defaults copy.
                    JsonUtility.FromJsonOverwrite(json, settings);
                    return settings;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Could not load " + filePath);
                Debug.LogException(e);
            }

            return null;
        }

        public override void SaveSettings(SettingsData activeSettings)
        {
            string filePath = Path.Combine(Application.persistentDataPath, SettingsFileName);
            try
            {
                string json = JsonUtility.ToJson(activeSettings);
                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not save " + filePath);
                Debug.LogException(e);
            }
        }

        public override PersistentGameData LoadProgress()
        {
            string filePath = Path.Combine(Application.persistentDataPath, ProgressFileName);
            try
            {
                if (File.Exists(filePath))
                {
                    // The existence check lets a first run return null without calling the loader.
                    return JsonSafeIO.Load<PersistentGameData>(filePath, null);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Could not load " + filePath);
                Debug.LogException(e);
            }

            return null;
        }

        public override void SaveProgress(PersistentGameData data)
        {
            var filePath = Path.Combine(Application.persistentDataPath, ProgressFileName);
            try
            {
                JsonSafeIO.Save(filePath, data, true);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not save " + filePath);
                Debug.LogException(e);
            }
        }

        public override bool HasSave(int saveSlot)
        {
            if (saveSlot < 0) return false;

            try
            {
                // Caught here so a bad path or I/O error reads as an empty slot instead of
                // reaching the caller.
                return File.Exists(GetSavePath(saveSlot));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public override void SaveGame(int saveSlot, GameData game)
        {
            using FileStream stream = File.Open(GetSavePath(saveSlot), FileMode.Create);
            // The using declarations dispose the writer and then the stream when the method
            // returns, in reverse order of declaration.
            using var binaryWriter = new BinaryWriter(stream);
            game.Save(binaryWriter);
        }

        public override void LoadGame(int saveSlot, GameData game)
        {
            using FileStream stream = File.OpenRead(GetSavePath(saveSlot));
            // A missing slot file makes OpenRead throw, so callers check HasSave first.
            using var binaryReader = new BinaryReader(stream);
            game.Load(binaryReader);
        }

        public override void DeleteSave(int saveSlot)
        {
            string savePath = GetSavePath(saveSlot);
            // Deleting an empty slot does nothing.
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
        }

        private string GetSavePath(int slot)
        {
            // Slot 0 maps to Saves/Slot_0.save.
            return Path.Combine(SaveLocation, "Slot_" + slot + ".save");
        }
    }
}
