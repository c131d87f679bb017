/*
 * Holds one forsaken power effect with icon, name, remaining and maximum cooldown, and visibility.
 */
using UnityEngine;

namespace ZalraRo.Data;

internal struct ForsakenPowerSnapshot
{
    public StatusEffect? Effect;
    public Sprite? Icon;
    public string? Name;
    public float CooldownRemaining;
    public float CooldownMaximum;
    public bool Visible;
}
