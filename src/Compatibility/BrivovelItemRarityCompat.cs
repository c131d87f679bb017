/*
 * Maps an item's stored rarity tag to a five-entry table of UI colors and outline distance that is
 * read from an optional rarity plugin. Initialize records whether that plugin is loaded and fills
 * the table. RefreshPalette re-reads the values into a scratch array, copies only the entries that
 * differ, and bumps PaletteRevision when anything changed. GetVisual uses the item-type filter in
 * IsEligible and the 0–4 index from GetRarity to pick an entry, or returns an all-default state.
 * Any exception while reading turns the bridge off for the rest of the session and clears the
 * table.
 */
using System;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using BrivovelItemRarity;
using BrivovelItemRarity.VFX;
using UnityEngine;

namespace ZalraRo.Compatibility;

/// <summary>
/// One palette entry. The default value has Enabled false and zeroed colors, which is what callers
/// get when no rarity visual applies.
/// </summary>
internal struct RarityVisualState : IEquatable<RarityVisualState>
{
    public bool Enabled;
    public Color Gradient;
    public Color Outline;
    public Vector2 Distance;
    public bool Equals(RarityVisualState other) => Enabled == other.Enabled && Gradient.Equals(other.Gradient) && Outline.Equals(other.Outline) && Distance.Equals(other.Distance);
}

/// <summary>
/// The optional rarity palette is copied into plain value structs by a separate non-inlined reader, so the optional
/// assembly is only touched when its plugin is loaded. Item rarity is read from ItemDrop.ItemData.m_customData.
/// </summary>
internal static class BrivovelItemRarityCompat
{
    /// <summary>
    /// Key looked up in the item's custom data. Its value may be a number from 0 to 4 or a tier
    /// name.
    /// </summary>
    public const string RarityKey = "Brivovel.Rarity";
    /// <summary>
    /// Indexed by rarity 0 to 4, which is the full range GetRarity can return.
    /// </summary>
    private static readonly RarityVisualState[] Palette = new RarityVisualState[5];
    private static readonly RarityVisualState[] Scratch = new RarityVisualState[5];
    private static bool _available;
    private static ManualLogSource? _log;
    /// <summary>
    /// Rises whenever the table content changes, including the clear on failure, so a holder of a
    /// cached value can compare revisions to know when to re-read.
    /// </summary>
    public static int PaletteRevision { get; private set; }

    public static void Initialize(ManualLogSource log)
    {
        _log = log;
        // Checked only here. RefreshPalette never re-checks it, so a plugin absent at this point
        // stays unused.
        _available = Chainloader.PluginInfos.ContainsKey("brivovel.beldevio.Runeforging");
        RefreshPalette();
    }

    public static void RefreshPalette()
    {
        if (!_available) return;
        try
        {
            OptionalRarityApi.ReadPalette(Scratch);
            bool changed = false;
            // Scratch is filled first so each entry can be compared with the live one before
            // copying. A read that finds every entry identical leaves the revision untouched.
            for (int i = 0; i < Palette.Length; i++) if (!Palette[i].Equals(Scratch[i])) { Palette[i] = Scratch[i]; changed = true; }
            if (changed) PaletteRevision++;
        }
        catch (Exception e)
        {
            // Failure is final: _available stays false, so later refreshes return at once and
            // GetVisual gives defaults.
            _available = false;
            Array.Clear(Palette, 0, Palette.Length);
            PaletteRevision++;
            _log?.LogWarning("[BGH] Item Rarity API unavailable; optional effects disabled. " + e.GetType().Name + ": " + e.Message);
        }
    }

    /// <summary>
    /// GetRarity only returns 0 to 4, so the index always fits the five entries.
    /// </summary>
    public static RarityVisualState GetVisual(ItemDrop.ItemData? item)
        => _available && IsEligible(item) ? Palette[GetRarity(item)] : default;

    public static int GetRarity(ItemDrop.ItemData? item)
    {
        if (item?.m_customData == null || !item.m_customData.TryGetValue(RarityKey, out var raw)) return 0;
        // Numbers outside 0–4 map to 0: "7" gives 0 and "3" gives 3. Names are matched
        // case-insensitively, and any other text, including "Common", gives 0.
        if (int.TryParse(raw, out int parsed)) return parsed is >= 0 and <= 4 ? parsed : 0;
        if (string.Equals(raw, "Uncommon", StringComparison.OrdinalIgnoreCase)) return 1;
        if (string.Equals(raw, "Rare", StringComparison.OrdinalIgnoreCase)) return 2;
        if (string.Equals(raw, "Epic", StringComparison.OrdinalIgnoreCase)) return 3;
        if (string.Equals(raw, "Legendary", StringComparison.OrdinalIgnoreCase)) return 4;
        return 0;
    }

    public static bool IsEligible(ItemDrop.ItemData? item)
    {
        if (item?.m_shared == null) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Helmet:
            case ItemDrop.ItemData.ItemType.Chest:
            case ItemDrop.ItemData.ItemType.Legs:
            case ItemDrop.ItemData.ItemType.Hands:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.Shoulder:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                // An item whose attack consumes the item is excluded. An item with no attack data
                // counts as eligible.
                return item.m_shared.m_attack == null || !item.m_shared.m_attack.m_consumeItem;
            default: return false;            // Tool/raw material/misc are intentionally not colored by BGH.
        }
    }
}

internal static class OptionalRarityApi
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ReadPalette(RarityVisualState[] destination)
    {
        bool enabled = BrivovelItemRarity.Plugin.EnableInventoryIconGlow;
        // Index i is cast directly to ItemRarity, so entries 0 to 4 follow that enum's numeric
        // order.
        for (int i = 0; i < 5; i++)
        {
            var rarity = (ItemRarity)i;
            var tuning = RarityVisualSettings.GetTuning(rarity);
            destination[i] = new RarityVisualState
            {
                Enabled = enabled,
                Gradient = RarityVisualSettings.GetVisualColor(rarity, RarityVisualLayer.UIGradient, tuning.UIGradientAlpha),
                Outline = RarityVisualSettings.GetVisualColor(rarity, RarityVisualLayer.UIOutline, tuning.UIOutlineAlpha),
                Distance = tuning.UIOutlineDistance
            };
        }
    }
}
