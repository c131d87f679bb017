/*
 * Pushes per-frame snapshot data for resources, hotbar, context slot, forsaken power, foods, carry
 * weight, XP and navigation into a prebuilt overlay view. Each view object keeps its own Last*
 * cache fields and, for most sections, an Initialized flag, so the first call writes everything
 * and later calls write only what differs. Foods split binding from ticking: SyncFoods binds a
 * food object to a slot, and TickFoodTimers later reads the remaining time from that bound object.
 * Status effects are handed to a StatusEffectPool built from the same view, config and assembler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZalraRo.Compatibility;
using ZalraRo.Config;
using ZalraRo.Data;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRo.UI
{
    // Writes only changed numbers/sprites/components. Every comparison happens
    // before a Unity property setter.
    internal sealed class CachedOverlayPresenter
    {
        private readonly OverlayView _view;
        private readonly GalaxyHudConfig _config;
        private readonly StatusEffectPool _statuses;

        /// <summary>
        /// Builds the status effect pool over the same view and config, so status rows live inside
        /// this overlay.
        /// </summary>
        public CachedOverlayPresenter(
            OverlayView view,
            GalaxyHudConfig config,
            PrefabOverlayAssembler assembler)
        {
            _view = view;
            _config = config;
            _statuses = new StatusEffectPool(view, config, assembler);
        }

        /// <summary>
        /// Uses non-short-circuit |= so all four bars are applied on every call, and returns true
        /// if any bar's fill or text was rewritten.
        /// </summary>
        public bool ApplyResources(ResourceSnapshot s)
        {
            bool changed = false;
            changed |= ApplyResource(_view.Health, s.Health, s.MaxHealth);
            changed |= ApplyResource(_view.Stamina, s.Stamina, s.MaxStamina);
            changed |= ApplyResource(_view.Eitr, s.Eitr, s.MaxEitr);
            changed |= ApplyResource(_view.Adrenaline, s.Adrenaline, s.MaxAdrenaline);
            return changed;
        }

        private bool ApplyResource(ResourceBarView view, float current, float max)
        {
            if (view == null)
                return false;

            // A non-positive max gives an empty bar instead of dividing by zero; for example 75 of
            // 150 gives 0.5, and 200 of 150 clamps to 1.
            float fill = max > 0f ? Mathf.Clamp01(current / max) : 0f;
            bool changed = SetFill(view.Fill, ref view.LastFill, fill);

            // Rounds up so a fraction still shows as alive, for example 0.2 becomes 1 and 99.1
            // becomes 100; negatives clamp to 0 first.
            int intCurrent = Mathf.CeilToInt(Mathf.Max(0f, current));
            int intMax = Mathf.CeilToInt(Mathf.Max(0f, max));
            bool exact = _config.ShowExactResourceValues.Value;
            // The exact-values config flag is part of the comparison, so toggling it rewrites the
            // text even when the numbers are unchanged.
            if (view.Value != null &&
                (!view.Initialized || view.LastCurrent != intCurrent || view.LastMax != intMax || view.LastShowExact != exact))
            {
                view.LastCurrent = intCurrent;
                view.LastMax = intMax;
                view.LastShowExact = exact;
                view.Value.text = exact ? string.Format("{0} / {1}", intCurrent, intMax) : string.Empty;
                changed = true;
            }

            // Set even when the view has no text, because the fill cache in SetFill tracks its own
            // first write.
            view.Initialized = true;
            return changed;
        }

        public void ApplyHotbar(HotbarSlotSnapshot[] slots)
        {
            if (slots == null)
                return;

            // Iterates over the view's slots and indexes the snapshot array with the same index,
            // so the array must be at least as long as the view's hotbar.
            for (int i = 0; i < _view.Hotbar.Length; i++)
            {
                HotbarSlotView slot = _view.Hotbar[i];
                if (slot == null)
                    continue;

                HotbarSlotSnapshot s = slots[i];
                if (slot.Icon != null && (!slot.Initialized || slot.LastIcon != s.Icon))
                {
                    slot.LastIcon = s.Icon;
                    slot.Icon.sprite = s.Icon;
                }

                if (slot.Icon != null)
                {
                    bool visible = s.HasItem && s.Icon != null;
                    // Compared against the component's live enabled state, not against a cached
                    // value.
                    if (!slot.Initialized || slot.Icon.enabled != visible)
                        slot.Icon.enabled = visible;
                }

                // Quantity and durability are mutually exclusive: a stack above 1 shows the count,
                // and a single item that uses durability shows the bar, otherwise neither is
                // shown.
                bool showQuantity = s.HasItem && s.Stack > 1;
                bool showDurability = s.HasItem && s.Stack == 1 && s.UsesDurability;

                // The count plate and durability plate are independent child
                // visuals on the slot.
                SetPanelVisible(slot.QuantityPanel, showQuantity);
                SetPanelVisible(slot.DurabilityPanel, showDurability);

                // HasItem is part of the check so that losing the item clears the count text even
                // if the stack number stays the same.
                if (slot.Count != null && (!slot.Initialized || slot.LastStack != s.Stack || slot.LastHasItem != s.HasItem))
                {
                    slot.LastStack = s.Stack;
                    slot.Count.text = s.HasItem && s.Stack > 1 ? s.Stack.ToString() : string.Empty;
                }

                if (slot.SelectedFrame != null && (!slot.Initialized || slot.LastSelected != s.Selected))
                {
                    slot.LastSelected = s.Selected;
                    // The frame lights only when the slot holds an item and is selected.
                    slot.SelectedFrame.enabled = s.HasItem && s.Selected;
                }

                // An empty slot resolves its rarity visual from a null item.
                ApplyRarity(slot.RarityGlow, slot.RarityOutline, ref slot.LastRarityVisual, s.HasItem ? s.Item : null);

                // While the durability plate is hidden the fill is not written; the 0.001
                // tolerance skips tiny float drift.
                if (showDurability && slot.DurabilityFill != null &&
                    (!slot.Initialized || Mathf.Abs(slot.LastDurability - s.Durability01) > 0.001f))
                {
                    slot.LastDurability = s.Durability01;
                    slot.DurabilityFill.fillAmount = s.Durability01;
                }

                // Written after the count check, because that check compares against the previous
                // frame's HasItem.
                slot.LastHasItem = s.HasItem;

                slot.Initialized = true;
            }
        }

        /// <summary>
        /// Compares against the object's live activeSelf, so the state is correct even if something
        /// else toggled the panel.
        /// </summary>
        private static void SetPanelVisible(RectTransform panel, bool visible)
        {
            if (panel != null && panel.gameObject.activeSelf != visible)
                panel.gameObject.SetActive(visible);
        }

        public void ApplyContext(ContextSlotSnapshot data)
        {
            ContextSlotView v = _view.Context;
            if (v.Root == null)
                return;

            // The root and decoration root are shown or hidden together, and each SetActive runs
            // only when its live state differs.
            if (!v.Initialized || v.LastVisible != data.Visible)
            {
                v.LastVisible = data.Visible;
                if (v.Root.gameObject.activeSelf != data.Visible)
                    v.Root.gameObject.SetActive(data.Visible);
                if (v.DecorationRoot != null && v.DecorationRoot.gameObject.activeSelf != data.Visible)
                    v.DecorationRoot.gameObject.SetActive(data.Visible);
            }

            // When hidden, the remaining caches are left as they were, so the next visible frame
            // compares against the last visible values.
            if (!data.Visible)
            {
                v.Initialized = true;
                return;
            }

            // The item is compared by reference, so a different item instance with the same sprite
            // still rebinds.
            if (v.Icon != null && (!v.Initialized || !ReferenceEquals(v.LastItem, data.Item) || v.LastIcon != data.Icon))
            {
                v.LastItem = data.Item;
                v.LastIcon = data.Icon;
                v.Icon.sprite = data.Icon;
            }

            if (v.Icon != null)
            {
                bool icon = data.Icon != null;
                if (v.Icon.enabled != icon)
                    v.Icon.enabled = icon;
            }

            bool showQuantity = data.Stack > 1;
            bool showDurability = data.Stack == 1 && data.UsesDurability;
            SetPanelVisible(v.QuantityPanel, showQuantity);
            SetPanelVisible(v.DurabilityPanel, showDurability);

            if (v.Count != null && (!v.Initialized || v.LastStack != data.Stack))
            {
                v.LastStack = data.Stack;
                v.Count.text = showQuantity ? data.Stack.ToString() : string.Empty;
            }

            ApplyRarity(v.RarityGlow, v.RarityOutline, ref v.LastRarityVisual, data.Item);

            // The durability back and fill images follow the same flag as the durability panel.
            if (v.DurabilityBack != null && v.DurabilityBack.enabled != showDurability)
                v.DurabilityBack.enabled = showDurability;

            if (v.DurabilityFill != null && v.DurabilityFill.enabled != showDurability)
                v.DurabilityFill.enabled = showDurability;

            if (showDurability && v.DurabilityFill != null &&
                (!v.Initialized || Mathf.Abs(v.LastDurability - data.Durability01) > 0.001f))
            {
                v.LastDurability = data.Durability01;
                v.DurabilityFill.fillAmount = data.Durability01;
            }

            v.Initialized = true;
        }

        public void ApplyForsaken(ForsakenPowerSnapshot data)
        {
            ForsakenSlotView v = _view.Forsaken;
            if (v.Root == null)
                return;

            if (!v.Initialized || v.LastVisible != data.Visible)
            {
                v.LastVisible = data.Visible;
                if (v.Root.gameObject.activeSelf != data.Visible)
                    v.Root.gameObject.SetActive(data.Visible);
                if (v.DecorationRoot != null && v.DecorationRoot.gameObject.activeSelf != data.Visible)
                    v.DecorationRoot.gameObject.SetActive(data.Visible);
            }

            if (!data.Visible)
            {
                v.Initialized = true;
                return;
            }

            // Falls back to the view's own icon when the snapshot carries none; the icon is
            // disabled only if both are null.
            Sprite resolvedIcon = data.Icon != null ? data.Icon : v.FallbackIcon;
            if (v.Icon != null && (!v.Initialized || v.LastIcon != resolvedIcon))
            {
                v.LastIcon = resolvedIcon;
                v.Icon.sprite = resolvedIcon;
            }
            if (v.Icon != null && v.Icon.enabled != (resolvedIcon != null))
                v.Icon.enabled = resolvedIcon != null;

            // With no usable maximum the remaining time becomes the maximum, so 5 s remaining with
            // maximum 0 gives a full mask. With maximum 120 and 30 remaining the mask is 0.25, and
            // at or below 0.01 s remaining the mask is 0.
            float maximum = data.CooldownMaximum > 0.01f
                ? data.CooldownMaximum
                : Mathf.Max(data.CooldownRemaining, 0.01f);
            float mask = data.CooldownRemaining > 0.01f
                ? Mathf.Clamp01(data.CooldownRemaining / maximum)
                : 0f;

            // The 0.0025 tolerance limits fill writes to steps of about a quarter percent.
            if (v.CooldownMask != null && (!v.Initialized || Mathf.Abs(v.LastMask - mask) > 0.0025f))
            {
                v.LastMask = mask;
                v.CooldownMask.fillAmount = mask;
            }

            bool cooldown = data.CooldownRemaining > 0.01f;
            if (v.CooldownMask != null && v.CooldownMask.enabled != cooldown)
                v.CooldownMask.enabled = cooldown;

            // Rounds up, so 4.2 s shows 5s and 75 s shows 1:15.
            int seconds = cooldown ? Mathf.CeilToInt(data.CooldownRemaining) : 0;
            if (v.Timer != null && (!v.Initialized || v.LastSeconds != seconds))
            {
                v.LastSeconds = seconds;
                v.Timer.text = cooldown ? FormatShortTime(seconds) : string.Empty;
            }

            v.Initialized = true;
        }

        /// <summary>
        /// Needs at least three entries; any beyond the third are ignored.
        /// </summary>
        public void SyncFoods(FoodSnapshot[] foods)
        {
            if (foods == null || foods.Length < 3)
                return;

            SyncFood(_view.FoodCarry.Slot1, foods[0]);
            SyncFood(_view.FoodCarry.Slot2, foods[1]);
            SyncFood(_view.FoodCarry.Slot3, foods[2]);
        }

        private static void SyncFood(FoodSlotView view, FoodSnapshot data)
        {
            if (view == null)
                return;

            // Rebinds when the food object, its icon or its visibility changed, or on the first
            // call.
            bool rebind = !view.Initialized ||
                          !ReferenceEquals(view.BoundFood, data.Food) ||
                          view.LastIcon != data.Icon ||
                          view.LastVisible != data.Visible;
            if (rebind)
            {
                view.BoundFood = data.Food;
                view.LastIcon = data.Icon;
                view.LastVisible = data.Visible;
                if (view.Icon != null)
                {
                    view.Icon.sprite = data.Icon;
                    view.Icon.enabled = data.Visible && data.Icon != null;
                }
                // int.MinValue cannot equal any clamped seconds value, so the timer text is
                // rewritten on the next tick.
                view.LastSeconds = int.MinValue;
                view.Initialized = true;
            }

            // Ticks immediately so a newly bound food shows its time in the same call.
            TickFoodTimer(view);
        }

        /// <summary>
        /// Reads only from foods bound by an earlier SyncFoods, so it can run more often than the
        /// sync without a new snapshot.
        /// </summary>
        public void TickFoodTimers()
        {
            TickFoodTimer(_view.FoodCarry.Slot1);
            TickFoodTimer(_view.FoodCarry.Slot2);
            TickFoodTimer(_view.FoodCarry.Slot3);
        }

        private static void TickFoodTimer(FoodSlotView view)
        {
            if (view == null || view.Timer == null)
                return;

            // Reads the live m_time from the bound food object rather than from a snapshot, so the
            // countdown advances between syncs.
            global::Player.Food food = view.BoundFood;
            if (food == null)
            {
                if (!string.IsNullOrEmpty(view.Timer.text))
                    view.Timer.text = string.Empty;
                view.LastSeconds = int.MinValue;
                return;
            }

            // Rounds up and clamps at zero, for example 125.3 becomes 126 and is shown as 2:06.
            int seconds = Mathf.Max(0, Mathf.CeilToInt(food.m_time));
            if (view.LastSeconds == seconds)
                return;

            view.LastSeconds = seconds;
            view.Timer.text = FormatClock(seconds);
        }

        public void ApplyCarry(CarrySnapshot data)
        {
            FoodCarryView v = _view.FoodCarry;

            // Compares weights in tenths to match the one-decimal display, for example 123.45
            // becomes 1235.
            int weight = Mathf.RoundToInt(data.Weight * 10f);
            int maxWeight = Mathf.RoundToInt(data.MaxWeight * 10f);
            if (v.Weight != null && (v.LastWeight != weight || v.LastMaxWeight != maxWeight))
            {
                v.LastWeight = weight;
                v.LastMaxWeight = maxWeight;
                v.Weight.text = data.Weight.ToString("0.#", CultureInfo.CurrentCulture) + " / " +
                                data.MaxWeight.ToString("0.#", CultureInfo.CurrentCulture) + " kg";
            }

            if (v.Slots != null && (v.LastOccupiedSlots != data.OccupiedSlots || v.LastTotalSlots != data.TotalSlots))
            {
                v.LastOccupiedSlots = data.OccupiedSlots;
                v.LastTotalSlots = data.TotalSlots;
                v.Slots.text = string.Format("{0} / {1}",
                    data.OccupiedSlots, data.TotalSlots);
            }
        }

        public void ApplyXp(XpSnapshot data)
        {
            XpView v = _view.Xp;
            // Progress is cached in hundredths of a percent, for example 0.12345 becomes 1235;
            // unknown progress uses -1 so a switch between known and unknown always differs.
            int progressCache = data.Known ? Mathf.RoundToInt(Mathf.Clamp01(data.Progress01) * 10000f) : -1;

            // Known is compared here and in the next check, and it is stored only after both so
            // each one sees the previous value.
            if (!v.Initialized || v.LastLevel != data.Level || v.LastKnown != data.Known)
            {
                v.LastLevel = data.Level;
                if (v.Level != null)
                    v.Level.text = data.Known ? data.Level.ToString() : "--";
            }

            if (!v.Initialized || v.LastPercentHundredths != progressCache || v.LastKnown != data.Known)
            {
                v.LastPercentHundredths = progressCache;
                if (v.Progress != null)
                    v.Progress.text = data.Known
                        ? (data.Progress01 * 100f).ToString("0.00", CultureInfo.CurrentCulture) + "%"
                        : "--";
            }

            // Unknown progress empties the bar.
            SetFill(v.Fill, ref v.LastFill, data.Known ? data.Progress01 : 0f);
            v.LastKnown = data.Known;
            v.Initialized = true;
        }

        public void ApplyNavigation(NavigationSnapshot data)
        {
            NavigationView v = _view.Navigation;

            if (v.Biome != null)
            {
                // Visibility follows the config every call; the text is compared and written only
                // while shown, and a null biome name displays as empty.
                bool show = _config.ShowBiome.Value;
                if (v.Biome.gameObject.activeSelf != show)
                    v.Biome.gameObject.SetActive(show);
                if (show && !string.Equals(v.LastBiome, data.BiomeName, StringComparison.Ordinal))
                {
                    v.LastBiome = data.BiomeName;
                    v.Biome.text = data.BiomeName ?? string.Empty;
                }
            }

            if (v.Coordinates != null)
            {
                bool show = _config.ShowCoordinates.Value;
                if (v.Coordinates.gameObject.activeSelf != show)
                    v.Coordinates.gameObject.SetActive(show);
                if (show && (v.LastX != data.X || v.LastZ != data.Z || v.LastY != data.Y))
                {
                    v.LastX = data.X;
                    v.LastZ = data.Z;
                    v.LastY = data.Y;
                    v.Coordinates.text = string.Format("x: {0}  y: {1}  z: {2}", data.X, data.Y, data.Z);
                }
            }

            // A negative minute shows placeholders; otherwise, for example, 615 becomes 10:15.
            if (v.WorldTime != null && v.LastMinute != data.MinuteOfDay)
            {
                v.LastMinute = data.MinuteOfDay;
                v.WorldTime.text = data.MinuteOfDay < 0 ? "--:--" : string.Format("{0:00}:{1:00}", data.MinuteOfDay / 60, data.MinuteOfDay % 60);
            }

            // A NaN cache means no rotation has been written yet; DeltaAngle handles wraparound,
            // so 359 against 1 counts as 2 degrees, below which the 0.25 tolerance skips the
            // write.
            if (v.WindIcon != null && (float.IsNaN(v.LastWindAngle) || Mathf.Abs(Mathf.DeltaAngle(v.LastWindAngle, data.WindAngle)) > 0.25f))
            {
                v.LastWindAngle = data.WindAngle;
                // Rotates around z from the rotation authored in the prefab, minus the wind angle.
                v.WindIcon.rectTransform.localRotation = Quaternion.Euler(0f, 0f, v.AuthoredWindRotation - data.WindAngle);
            }
        }

        /// <summary>
        /// Status rows are handled entirely by the pool: Sync rebinds the effects list and
        /// TickTimers refreshes their countdowns.
        /// </summary>
        public void SyncStatuses(IReadOnlyList<StatusEffect> effects) => _statuses.Sync(effects);
        public void TickStatusTimers() => _statuses.TickTimers();

        public void SetHotbarVisible(bool visible)
        {
            if (_view.HotbarRoot != null && _view.HotbarRoot.gameObject.activeSelf != visible)
                _view.HotbarRoot.gameObject.SetActive(visible);
        }

        public void SetAllVisible(bool visible)
        {
            if (_view.Root != null && _view.Root.activeSelf != visible)
                _view.Root.SetActive(visible);
        }

        /// <summary>
        /// Compares the whole visual state with Equals and returns early on a match. Each component
        /// is enabled only when the state is enabled and its color has non-zero alpha, and colors
        /// are written only to enabled components.
        /// </summary>
        private static void ApplyRarity(Image image, Outline outline, ref RarityVisualState previous, ItemDrop.ItemData item)
        {
            RarityVisualState next = BrivovelItemRarityCompat.GetVisual(item);
            if (previous.Equals(next))
                return;

            previous = next;
            if (image != null)
            {
                image.enabled = next.Enabled && next.Gradient.a > 0f;
                if (image.enabled) image.color = next.Gradient;
            }
            if (outline != null)
            {
                outline.enabled = next.Enabled && next.Outline.a > 0f;
                if (outline.enabled)
                {
                    outline.effectColor = next.Outline;
                    outline.effectDistance = next.Distance;
                    outline.useGraphicAlpha = false;
                }
            }
        }

        /// <summary>
        /// A negative cache marks "never written", so the first call writes; the value is clamped
        /// first and changes within 0.001 are skipped. Returns whether the image was written.
        /// </summary>
        private static bool SetFill(Image image, ref float cache, float value)
        {
            if (image == null)
                return false;
            value = Mathf.Clamp01(value);
            if (cache >= 0f && Mathf.Abs(cache - value) <= 0.001f)
                return false;
            cache = value;
            image.fillAmount = value;
            return true;
        }

        /// <summary>
        /// Minutes are not wrapped into hours, so 3700 gives 61:40.
        /// </summary>
        private static string FormatClock(int totalSeconds)
            => string.Format("{0}:{1:00}", totalSeconds / 60, totalSeconds % 60);

        /// <summary>
        /// Under a minute it shows plain seconds, for example 42s; from 60 it switches to the clock
        /// form.
        /// </summary>
        private static string FormatShortTime(int totalSeconds)
            => totalSeconds >= 60 ? FormatClock(totalSeconds) : string.Format("{0}s", totalSeconds);
    }
}
