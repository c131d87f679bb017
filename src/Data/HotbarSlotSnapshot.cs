using UnityEngine;

namespace ZalraRo.Data;

/// <summary>
/// One compact "Quick Equip" hotbar slot.
/// </summary>
internal struct HotbarSlotSnapshot
{
    public ItemDrop.ItemData? Item;
    public Sprite? Icon;
    public int Stack;
    public float Durability01;
    public bool UsesDurability;
    public bool Selected;
    /// <summary>
    /// HasItem is stored separately from Item rather than derived from it.
    /// </summary>
    public bool HasItem;
    public int Rarity;
}
