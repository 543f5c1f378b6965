/*
 * Gathers the game's music and sound-effect asset references in one ScriptableObject asset that is
 * edited in the inspector. Music is either a single MusicSetting or a PlaylistSetting that
 * MusicPlayer can play track by track; every other entry is a SoundEffectSetting, grouped under
 * inspector headings. The class has no logic, so what each field does depends on the code that
 * reads it.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Platforms.Audio
{
    public class AudioSettings : SerializedScriptableObject
    {
        /// <summary>
        /// Title attributes only add a heading in the inspector; the fields below it, up to the
        /// next Title, form that section. Renaming a field drops its serialized reference in
        /// existing assets.
        /// </summary>
        [Title("Music")] public MusicSetting MainTheme;
        /// <summary>
        /// PlaylistSetting is a plain serializable class, so each playlist is stored inside this
        /// asset rather than as an asset of its own.
        /// </summary>
        public PlaylistSetting MapPlaylist;
        public PlaylistSetting RestingPlaylist;
        public PlaylistSetting FightPlaylist;
        public PlaylistSetting BossFightPlaylist;

        public MusicSetting GrannyFightMusic;

        public float IntroVolume;

        /// <summary>
        /// Slot machine and lucky wheel sounds share this section.
        /// </summary>
        [Title("Slot Machine")] public SoundEffectSetting SlotMachineSpinningLoop;
        public SoundEffectSetting SlotMachineLeverPull;
        public SoundEffectSetting SlotMachineNoPriceSound;
        public SoundEffectSetting SlotMachineSmallPriceSound;
        public SoundEffectSetting SlotMachineLockInSound;
        public SoundEffectSetting SlotMachineJackpotSound;
        public SoundEffectSetting LuckyWheelSpinClick;
        public SoundEffectSetting LuckyWheelBigWin;
        public SoundEffectSetting LuckyWheelSmallWin;

        [Title("Claw")] public SoundEffectSetting ClawMoveSound;
        public SoundEffectSetting ClawDropSound;
        public SoundEffectSetting MagnetClawSound;
        public SoundEffectSetting AntiGraviySound;
        public SoundEffectSetting HarpoonClawShootSound;
        public SoundEffectSetting SlingshotLoopSound;
        public SoundEffectSetting SlingshotShootSound;
        public SoundEffectSetting SlingshotBounceSound;
        /// <summary>
        /// The three slingshot hit sounds are separate fields rather than one SoundEffectSetting
        /// using its Clips array.
        /// </summary>
        public SoundEffectSetting SlingshotHitSound1;
        public SoundEffectSetting SlingshotHitSound2;
        public SoundEffectSetting SlingshotHitSound3;
        public SoundEffectSetting PropellerClawSound;

        [Title("Items")] public SoundEffectSetting CaneSpikesActivateSound;
        public SoundEffectSetting CaneSpikesRetreatSound;
        public SoundEffectSetting GetCoinSound;
        public SoundEffectSetting LoseCoinSound;
        public SoundEffectSetting BuffSound;
        public SoundEffectSetting HealSound;
        public SoundEffectSetting IncreaseBlockSound;
        public SoundEffectSetting AttackSound;
        public SoundEffectSetting DebuffSound;
        public SoundEffectSetting DamageBlockedSound;
        public SoundEffectSetting FluffCollectSound;

        [Title("Fighting Sounds")] public SoundEffectSetting SmallEnemyHitSound;
        public SoundEffectSetting SmallEnemyDeadSound;
        public SoundEffectSetting MediumEnemyHitSound;
        public SoundEffectSetting MediumEnemyDeadSound;
        public SoundEffectSetting LargeEnemyHitSound;
        public SoundEffectSetting LargeEnemyDeadSound;
        /// <summary>
        /// Player hit and death sounds come in male and female variants; nothing in this class
        /// picks between them.
        /// </summary>
        public SoundEffectSetting PlayerHitSoundMale;
        public SoundEffectSetting PlayerHitSoundFemale;
        public SoundEffectSetting PlayerDeathSoundMale;
        public SoundEffectSetting PlayerDeathSoundFemale;

        [Title("Map Events")] public SoundEffectSetting MapMoveSound;
        public SoundEffectSetting MapEnterDoorSound;
        public SoundEffectSetting PachinkoBounceSound;
        public SoundEffectSetting ShredderSound;
        public SoundEffectSetting UpgradeSound;
        public SoundEffectSetting TransmuteSound;
        public SoundEffectSetting PerkomatLoop;

        [Title("Misc")] public SoundEffectSetting EpicItemSound;
        public SoundEffectSetting VictorySound;
        public SoundEffectSetting DefeatSound;
        public SoundEffectSetting PlayerTurnSound;
        public SoundEffectSetting EnemyTurnSound;
        public SoundEffectSetting ClickSound;
    }
}
