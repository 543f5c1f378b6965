/*
 * Serialized map from colour type to colour. GetColor returns magenta for a missing type, and
 * SwitchPalette makes this palette the active configuration's UI colours.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Platforms;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace UI.Colors
{
    [UsedImplicitly]
    public class ColorPalette : SerializedScriptableObject
    {
        [OdinSerialize]
        public Dictionary<EColorType, Color> Colors;
        public Color GetColor(EColorType type)
        {
            if (Colors.TryGetValue(type, out Color c))
            {
                return c;
            }
            return Color.magenta;
        }

        public void SwitchPalette()
        {
            Runtime.Configuration.UIColors = this;
        }
    }
}
