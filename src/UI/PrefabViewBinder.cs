/*
 * Resolves named child paths inside instantiated HUD prefabs and stores the found Image, TMP_Text
 * and RectTransform components on view objects. Each Bind method either fills one section of an
 * OverlayView or builds a fresh view for one instance, using Find, Get or Optional on fixed paths
 * under a Binding or Decoration child. Find and Get log a warning when the DebugBindings setting
 * is on, while Optional stays silent. Lookups that some prefab layouts are expected to lack
 * therefore go through Optional, often chained with ?? to try alternate layouts in order. Missing
 * pieces are left null rather than created.
 */
using ZalraRo.Config;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRo.UI
{
    /// <summary>
    /// Low-level prefab-path binder. It never constructs geometry and returns
    /// null for missing optional paths, because assets can evolve independently.
    /// </summary>
    internal sealed class PrefabViewBinder
    {
        /// <summary>
        /// Read on every failed Find or Get to decide whether a warning is written.
        /// </summary>
        private readonly GalaxyHudConfig _config;
        private readonly ManualLogSource _log;

        public PrefabViewBinder(GalaxyHudConfig config, ManualLogSource log)
        {
            _config = config;
            _log = log;
        }

        /// <summary>
        /// Each of the four bars is looked up under Binding/&lt;name&gt; and expects a Fill image
        /// and a Value text. The ResourceBarView objects passed in must already exist, since only
        /// their fields are assigned.
        /// </summary>
        public void BindResources(GameObject go, OverlayView view)
        {
            BindResource(go, "Health", view.Health);
            BindResource(go, "Stamina", view.Stamina);
            BindResource(go, "Eitr", view.Eitr);
            BindResource(go, "Adrenaline", view.Adrenaline);
        }

        private void BindResource(GameObject go, string name, ResourceBarView view)
        {
            // For name Health this resolves Binding/Health/Fill and Binding/Health/Value. A
            // missing piece leaves that field null.
            view.Fill = Get<Image>(go, $"Binding/{name}/Fill");
            view.Value = Get<TMP_Text>(go, $"Binding/{name}/Value");
        }

        public void BindHotbar(GameObject go, OverlayView view)
        {
            // The hotbar root is the prefab's own RectTransform, not a child path.
            view.HotbarRoot = go.GetComponent<RectTransform>();
            // Exactly eight slots are bound, writing Hotbar[0] through Hotbar[7], so the array on
            // the view must hold at least eight entries. Slot paths are numbered from 1, so index
            // 0 maps to Slot1.
            for (int i = 0; i < 8; i++)
            {
                int n = i + 1;
                Transform t = Find(go, $"Binding/Slots/Slot{n}");
                // Every slot gets a new HotbarSlotView, replacing any earlier one. The outline is
                // the Outline component on the Icon object itself, found by resolving the Icon
                // path a second time. It is null when either the icon or the outline is missing.
                view.Hotbar[i] = new HotbarSlotView
                {
                    Root = t as RectTransform,
                    Icon = Get<Image>(go, $"Binding/Slots/Slot{n}/Icon"),
                    RarityGlow = Get<Image>(go, $"Binding/Slots/Slot{n}/RarityGlow"),
                    RarityOutline = Get<Image>(go, $"Binding/Slots/Slot{n}/Icon")?.GetComponent<Outline>(),
                    QuantityPanel = Find(go, $"Binding/Slots/Slot{n}/Panels/Quantity") as RectTransform,
                    DurabilityPanel = Find(go, $"Binding/Slots/Slot{n}/Panels/Durability") as RectTransform,
                    Count = Get<TMP_Text>(go, $"Binding/Slots/Slot{n}/Panels/Quantity/Count"),
                    DurabilityBack = Get<Image>(go, $"Binding/Slots/Slot{n}/Panels/Durability/DurabilityBack"),
                    DurabilityFill = Get<Image>(go, $"Binding/Slots/Slot{n}/Panels/Durability/DurabilityFill"),
                    SelectedFrame = Get<Image>(go, $"Binding/Slots/Slot{n}/Selected")
                };
            }
            // The forsaken power and context sections fill view objects that already exist. Their
            // Binding roots hold the live elements, and the Decoration roots are bound separately.
            view.Forsaken.Root = Find(go, "Binding/ForsakenPower") as RectTransform;
            view.Forsaken.DecorationRoot = Find(go, "Decoration/ForsakenPower") as RectTransform;
            view.Forsaken.Icon = Get<Image>(go, "Binding/ForsakenPower/Icon");
            view.Forsaken.CooldownMask = Get<Image>(go, "Binding/ForsakenPower/CooldownMask");
            view.Forsaken.Timer = Get<TMP_Text>(go, "Binding/ForsakenPower/CooldownText");
            // Records the sprite the prefab's icon carries at bind time as the fallback icon. It
            // stays null when the icon is missing.
            if (view.Forsaken.Icon != null) view.Forsaken.FallbackIcon = view.Forsaken.Icon.sprite;

            view.Context.Root = Find(go, "Binding/Context") as RectTransform;
            view.Context.DecorationRoot = Find(go, "Decoration/Context") as RectTransform;
            view.Context.Icon = Get<Image>(go, "Binding/Context/Icon");
            view.Context.RarityGlow = Get<Image>(go, "Binding/Context/RarityGlow");
            // Uses the Outline on the context Icon object. The explicit check is needed because
            // Icon may be null.
            view.Context.RarityOutline = view.Context.Icon != null ? view.Context.Icon.GetComponent<Outline>() : null;
            // The context slot supports two layouts: parts nested under Panels/Quantity and
            // Panels/Durability, or parts placed directly under Binding/Context. The nested path
            // is tried first, and the flat one only when the nested one yields nothing. Both use
            // Optional, so whichever layout is absent logs nothing.
            view.Context.QuantityPanel = Optional<RectTransform>(go, "Binding/Context/Panels/Quantity");
            view.Context.DurabilityPanel = Optional<RectTransform>(go, "Binding/Context/Panels/Durability");
            view.Context.Count = Optional<TMP_Text>(go, "Binding/Context/Panels/Quantity/Count")
                              ?? Optional<TMP_Text>(go, "Binding/Context/Count");
            view.Context.DurabilityBack = Optional<Image>(go, "Binding/Context/Panels/Durability/DurabilityBack")
                              ?? Optional<Image>(go, "Binding/Context/DurabilityBack");
            view.Context.DurabilityFill = Optional<Image>(go, "Binding/Context/Panels/Durability/DurabilityFill")
                              ?? Optional<Image>(go, "Binding/Context/DurabilityFill");
        }

        public void BindFoodCarry(GameObject go, OverlayView view)
        {
            BindFood(go, "Slot1", view.FoodCarry.Slot1);
            BindFood(go, "Slot2", view.FoodCarry.Slot2);
            BindFood(go, "Slot3", view.FoodCarry.Slot3);
            view.FoodCarry.Weight = Get<TMP_Text>(go, "Binding/Carry/Weight");
            view.FoodCarry.Slots = Get<TMP_Text>(go, "Binding/Carry/Slots");
        }

        private void BindFood(GameObject go, string key, FoodSlotView view)
        {
            view.Icon = Get<Image>(go, $"Binding/Food/{key}/Icon");
            view.Timer = Get<TMP_Text>(go, $"Binding/Food/{key}/Timer");
        }

        public void BindXp(GameObject go, OverlayView view)
        {
            // These paths are relative to the XP prefab's root, so this Binding/Fill is unrelated
            // to the resource bars' Fill paths.
            view.Xp.Level = Get<TMP_Text>(go, "Binding/Level");
            view.Xp.Fill = Get<Image>(go, "Binding/Fill");
            view.Xp.Progress = Get<TMP_Text>(go, "Binding/Progress");
        }

        public void BindNavigation(GameObject go, OverlayView view)
        {
            view.Navigation.Root = go.GetComponent<RectTransform>();
            view.Navigation.MapFrame = Find(go, "Binding/MapFrame") as RectTransform;
            view.Navigation.InfoFrame = Find(go, "Binding/InfoFrame") as RectTransform;
            view.Navigation.MapViewport = Get<RectTransform>(go, "Binding/MapFrame/MapViewport");
            view.Navigation.Biome = Get<TMP_Text>(go, "Binding/InfoFrame/Biome");
            view.Navigation.Coordinates = Get<TMP_Text>(go, "Binding/InfoFrame/Coordinates");
            view.Navigation.WorldTime = Get<TMP_Text>(go, "Binding/InfoFrame/WorldTime");
            view.Navigation.WindIcon = Get<Image>(go, "Binding/InfoFrame/WindIcon");
            // Captures the wind icon's z rotation in degrees as authored in the prefab at bind
            // time, or 0 when there is no icon.
            view.Navigation.AuthoredWindRotation = view.Navigation.WindIcon != null
                ? view.Navigation.WindIcon.rectTransform.localEulerAngles.z : 0f;
        }

        public void BindStatuses(GameObject go, OverlayView view)
        {
            view.Statuses.Root = go.GetComponent<RectTransform>();
            // Only the status panel root and its Content container are bound here. Individual rows
            // are bound one at a time through BindStatusRow.
            view.Statuses.Content = Find(go, "Binding/Content") as RectTransform;
        }

        /// <summary>
        /// Unlike the other Bind methods, this returns a new CombatHudVisual for one instance and
        /// accepts a null GameObject; in that case every field except GameObject ends up null.
        /// Emblem, rank and faction parts each try several paths in order and take the first that
        /// resolves, for example Binding/EmblemBadge, then Binding/ShowEmblem, then Binding/Emblem.
        /// </summary>
        public CombatHudVisual BindCombatHud(GameObject go)
        {
            CombatHudVisual view = new CombatHudVisual
            {
                GameObject = go,
                Root = go != null ? go.GetComponent<RectTransform>() : null,
                Name = Get<TMP_Text>(go, "Binding/Name"),
                Fill = Get<Image>(go, "Binding/HealthFill"),
                Health = Get<TMP_Text>(go, "Binding/HealthValue"),
                LevelRoot = Find(go, "Binding/LevelBadge") as RectTransform,
                Level = Get<TMP_Text>(go, "Binding/LevelBadge/Level"),
                EmblemRoot = Optional<RectTransform>(go, "Binding/EmblemBadge")
                          ?? Optional<RectTransform>(go, "Binding/ShowEmblem")
                          ?? Optional<RectTransform>(go, "Binding/Emblem"),
                EmblemIcon = Optional<Image>(go, "Binding/EmblemBadge/Icon")
                          ?? Optional<Image>(go, "Binding/ShowEmblem/Icon")
                          ?? Optional<Image>(go, "Binding/Emblem/Icon"),
                RankRoot = Optional<RectTransform>(go, "Binding/Title")
                         ?? Optional<RectTransform>(go, "Binding/ShowRank")
                         ?? Optional<RectTransform>(go, "Binding/Rank"),
                RankText = Optional<TMP_Text>(go, "Binding/Title")
                        ?? Optional<TMP_Text>(go, "Binding/ShowRank/Text")
                        ?? Optional<TMP_Text>(go, "Binding/Rank/Text"),
                FactionRoot = Optional<RectTransform>(go, "Binding/FactionFrame")
                            ?? Optional<RectTransform>(go, "Binding/Faction"),
                FactionText = Optional<TMP_Text>(go, "Binding/FactionFrame/FactionText")
                           ?? Optional<TMP_Text>(go, "Binding/Faction/Text"),
                EnemyOrb = Optional<RectTransform>(go, "Binding/EnemyOrb"),
                FriendOrb = Optional<RectTransform>(go, "Binding/FriendOrb")
            };
            // When no dedicated child holds the icon or text, the component on the badge root
            // itself is used. This is how a RankRoot found at Binding/Title can also serve as the
            // rank text.
            if (view.EmblemIcon == null && view.EmblemRoot != null) view.EmblemIcon = view.EmblemRoot.GetComponent<Image>();
            if (view.RankText == null && view.RankRoot != null) view.RankText = view.RankRoot.GetComponent<TMP_Text>();
            if (view.FactionText == null && view.FactionRoot != null) view.FactionText = view.FactionRoot.GetComponent<TMP_Text>();
            // All optional badges and both orbs are deactivated, so a freshly bound visual starts
            // with none of them showing.
            if (view.EmblemRoot != null) view.EmblemRoot.gameObject.SetActive(false);
            if (view.RankRoot != null) view.RankRoot.gameObject.SetActive(false);
            if (view.FactionRoot != null) view.FactionRoot.gameObject.SetActive(false);
            if (view.EnemyOrb != null) view.EnemyOrb.gameObject.SetActive(false);
            if (view.FriendOrb != null) view.FriendOrb.gameObject.SetActive(false);
            return view;
        }

        /// <summary>
        /// Builds the view for one status row. Each pooled row gets its own StatusRowView, with
        /// Icon, Name and Timer resolved under that row's Binding child.
        /// </summary>
        public StatusRowView BindStatusRow(GameObject go)
        {
            return new StatusRowView
            {
                GameObject = go,
                Icon = Get<Image>(go, "Binding/Icon"),
                Name = Get<TMP_Text>(go, "Binding/Name"),
                Timer = Get<TMP_Text>(go, "Binding/Timer")
            };
        }

        /// <summary>
        /// Unlike Get, this never logs, so it suits paths a prefab may legitimately lack.
        /// </summary>
        private TComponent Optional<TComponent>(GameObject go, string path) where TComponent : Component
        {
            // A null GameObject yields null without any lookup. Otherwise the path is resolved
            // relative to go's transform by BindingPaths.Find, and no warning is ever written.
            Transform tr = go != null ? BindingPaths.Find(go.transform, path) : null;
            return tr != null ? tr.GetComponent<TComponent>() : null;
        }

        private Transform Find(GameObject go, string path)
        {
            Transform tr = go != null ? BindingPaths.Find(go.transform, path) : null;
            // The message uses go?.name, so a null GameObject still logs the path instead of
            // throwing.
            if (tr == null && _config.DebugBindings.Value)
                _log.LogWarning("[BGH] Missing prefab binding: " + go?.name + "/" + path);
            return tr;
        }

        /// <summary>
        /// With debugging on, a missing transform is logged twice: once by Find as a missing
        /// binding and once here as a missing component.
        /// </summary>
        private TComponent Get<TComponent>(GameObject go, string path) where TComponent : Component
        {
            Transform tr = Find(go, path);
            // Null either when the transform is missing or when it carries no component of this
            // type; both cases reach the warning below.
            TComponent component = tr != null ? tr.GetComponent<TComponent>() : null;
            if (component == null && _config.DebugBindings.Value)
                _log.LogWarning("[BGH] Missing " + typeof(TComponent).Name + ": " + go?.name + "/" + path);
            return component;
        }
    }
}
