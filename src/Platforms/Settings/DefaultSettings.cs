/*
 * Asset that pairs a platform with its settings data.
 */
using UnityEngine;

namespace Platforms.Settings
{
    public class DefaultSettings : ScriptableObject
    {
        public EPlatform Platform;
        public SettingsData Settings;
    }
}
