/*
 * An item material asset: localized name and description, an image, a text color, and a density
 * and layer value.
 */
using Gameplay.Items.Data;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Gameplay.Items.Settings
{
    public class ItemMaterialSetting : ScriptableObjectGUID
    {
        public TranslationTerm Name = new TranslationTerm();
        public TranslationTerm Description = new TranslationTerm();
        public Sprite Image;
        public Color TextColor;
        public float Density;
        public int Layer;
    }
}
