namespace ZalraRo.Data;

/// <summary>
/// The average skill level split into its whole level and the progress toward the next one.
/// </summary>
internal struct XpSnapshot
{
    /// <summary>
    /// False when no skill was counted; Level and Progress01 then mean nothing.
    /// </summary>
    public bool Known;
    public int Level;
    public float Progress01;
}
