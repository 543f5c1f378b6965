/*
 * Lists the special effects a perk can carry, with None as 0; numbers are implicit, so each
 * member's value is its position in the list.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    public enum ESpecialPerkEffect
    {
        None,
        UseFirstItemTwice,
        IncreaseMaxHp,
        DecreaseEnemyHp,
        /// <summary>
        /// Unused holds value 4; removing it would shift every later member down by one and change
        /// what stored values mean.
        /// </summary>
        Unused,
        IncreaseCritDamage,
        BlockNotReset,
        ChangeItemCapacity,
        ChangeFluffAmount,
        UseItemTwiceIfAlone,
        MinimumWaterLevel,
        RetainBlock,
        IncreaseMagnetism,
        IncreaseCritChance,
        ReducePrices,
        IncreaseDamageMultiplier,
        ConsumeCollectedItems,
        ClawTimer,
        IncreaseCurrencyGain,
        IncreasePetDamageMultiplier,
        IncreaseBlockMultiplier,
        IncreaseRewardClawCount,
        IncreasePerkChoiceCount,
        SpecialRewardRoomClaw,
        ReplaceClaw,
        RerollCoupon,
        ShredderCoupon,
        UpgradeCoupon,
        AlchemistCoupon,
        RandomizedClaws,
        AutomaticallyUpgradeItems,
        RetainDodge,
        IncreasePoisonStacks,
        IncreaseEtherealStayChance,
        CriticalHealing,
        DuplicateLastItem,
        ModifiedGambling,
        FrostIncreasesDamage,
        TransferPetBuffsOnDeath,
        IncreaseFortuneTokenLuck,
        AttackFarthestEnemy,
        NoRerolls,
        IncreaseLuckyChance,
        PersistentFire,
        TurnFireToWater,
        IncreaseRareDrops,
        SpikesDealAreaDamage,
        IncreasedSpikeDamage,
        ThornsApplyFire,
        /// <summary>
        /// IncreaseEnemyDamage, IncreaseEnemyHealth and DoubleBosses share names with
        /// EDifficultyModifierType members but belong to a separate enum with different numbers.
        /// For example, IncreaseEnemyDamage is 49 here and 1 there, so casting between the two
        /// enums mixes them up.
        /// </summary>
        IncreaseEnemyDamage,
        IncreaseEnemyHealth,
        SpawnTreasureChests,
        IncreasePropellerTime,
        UseShrunkenItemsTwice,
        BombsApplyWater,
        DuplicateRandomItem,
        DoubleBosses,
        NoHealAfterBoss,
        /// <summary>
        /// ReduceHealing is value 58; new effects go after it so that existing members keep their
        /// numbers.
        /// </summary>
        ReduceHealing,
    }
}
