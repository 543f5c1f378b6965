/*
 * Inspector-assigned asset references that AchievementSystem compares against, such as fighter
 * settings whose IsLocked state grants character achievements and the pickup item matched on
 * upgrade.
 */
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using Sirenix.OdinInspector;

namespace Platforms.Achievements
{
    public class AchievementsConfig : SerializedScriptableObject
    {
        public FighterSetting HareLQuinn;
        public FighterSetting MrBoney;
        public FighterSetting FiffyFortuna;
        public FighterSetting Granny;

        public PickupItemSetting Pearl;

        public SkinSetting BossalotSkin;

        public FighterSetting Augmentus;
        public FighterSetting SmittyBarb;
    }
}
