/*
 * Holds carried weight against its maximum, and occupied against total slots.
 */
namespace ZalraRo.Data;

internal struct CarrySnapshot
{
    public float Weight;
    public float MaxWeight;
    public int OccupiedSlots;
    public int TotalSlots;
}
