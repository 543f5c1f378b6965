/*
 * Serialized definition of an NPC: its translated name, default sprite, optional static sprite
 * with offset and sorting order, animations, pivot option and speech bubble offset. GenerateData
 * wraps it in a new NPCData that refers back to this asset.
 */
using Gameplay.Enemies.Settings;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Gameplay.NPCs
{
    public class NPCSetting : ScriptableObjectGUID
    {
        public TranslationTerm Name = new TranslationTerm();
        public Sprite DefaultSprite;
        
        public bool HasStaticSprite;
        public Sprite StaticSprite;
        public Vector3 StaticSpriteOffset;
        public int StaticSpriteSortingOrder;
        
        public CharacterAnimation IdleAnimation;
        public CharacterAnimation HappyAnimation;
        public CharacterAnimation SadAnimation;
        public CharacterAnimation PerformAbilityAnimation;
        public bool PivotOnTop = false;
        public Vector3 SpeechBubbleOffset;

        public NPCData GenerateData()
        {
            var data = new NPCData
            {
                Setting = this
            };
            return data;
        }
    }
}
