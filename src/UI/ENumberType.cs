namespace UI
{
    /// <summary>
    /// Kind of floating combat number; picks its colour and starting scale.
    /// </summary>
    public enum ENumberType
    {
        None,
        Damage,
        Healing,
        Block,
        CriticalDamage,
        CriticalHealing
    }
}
