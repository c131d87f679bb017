namespace ZalraRo.UI
{
    /// <summary>
    /// The value indexes CombatHudAttachmentManager's pools: Enemy 0, Boss 1, Player 2.
    /// </summary>
    internal enum CombatHudKind
    {
        Enemy = 0,
        Boss = 1,
        Player = 2
    }
}
