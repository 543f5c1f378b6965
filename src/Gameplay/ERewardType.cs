using System;

namespace Gameplay
{
    /// <summary>
    /// What a reward selection popup offers.
    /// </summary>
    [Serializable]
    public enum ERewardType
    {
        RandomItem,
        RandomRareItem,
        RandomPerk,
        SpecificItem
    }
}
