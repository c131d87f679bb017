namespace ZalraRo.Data;

/// <summary>
/// Current and maximum values of the four resource bars.
/// </summary>
internal struct ResourceSnapshot
{
    public float Health;
    public float MaxHealth;
    public float Stamina;
    public float MaxStamina;
    public float Eitr;
    public float MaxEitr;
    public float Adrenaline;
    public float MaxAdrenaline;
}
