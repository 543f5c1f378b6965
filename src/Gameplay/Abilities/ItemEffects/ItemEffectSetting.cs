/*
 * Asset defining an item effect: translated texts, icon, colors, stackability and a list of
 * modifications. GenerateData returns a new ItemEffectData tied to this asset on each call.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Gameplay.Abilities.ItemEffects
{
	public class ItemEffectSetting : ScriptableObjectGUID
    {
        public bool Stackable;
        public TranslationTerm Name = new TranslationTerm();
        public TranslationTerm Description = new TranslationTerm();
        /// <summary>
        /// Unity's serializer skips this list and Odin stores it, which lets it hold any
        /// Modification subclass.
        /// </summary>
        [NonSerialized, OdinSerialize]
        public List<Modification> ItemModifications = new List<Modification>();
        public Sprite Icon;
        public bool ChangeColor;
        [ShowIf(nameof(ChangeColor), true)]
        public Color ItemColor;
        public Color TextColor;

        public ItemEffectData GenerateData()
        {
            return new ItemEffectData()
            {
                Setting = this
            };
        }
    }
    
    [Serializable]
    public abstract class Modification
    {
        
    }
}
