/*
 * Lists the achievements, with None as 0 and 45 members in all. Numbers are implicit, so each
 * member's value is its position and the last one is 44. New achievements belong at the end to
 * keep stored values valid.
 */
using System;

namespace Platforms.Achievements
{
    [Serializable]
    public enum EAchievement
    {
        None,
        WinRunSirBunalot,
        WinRunScrappy,
        WinRunFelina,
        WinRunClawcula,
        WinRunDolly,
        WinRunBenny,
        WinRunBernie,
        WinRunSquiddy,
        WinRunGreg,
        WinRunAnne,
        WinRunHareLQuinn,
        WinRunBunner,
        WinRunCuddline,
        RescueHareLQuinn,
        UpgradePearl,
        WinRun1Paw,
        WinRun2Paws,
        WinRun3Paws,
        BigDamage,
        BigStrength,
        BigBlock,
        WinRunLevel10,
        WinRunLevel20,
        WinRunToxicarl,
        WinRunAstrobun,
        WinRunMrBoney,
        UnlockMrBoney,
        WinRunBaroness,
        WinRunNanny,
        UnlockFortuna,
        WinRunFortuna,
        WinRunThonk,
        WinRunStarlet,
        WinRunBlaze,
        UnlockGranny,
        WinRunGranny,
        OpenSecretDoor,
        WinRunSpinarosa,
        WinRunCaptainConey,
        WinRunNecronancy,
        UnlockAugmentus,
        WinRunAugmentus,
        UnlockSmittyBarb,
        WinRunSmittyBarb
    }
}
