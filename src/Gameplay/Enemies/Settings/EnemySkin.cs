/*
 * One skin's sprite set, which EnemySetting.GetAnimation queries per animation type. GetSprite
 * returns the sprite for the requested type when one is assigned and otherwise the idle sprite,
 * which may itself be null.
 */
using System;
using Utils;
using UnityEngine;

namespace Gameplay.Enemies.Settings
{
    [Serializable]
    public class EnemySkin
    {
        public Sprite IdleSprite;
        public Sprite AttackSprite;
        public Sprite GetHitSprite;
        public Sprite BuffSprite;
        public Sprite VanishSprite;
        public Sprite DeathSprite;
        
        /// <summary>
        /// An EAnimation value without a case also gets IdleSprite.
        /// </summary>
        public Sprite GetSprite(EAnimation type)
        {
            switch (type)
            {
                case EAnimation.Idle:
                    if (IdleSprite != null)
                    {
                        return IdleSprite;
                    }

                    break;
                case EAnimation.Buff:
                    if (BuffSprite != null)
                    {
                        return BuffSprite;
                    }
                    break;
                
                case EAnimation.Attack:
                    if (AttackSprite != null)
                    {
                        return AttackSprite;
                    }
                    break;
                
                
                case EAnimation.GetHit:
                    if (GetHitSprite != null)
                    {
                        return GetHitSprite;
                    }
                    break;
                
                // Death is the only type with a second fallback: the get-hit sprite is tried
                // before idle.
                case EAnimation.Death:
                    if (DeathSprite != null)
                    {
                        return DeathSprite;
                    }
                    if (GetHitSprite != null)
                    {
                        return GetHitSprite;
                    }
                    break;
                
                case EAnimation.Vanish:
                    if (VanishSprite != null)
                    {
                        return VanishSprite;
                    }
                    break;
            }

            return IdleSprite;
        }
    }
}
