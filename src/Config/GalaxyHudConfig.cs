/*
 * Declares every user setting of the HUD as BepInEx config entries. They are grouped into the
 * General, Navigation, Resources, Combat, StatusEffects, Performance, VanillaHUD,
 * Compatibility.Vikingsoldrepublic and Debug sections. The constructor binds each entry against
 * the supplied ConfigFile, so a value already stored in the file wins over the default written
 * here. The fields are read-only references, and consumers read each entry's Value, which can
 * change after construction.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ZalraRo.Config;

internal sealed class GalaxyHudConfig
{
    public readonly ConfigEntry<bool> Enabled;
    public readonly ConfigEntry<string> BundleFileName;
    public readonly ConfigEntry<bool> EnableBundleHotReload;
    /// <summary>
    /// Stored as a KeyCode entry, so the file holds the enum member's name, such as F10, as text.
    /// </summary>
    public readonly ConfigEntry<KeyCode> ReloadBundleKey;

    public readonly ConfigEntry<bool> ShowCoordinates;
    public readonly ConfigEntry<bool> ShowBiome;
    public readonly ConfigEntry<bool> ShowExactResourceValues;
    public readonly ConfigEntry<bool> ShowExactEnemyHealth;
    public readonly ConfigEntry<bool> ShowEnemyLevelAtLevelOne;
    /// <summary>
    /// Default 18. It is bound without an acceptable-value range, so the file value reaches
    /// consumers unchanged, whatever number it holds.
    /// </summary>
    public readonly ConfigEntry<int> MaxStatusEffects;
    public readonly ConfigEntry<bool> HideEnemyHUD;
    public readonly ConfigEntry<bool> HidePlayerHUD;

    /// <summary>
    /// The rates in this group are frequencies: 5 corresponds to a 0.2 second interval, 10 to 0.1
    /// seconds and 1 to a full second.
    /// </summary>
    public readonly ConfigEntry<float> CombatHudHz;
    // Primary scheduler cadence. It is a cap, not a promise that a UI is written every tick; unchanged values
    // are not rewritten.
    public readonly ConfigEntry<float> SchedulerIdleHz;
    /// <summary>
    /// FastResourceHz and IdleResourceHz work as a pair switched by ResourceFastWindowSeconds. With
    /// the defaults, sampling runs at 20 per second for 1.25 seconds after resource activity, then
    /// drops to 5 per second.
    /// </summary>
    public readonly ConfigEntry<float> FastResourceHz;
    public readonly ConfigEntry<float> IdleResourceHz;
    public readonly ConfigEntry<float> ResourceFastWindowSeconds;
    public readonly ConfigEntry<float> CooldownHz;
    public readonly ConfigEntry<float> TimerHz;
    public readonly ConfigEntry<float> NavigationHz;

    public readonly ConfigEntry<bool> HideVanillaHotbarOutsideInventory;
    public readonly ConfigEntry<bool> SuppressVanillaResources;
    public readonly ConfigEntry<bool> SuppressVanillaFood;
    public readonly ConfigEntry<bool> SuppressVanillaGuardianPower;
    public readonly ConfigEntry<bool> SuppressVanillaStatusEffects;
    public readonly ConfigEntry<bool> SuppressVanillaMinimapBiomeText;
    public readonly ConfigEntry<bool> SuppressVanillaMinimapWind;
    public readonly ConfigEntry<bool> SuppressVanillaEnemyHud;
    public readonly ConfigEntry<bool> SuppressVanillaBossHud;

    /// <summary>
    /// The key is Enabled inside its own section, so it is a separate setting from the General
    /// master switch.
    /// </summary>
    public readonly ConfigEntry<bool> EnableVikingsoldrepublic;
    public readonly ConfigEntry<bool> ShowFaction;
    public readonly ConfigEntry<bool> ShowRank;
    public readonly ConfigEntry<bool> ShowEmblem;
    /// <summary>
    /// Stored under the key SuppressOriginalEmblem, not the field name.
    /// </summary>
    public readonly ConfigEntry<bool> SuppressOriginalVorEmblem;
    public readonly ConfigEntry<bool> ShowLocalPlayerHud;
    public readonly ConfigEntry<float> LocalPlayerHudWorldHeight;
    public readonly ConfigEntry<bool> DebugBindings;

    public GalaxyHudConfig(ConfigFile config)
    {
        // Section and key strings are what users see and edit in the file, and stored values are
        // looked up by them. Renaming a key leaves the old value orphaned and makes the new key
        // start at its default, while renaming a field changes nothing on disk.
        Enabled = config.Bind("General", "Enabled", true,
            "Master switch.");
        BundleFileName = config.Bind("General", "BundleFileName", Constants.DefaultBundleName,
            "Development/external override filename for the UI AssetBundle. Normal releases load the bundle embedded inside ZalraRo.dll.");
        EnableBundleHotReload = config.Bind("General", "EnableBundleHotReload", false,
            "Development option. When enabled, an external BundleFileName is preferred and ReloadBundleKey reloads it. If no external file exists, the embedded bundle is used.");
        ReloadBundleKey = config.Bind("General", "ReloadBundleKey", KeyCode.F10,
            "Development AssetBundle reload key.");

        ShowCoordinates = config.Bind("Navigation", "ShowCoordinates", true, "Show X/Z coordinates.");
        ShowBiome = config.Bind("Navigation", "ShowBiome", true, "Show biome name.");
        ShowExactResourceValues = config.Bind("Resources", "ShowExactResourceValues", true, "Show current/max resource values.");
        ShowExactEnemyHealth = config.Bind("Combat", "ShowExactEnemyHealth", true, "Show current/max enemy and boss HP.");
        ShowEnemyLevelAtLevelOne = config.Bind("Combat", "ShowEnemyLevelAtLevelOne", true, "Show the numeric enemy level diamond at level 1.");
        MaxStatusEffects = config.Bind("StatusEffects", "MaxStatusEffects", 18, "Maximum number of status rows displayed by BGH.");
        HideEnemyHUD = config.Bind("Combat", "HideEnemyHUD", false,
            "Local only: hide both Galaxy and vanilla non-boss NPC HUD, including tamed NPCs. Boss HUD is separate.");
        HidePlayerHUD = config.Bind("Combat", "HidePlayerHUD", false,
            "Local only: hide both Galaxy and vanilla HUD above other players. Never changes the local player's overlay or any network setting.");

        CombatHudHz = config.Bind("Performance", "CombatHudHz", 5f,
            "Bounded refresh rate for combat relation colors, replicated player levels and remote HP. Health mutation events can update sooner.");
        SchedulerIdleHz = config.Bind("Performance", "SchedulerIdleHz", 10f,
            "Main BGH scheduler cadence while no fast resource animation is needed. This is NOT a UI write rate; unchanged values are never rewritten.");
        FastResourceHz = config.Bind("Performance", "FastResourceHz", 20f,
            "Resource sampling frequency while stamina/eitr/adrenaline/health are actively changing.");
        IdleResourceHz = config.Bind("Performance", "IdleResourceHz", 5f,
            "Resource sampling frequency while resources are stable.");
        ResourceFastWindowSeconds = config.Bind("Performance", "ResourceFastWindowSeconds", 1.25f,
            "How long BGH remains in fast resource sampling after resource activity.");
        CooldownHz = config.Bind("Performance", "CooldownHz", 10f,
            "Forsaken Power cooldown sampling frequency while active.");
        TimerHz = config.Bind("Performance", "TimerHz", 1f,
            "Food/status timer text refresh frequency.");
        NavigationHz = config.Bind("Performance", "NavigationHz", 4f,
            "Coordinates/wind sampling frequency.");

        // Each VanillaHUD option hides one vanilla element. Their descriptions say which ones only
        // hide visuals and which ones also skip vanilla updates, which matters for hotbar input
        // and for EnemyHud positioning.
        HideVanillaHotbarOutsideInventory = config.Bind("VanillaHUD",
            "HideVanillaHotbarOutsideInventory", true,
            "Keep vanilla HotkeyBar logic alive, but hide its visuals during gameplay. It is restored while InventoryGui is open.");
        SuppressVanillaResources = config.Bind("VanillaHUD", "SuppressVanillaResources", true,
            "Hide and skip vanilla Health/Stamina/Eitr/Adrenaline HUD visual updates while BGH is active.");
        SuppressVanillaFood = config.Bind("VanillaHUD", "SuppressVanillaFood", true,
            "Hide and skip vanilla food HUD visual updates.");
        SuppressVanillaGuardianPower = config.Bind("VanillaHUD", "SuppressVanillaGuardianPower", true,
            "Hide and skip vanilla Guardian Power HUD visual updates.");
        SuppressVanillaStatusEffects = config.Bind("VanillaHUD", "SuppressVanillaStatusEffects", true,
            "Hide and skip vanilla status-effect HUD visual updates.");
        SuppressVanillaMinimapBiomeText = config.Bind("VanillaHUD", "SuppressVanillaMinimapBiomeText", true,
            "Hide only vanilla small biome text because BGH renders biome text in the minimap overlay. The vanilla map remains untouched.");
        SuppressVanillaMinimapWind = config.Bind("VanillaHUD", "SuppressVanillaMinimapWind", true,
            "Hide only vanilla minimap wind marker because BGH renders its own wind indicator. The vanilla minimap remains active.");
        SuppressVanillaEnemyHud = config.Bind("VanillaHUD", "SuppressVanillaEnemyHud", true,
            "Disable only original EnemyHud graphics while preserving Valheim's screen-space positioning/lifecycle host.");
        SuppressVanillaBossHud = config.Bind("VanillaHUD", "SuppressVanillaBossHud", true,
            "Disable only original boss HudData graphics while preserving Valheim's screen-space positioning/lifecycle host.");

        EnableVikingsoldrepublic = config.Bind("Compatibility.Vikingsoldrepublic", "Enabled", true,
            "Read-only optional bridge to Vikingsoldrepublic. Does not require its DLL.");
        ShowFaction = config.Bind("Compatibility.Vikingsoldrepublic", "ShowFaction", true,
            "Display path/faction name in the optional Binding/FactionFrame/FactionText panel (legacy binding aliases supported).");
        ShowRank = config.Bind("Compatibility.Vikingsoldrepublic", "ShowRank", true,
            "Display rank/title using optional Binding/Title TMP text (legacy binding aliases supported).");
        ShowEmblem = config.Bind("Compatibility.Vikingsoldrepublic", "ShowEmblem", true,
            "Display emblem in optional Binding/EmblemBadge/Icon (legacy binding aliases supported).");
        SuppressOriginalVorEmblem = config.Bind("Compatibility.Vikingsoldrepublic", "SuppressOriginalEmblem", true,
            "Hide VOR_PathEmblem only when BGH has a working replacement; restore on detach.");
        // Both local-player options are bound in the Combat section, even though their fields are
        // declared with the bridge options.
        ShowLocalPlayerHud = config.Bind("Combat", "ShowLocalPlayerHud", false,
            "Optional local-player floating nameplate above your own character; requires an authored BGH_PlayerHud (or validated EnemyHud fallback).");
        // Measured upward from the player's origin, in world units.
        LocalPlayerHudWorldHeight = config.Bind("Combat", "LocalPlayerHudWorldHeight", 2.25f,
            "Local-player nameplate world height above player origin.");
        // Diagnostics only. It defaults to false, so normal play logs no extra binding details.
        DebugBindings = config.Bind("Debug", "DebugBindings", false,
            "Log missing prefab bindings and attachment diagnostics.");
    }
}
