/*
 * Data asset that describes one stat for display: a localisable name and description, an icon, the
 * stat type it stands for, and text colours for the normal and hovered states.
 */
using System;
using Platforms;
using Gameplay.Fighters;
using UI.Colors;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Random = System.Random;

namespace Gameplay.Stats
{
    [CreateAssetMenu(menuName = "ZALTEMEX/Stats/StatSetting")]
    public class StatSetting : ScriptableObjectGUID
    {
        public TranslationTerm Name = new();
        public TranslationTerm Description = new();
        public Sprite Icon;

        public EStatType Stat;

        
        public Color TextColor;
        public Color TextHoverColor;
    }
}
