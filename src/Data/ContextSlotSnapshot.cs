using UnityEngine;

namespace ZalraRo.Data;

/// <summary>
/// A raw copy of one inventory slot's display data.
/// </summary>
internal struct ContextSlotSnapshot
{
    public ItemDrop.ItemData? Item;
    public Sprite? Icon;
    public int Stack;
    public float Durability01;
    public bool UsesDurability;
    public bool Visible;
    /// <summary>
    /// Rarity is an integer index, not a colour.
    /// </summary>
    public int Rarity;
}
