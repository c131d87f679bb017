/*
 * Holds biome, biome name, integer X/Z/Y position, minute of day and wind angle.
 */
using UnityEngine;

namespace ZalraRo.Data;

internal struct NavigationSnapshot
{
    public Heightmap.Biome Biome;
    public string? BiomeName;
    public int X;
    public int Z;
    public int Y;
    public int MinuteOfDay;
    public float WindAngle;
}
