/*
 * Stores settings as a JSON file and each game slot as a binary file under the app's persistent
 * data directory. Init has to run first so the Saves folder exists, because opening a slot file
 * does not create missing folders. SaveGame and LoadGame only open the file and hand a writer or
 * reader to GameData, which does the serializing. Settings errors are logged and turn into null,
 * while slot I/O errors reach the caller.
 */
using System;
using System.IO;
using Gameplay;
using Platforms.Achievements;
using Platforms.Settings;
using UnityEngine;

namespace Platforms.Handler
{
    public class AndroidHandler : PlatformHandler
    {
        /// <summary>
        /// Slot files live in this subfolder, while the settings file sits directly in
        /// persistentDataPath.
        /// </summary>
        public static string SaveLocation => Application.persistentDataPath + "/Saves";
        public static string SettingsFileName => "Settings.json";

        public override void Init()
        {
            base.Init();

            if (!Directory.Exists(SaveLocation))
            {
                Directory.CreateDirectory(SaveLocation);
            }
        }
        
        public override SettingsData LoadSettings()
        {
            string filePath = Path.Combine(Application.persistentDataPath, SettingsFileName);
            try
            {
                if (File.Exists(filePath))
                {
                    string json = File.ReadAllText(filePath);
                    // Builds the settings from the file alone, whereas PCHandler writes the file's
                    // values over a copy of the defaults.
                    return JsonUtility.FromJson<SettingsData>(json);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Could not load " + filePath);
                Debug.LogException(e);
            }

            // Null covers both a missing file and a failed read or parse.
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

        public override bool HasSave(int saveSlot)
        {
            // Negative slot numbers never count as saved; the other slot methods do not check the
            // sign.
            if (saveSlot < 0) return false;

            return File.Exists(GetSavePath(saveSlot));
        }

        public override void SaveGame(int saveSlot, GameData game)
        {
            // FileMode.Create truncates an existing file, so saving replaces the slot's previous
            // contents.
            using (var stream = File.Open(GetSavePath(saveSlot), FileMode.Create))
            {
                var binaryWriter = new BinaryWriter(stream);
                game.Save(binaryWriter);
            }
        }

        public override void LoadGame(int saveSlot, GameData game)
        {
            // OpenRead throws if the slot file is absent, so callers check HasSave first.
            using (var stream = File.OpenRead(GetSavePath(saveSlot)))
            {
                var binaryReader = new BinaryReader(stream);
                game.Load(binaryReader);
            }
        }

        public override void DeleteSave(int saveSlot)
        {
            string savePath = GetSavePath(saveSlot);
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
        }

        private string GetSavePath(int slot)
        {
            // Slot 3 maps to Saves/Slot_3.save.
            return Path.Combine(SaveLocation, "Slot_" + slot + ".save");
        }
    }
}
