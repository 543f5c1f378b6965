/*
 * Serialized look of a pet: its default sprite and the animations Pet plays when idle, using an
 * ability, attacking, getting hit, dying and vanishing.
 */
using Gameplay.Enemies.Settings;
using UnityEngine;

namespace Gameplay.Pets.Settings
{
    public class PetSkinSetting : ScriptableObjectGUID
    {
        public Sprite DefaultSprite;
        public CharacterAnimation IdleAnimation;
        public CharacterAnimation PerformAbilityAnimation;
        public CharacterAnimation AttackAnimation;
        public CharacterAnimation GetHitAnimation;
        public CharacterAnimation DeathAnimation;
        public CharacterAnimation VanishAnimation;

    }
}
