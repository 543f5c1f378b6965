using System;
using System.IO;
using Newtonsoft.Json;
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
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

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
