namespace UI
{
    /// <summary>
    /// The two tabs of the game over screen.
    /// </summary>
    public enum EGameOverScreenDisplay
    {
        Inventory,
        Stats
    }
}
