/*
 * Plain data holders for the assembled overlay: each class keeps the Unity UI references of one
 * widget plus Last* fields recording what was last drawn. They contain no logic. GalaxyHudRuntime
 * gets an OverlayView from the assembler, passes it to CachedOverlayPresenter, adds
 * HudLayoutEditor to Root with RootRect, and destroys Root on teardown. The Last* fields start at
 * sentinels (int.MinValue, -1, NaN, null), so the first real reading is unlikely to match them.
 */
using ZalraRo.Compatibility;
using ZalraRo.Config;
using ZalraRo.Data;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRo.UI
{
    internal sealed class OverlayView
    {
        /// <summary>
        /// Root is the object the runtime deactivates and destroys to remove the overlay; RootRect
        /// is what HudLayoutEditor.Initialize receives.
        /// </summary>
        public GameObject Root;
        public RectTransform RootRect;
        public Canvas Canvas;
        public RectTransform HotbarRoot;
        /// <summary>
        /// The sub-views are readonly and created together with the OverlayView, so they are never
        /// null; only their UI references are set after construction.
        /// </summary>
        public readonly ResourceBarView Health = new ResourceBarView();
        public readonly ResourceBarView Stamina = new ResourceBarView();
        public readonly ResourceBarView Eitr = new ResourceBarView();
        public readonly ResourceBarView Adrenaline = new ResourceBarView();
        /// <summary>
        /// Eight entries, matching the runtime's eight-slot hotbar scratch buffer; the array starts
        /// out holding nulls.
        /// </summary>
        public readonly HotbarSlotView[] Hotbar = new HotbarSlotView[8];
        public readonly ForsakenSlotView Forsaken = new ForsakenSlotView();
        public readonly ContextSlotView Context = new ContextSlotView();
        public readonly FoodCarryView FoodCarry = new FoodCarryView();
        public readonly XpView Xp = new XpView();
        public readonly NavigationView Navigation = new NavigationView();
        public readonly StatusEffectsView Statuses = new StatusEffectsView();
    }

    internal sealed class ResourceBarView
    {
        public Image Fill;
        public TMP_Text Value;

        /// <summary>
        /// Seeded with int.MinValue and -1 so the first comparison against real values sees a
        /// difference.
        /// </summary>
        public int LastCurrent = int.MinValue;
        public int LastMax = int.MinValue;
        public float LastFill = -1f;
        public bool LastShowExact;
        public bool Initialized;
    }

    internal sealed class HotbarSlotView
    {
        public RectTransform Root;
        public Image SelectedFrame;
        public Image Icon;
        public Image RarityGlow;
        public Outline RarityOutline;
        public RectTransform QuantityPanel;
        public RectTransform DurabilityPanel;
        public TMP_Text Count;
        public Image DurabilityBack;
        public Image DurabilityFill;

        public int LastStack = int.MinValue;
        public float LastDurability = -1f;
        public Sprite LastIcon;
        public bool LastSelected;
        public bool LastHasItem;
        public RarityVisualState LastRarityVisual;
        public bool Initialized;
    }

    internal sealed class ForsakenSlotView
    {
        public RectTransform Root;
        public RectTransform DecorationRoot;
        public Image Icon;
        public Image CooldownMask;
        public TMP_Text Timer;
        public Sprite FallbackIcon;

        public int LastSeconds = int.MinValue;
        public float LastMask = -1f;
        public Sprite LastIcon;
        public bool LastVisible;
        public bool Initialized;
    }

    internal sealed class ContextSlotView
    {
        public RectTransform Root;
        public RectTransform DecorationRoot;
        public Image Icon;
        public Image RarityGlow;
        public Outline RarityOutline;
        public RectTransform QuantityPanel;
        public RectTransform DurabilityPanel;
        public TMP_Text Count;
        public Image DurabilityBack;
        public Image DurabilityFill;

        public int LastStack = int.MinValue;
        public float LastDurability = -1f;
        /// <summary>
        /// The context slot caches the item reference as well as its icon and stack.
        /// </summary>
        public ItemDrop.ItemData LastItem;
        public Sprite LastIcon;
        public bool LastVisible;
        public RarityVisualState LastRarityVisual;
        public bool Initialized;
    }

    internal sealed class FoodSlotView
    {
        public Image Icon;
        public TMP_Text Timer;

        public Player.Food BoundFood;
        public int LastSeconds = int.MinValue;
        public Sprite LastIcon;
        public bool LastVisible;
        public bool Initialized;
    }

    internal sealed class FoodCarryView
    {
        public TMP_Text Weight;
        public TMP_Text Slots;
        /// <summary>
        /// Three fixed slots, matching the three-entry food scratch array the runtime fills.
        /// </summary>
        public readonly FoodSlotView Slot1 = new FoodSlotView();
        public readonly FoodSlotView Slot2 = new FoodSlotView();
        public readonly FoodSlotView Slot3 = new FoodSlotView();

        public int LastWeight = int.MinValue;
        public int LastMaxWeight = int.MinValue;
        public int LastOccupiedSlots = int.MinValue;
        public int LastTotalSlots = int.MinValue;
    }

    internal sealed class XpView
    {
        public Image Fill;
        public TMP_Text Level;
        public TMP_Text Progress;

        public int LastLevel = int.MinValue;
        public int LastPercentHundredths = int.MinValue;
        public float LastFill = -1f;
        public bool LastKnown;
        public bool Initialized;
    }

    internal sealed class NavigationView
    {
        public RectTransform Root;
        public RectTransform MapFrame;
        public RectTransform InfoFrame;
        public RectTransform MapViewport;
        public TMP_Text Biome;
        public TMP_Text Coordinates;
        public TMP_Text WorldTime;
        public Image WindIcon;

        public int LastMinute = int.MinValue;
        public int LastY = int.MinValue;
        public int LastX = int.MinValue;
        public int LastZ = int.MinValue;
        /// <summary>
        /// NaN is unequal to every float, itself included, so the first wind angle comparison
        /// always reports a change.
        /// </summary>
        public float LastWindAngle = float.NaN;
        /// <summary>
        /// Null until a biome string has been recorded.
        /// </summary>
        public string LastBiome;
        /// <summary>
        /// Unlike the Last* fields, this is not a change cache.
        /// </summary>
        public float AuthoredWindRotation;
    }

    internal sealed class StatusEffectsView
    {
        /// <summary>
        /// Holds only the container rects; individual rows are described by StatusRowView.
        /// </summary>
        public RectTransform Root;
        public RectTransform Content;
    }

    internal sealed class StatusRowView
    {
        public GameObject GameObject;
        public Image Icon;
        public TMP_Text Name;
        public TMP_Text Timer;
        public int LastSeconds = int.MinValue;
        public Sprite LastIcon;
        public string LastName;
        public bool LastFinite;
        /// <summary>
        /// A reference to the StatusEffect tied to this row, the same type the runtime collects
        /// into its status scratch list.
        /// </summary>
        public StatusEffect Effect;
    }

    /// <summary>
    /// Follows the same pattern as the player views for one combat HUD: UI references first, then
    /// last-drawn values, including separate LastName and LastRawName strings and a
    /// LastHealthColor.
    /// </summary>
    internal sealed class CombatHudVisual
    {
        public GameObject GameObject;
        public RectTransform Root;
        public TMP_Text Name;
        public Image Fill;
        public TMP_Text Health;
        public RectTransform LevelRoot;
        public TMP_Text Level;
        public RectTransform EmblemRoot;
        public Image EmblemIcon;
        public RectTransform RankRoot;
        public TMP_Text RankText;
        public RectTransform FactionRoot;
        public TMP_Text FactionText;
        public RectTransform EnemyOrb;
        public RectTransform FriendOrb;

        /// <summary>
        /// Sentinel starts like the other views, so the first health and level values differ from
        /// the cached ones.
        /// </summary>
        public int LastHealth = int.MinValue;
        public int LastMaxHealth = int.MinValue;
        public float LastFill = -1f;
        public int LastLevel = int.MinValue;
        public Sprite LastEmblem;
        public string LastRank;
        public string LastFaction;
        public bool LastEmblemVisible;
        public bool LastRankVisible;
        public bool LastFactionVisible;
        public string LastName;
        public string LastRawName;
        public Color LastHealthColor;
        public bool LastLevelKnown;
        public bool LastLevelVisible;
        public bool LastShowExact;
        public bool Initialized;
    }
}
