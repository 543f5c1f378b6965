/*
 * Serializable pair that maps one EAnimation to the setting replacing its default.
 */
using System;

namespace Gameplay.Enemies.Settings
{
    [Serializable]
    public class AnimationOverride
    {
        public EAnimation Animation;
        public CharacterAnimationSetting Override;
    }
}
