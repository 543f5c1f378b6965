using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// JSON files that survive a crash while saving: Save writes a temporary file and then swaps
    /// it in, and Load falls back to the backup, then to the given fallback.
    /// </summary>
    public static class JsonSafeIO
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new NoConstructorResolver()
        };

        /// <summary>
        /// Reads a class without a parameterless constructor (e.g. FighterHighScoreData) field by field
        /// instead of calling its constructor, as the engine's serializer does.
        /// </summary>
        private sealed class NoConstructorResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.OverrideCreator = _ => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.CreatorParameters.Clear();
                }
                return contract;
            }
        }

        /// <summary>
        /// The fallback is returned when neither the file nor its backup exists or can be read.
        /// </summary>
        public static T Load<T>(string path, T fallback)
        {
            foreach (string file in new[] { path, path + ".bak" })
            {
                try
                {
                    if (File.Exists(file))
                    {
                        T data = JsonConvert.DeserializeObject<T>(File.ReadAllText(file), Settings);
                        if (data != null)
                        {
                            return data;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not read " + file + ": " + e.Message);
                }
            }

            return fallback;
        }

        /// <summary>
        /// With keepBackup the previous file is kept as path + ".bak".
        /// </summary>
        public static void Save(string path, object data, bool keepBackup)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(data, Formatting.Indented, Settings));
            if (File.Exists(path))
            {
                File.Replace(temp, path, keepBackup ? path + ".bak" : null);
            }
            else
            {
                File.Move(temp, path);
            }
        }
    }
}
