using System;

namespace UI
{
    /// <summary>
    /// Compendium tabs. Starts at 1: CompendiumScreen steps through them and wraps after 5.
    /// </summary>
    [Serializable]
    public enum ECompendiumCategory
    {
        Enemies = 1,
        Items,
        Perks,
        Tokens,
        Paws
    }
}
