/*
 * Holds the serialized data for one liquid: its display text and colours, the buoyancy density,
 * and which effect it has on matching items, with the item effect or replacement item that effect
 * uses.
 */
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items;
using Gameplay.Items.Settings;
using UnityEngine;
using Utils;

namespace Gameplay.Liquid.Settings
{
    [System.Serializable]
    public class LiquidSetting : ScriptableObjectGUID
    {
        public TranslationTerm Name = new TranslationTerm();
        public TranslationTerm Description = new TranslationTerm();
        public Color TextColor;
        public Color Color;
        public float Density;
        public ELiquidEffectType Effect;
        public Abilities.EffectTarget Target;
        public ItemEffectSetting ItemEffect;
        public PickupItemSetting ItemReplacement;
        public bool  KeepItemColliders;
    }
}
