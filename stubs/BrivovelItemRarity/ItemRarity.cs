// Stand-in for the optional Item Rarity plug-in: a palette per rarity 0..4 (colours, alphas, outline distance) and a
// glow switch, the alphas, distance and switch being its own settings, so a change to them changes the palette. Its
// API reads those settings: called while the plug-in is not running, it throws.
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace BrivovelItemRarity
{
    public enum ItemRarity { Common, Uncommon, Rare, Epic, Legendary }

    [BepInPlugin("brivovel.beldevio.Runeforging", "Item Rarity", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ConfigEntry<bool> s_glow;
        internal static ConfigEntry<float> s_gradientAlpha, s_outlineAlpha, s_outlineDistance;

        public static bool EnableInventoryIconGlow => s_glow.Value;

        private void Awake()
        {
            s_glow = Config.Bind("Visuals", "EnableInventoryIconGlow", true, "Glow behind the inventory icons of rare items.");
            s_gradientAlpha = Config.Bind("Visuals", "UIGradientAlpha", 0.35f, "Opacity of the icon glow.");
            s_outlineAlpha = Config.Bind("Visuals", "UIOutlineAlpha", 0.9f, "Opacity of the icon outline.");
            s_outlineDistance = Config.Bind("Visuals", "UIOutlineDistance", 1.5f, "Outline width in pixels at Uncommon; higher rarities are wider.");
        }

        private void OnDestroy() => s_glow = null;
    }
}

namespace BrivovelItemRarity.VFX
{
    public enum RarityVisualLayer { UIGradient, UIOutline }

    public struct RarityTuning
    {
        public float UIGradientAlpha;
        public float UIOutlineAlpha;
        public Vector2 UIOutlineDistance;
    }

    public static class RarityVisualSettings
    {
        private static readonly Color[] s_colors =
        {
            new Color(0.8f, 0.8f, 0.8f), new Color(0.2f, 0.85f, 0.3f), new Color(0.2f, 0.5f, 1f),
            new Color(0.65f, 0.3f, 0.95f), new Color(1f, 0.6f, 0.1f)
        };

        /// <summary>Common items get no glow and no outline.</summary>
        public static RarityTuning GetTuning(ItemRarity rarity)
        {
            bool common = rarity == ItemRarity.Common;
            float distance = Plugin.s_outlineDistance.Value * (1f + 0.25f * ((int)rarity - 1));
            return new RarityTuning
            {
                UIGradientAlpha = common ? 0f : Plugin.s_gradientAlpha.Value,
                UIOutlineAlpha = common ? 0f : Plugin.s_outlineAlpha.Value,
                UIOutlineDistance = common ? Vector2.zero : new Vector2(distance, -distance)
            };
        }

        /// <summary>The rarity's colour, lighter for the outline, with the given alpha.</summary>
        public static Color GetVisualColor(ItemRarity rarity, RarityVisualLayer layer, float alpha)
        {
            Color c = s_colors[(int)rarity];
            if (layer == RarityVisualLayer.UIOutline) c = new Color((c.r + 1f) * 0.5f, (c.g + 1f) * 0.5f, (c.b + 1f) * 0.5f);
            c.a = alpha;
            return c;
        }
    }
}
