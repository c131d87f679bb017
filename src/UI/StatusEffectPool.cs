/*
 * Keeps a growing pool of bound status rows under the status panel's Content and mirrors a list of
 * status effects into them. The constructor creates one sample row to measure row height and panel
 * padding, and keeps it as the first pooled row. Sync rebinds rows only when the visible effects
 * differ in count or by reference; otherwise it only resizes and updates timers. TickTimers can
 * also be called on its own between syncs. Each row caches its last icon, name and whole-second
 * timer, so sprites and text are written only when they change.
 */
using System;
using System.Collections.Generic;
using ZalraRo.Config;
using ZalraRo.Data;
using UnityEngine;

namespace ZalraRo.UI
{
    /// <summary>
    /// Pooled status-effect list that reuses bound rows and resizes its panel in place.
    /// </summary>
    internal sealed class StatusEffectPool
    {
        /// <summary>
        /// This height, together with the padding, is subtracted from the viewport height when
        /// working out how tall the panel may grow.
        /// </summary>
        private const float EquipmentBaselineY = 290f;

        private readonly OverlayView _view;
        private readonly GalaxyHudConfig _config;
        private readonly PrefabOverlayAssembler _assembler;
        private int _activeCount;
        private readonly float _rowHeight;
        private readonly float _padding;
        private readonly List<StatusRowView> _rows = new List<StatusRowView>(24);

        public StatusEffectPool(OverlayView view, GalaxyHudConfig config, PrefabOverlayAssembler assembler)
        {
            _view = view;
            _config = config;
            _assembler = assembler;
            RectTransform content = view.Statuses.Content;
            GameObject sample = assembler.InstantiateStatusEntry(content);
            // Row height comes from the sample's rect, or 48 when no sample could be instantiated.
            // Padding is how much taller the panel root is than its Content, or 30 when either is
            // missing.
            _rowHeight = sample != null ? ((RectTransform)sample.transform).rect.height : 48f;
            _padding = view.Statuses.Root != null && content != null
                ? view.Statuses.Root.rect.height - content.rect.height : 30f;
            if (sample != null)
            {
                StatusRowView row = assembler.Binder.BindStatusRow(sample);
                sample.SetActive(false);
                _rows.Add(row);
            }
        }

        public void Sync(IReadOnlyList<StatusEffect> effects)
        {
            if (_view.Statuses.Content == null) return;
            // The cap is at least one even if the setting is zero or negative. For example, 5
            // effects with a limit of 3 gives 3, and 0 effects gives 0, which hides the panel.
            int count = Mathf.Min(effects != null ? effects.Count : 0,
                                  Mathf.Max(1, _config.MaxStatusEffects.Value));
            if (Matches(effects, count))
            {
                ResizePanel();
                TickTimers();
                return;
            }

            Ensure(count);
            // Ensure can stop early when a row cannot be created, so the active count is capped by
            // the rows that actually exist.
            _activeCount = Mathf.Min(count, _rows.Count);
            ResizePanel();
            for (int i = 0; i < _rows.Count; i++)
            {
                StatusRowView row = _rows[i];
                bool active = i < _activeCount;
                if (row.GameObject != null && row.GameObject.activeSelf != active) row.GameObject.SetActive(active);
                if (!active) { row.Effect = null; continue; }

                StatusEffect effect = effects[i];
                // A different effect object in this row clears the cached seconds, so its timer
                // text is rewritten even if the value matches.
                if (!ReferenceEquals(row.Effect, effect)) row.LastSeconds = int.MinValue;
                row.Effect = effect;
                Sprite icon = effect != null ? effect.m_icon : null;
                if (row.LastIcon != icon && row.Icon != null) { row.LastIcon = icon; row.Icon.sprite = icon; }
                if (row.Icon != null)
                {
                    bool visible = icon != null;
                    if (row.Icon.enabled != visible) row.Icon.enabled = visible;
                }
                string name = effect != null ? DirectPlayerDataSource.Localize(effect.m_name) : string.Empty;
                if (!string.Equals(row.LastName, name, StringComparison.Ordinal) && row.Name != null)
                { row.LastName = name; row.Name.text = name; }
                TickRowTimer(row);
            }
        }

        private void ResizePanel()
        {
            RectTransform root = _view.Statuses.Root;
            RectTransform content = _view.Statuses.Content;
            if (root == null || content == null) return;
            bool visible = _activeCount > 0;
            if (root.gameObject.activeSelf != visible) root.gameObject.SetActive(visible);
            float viewport = _view.RootRect != null ? _view.RootRect.rect.height : 1080f;
            float natural = _activeCount * _rowHeight;
            // The panel may use the viewport height minus the baseline and padding, but never less
            // than one row. Example with a 1080 viewport, 30 padding and 48 px rows: 20 rows give
            // natural 960, available 760 and fit 0.7917. The panel becomes 790 tall, while Content
            // stays 960 tall and is scaled by 0.7917.
            float available = Mathf.Max(_rowHeight, viewport - EquipmentBaselineY - _padding);
            float fit = natural > available ? available / natural : 1f;
            float target = natural * fit + _padding;
            // Sizes are written only when they differ by more than 0.1, so an unchanged size is
            // not reassigned on every call.
            if (Mathf.Abs(root.rect.height - target) > 0.1f)
                root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, target);
            if (Mathf.Abs(content.rect.height - natural) > 0.1f)
                content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, natural);
            Vector3 scale = new Vector3(fit, fit, 1f);
            if (content.localScale != scale) content.localScale = scale;
        }

        public void TickTimers()
        {
            for (int i = 0; i < _activeCount && i < _rows.Count; i++) TickRowTimer(_rows[i]);
        }

        private bool Matches(IReadOnlyList<StatusEffect> effects, int count)
        {
            // A count larger than the pool can never match, which forces the full path that grows
            // the pool.
            if (count != _activeCount || count > _rows.Count) return false;
            for (int i = 0; i < count; i++)
                if (!ReferenceEquals(_rows[i].Effect, effects[i])) return false;
            return true;
        }

        private static void TickRowTimer(StatusRowView row)
        {
            if (row == null || row.Timer == null) return;
            StatusEffect effect = row.Effect;
            if (effect == null) { if (!string.IsNullOrEmpty(row.Timer.text)) row.Timer.text = string.Empty; row.LastFinite = false; row.LastSeconds = int.MinValue; return; }
            float remaining = effect.GetRemaningTime();
            // Negative or very large remaining times are treated as having no countdown and show
            // empty text.
            bool finite = remaining >= 0f && remaining < 999999f;
            if (!finite)
            {
                if (row.LastFinite || !string.IsNullOrEmpty(row.Timer.text)) row.Timer.text = string.Empty;
                row.LastFinite = false;
                row.LastSeconds = int.MinValue;
                return;
            }
            // Rounds up, so 61.2 s shows 1:02 and a value just above zero still shows 0:01. The
            // text is rebuilt only when the whole second changes.
            int seconds = Mathf.Max(0, Mathf.CeilToInt(remaining));
            if (row.LastFinite && row.LastSeconds == seconds) return;
            row.LastFinite = true;
            row.LastSeconds = seconds;
            row.Timer.text = FormatClock(seconds);
        }

        private void Ensure(int count)
        {
            while (_rows.Count < count)
            {
                GameObject clone = _assembler.InstantiateStatusEntry(_view.Statuses.Content);
                // Stops without error if instantiation or binding fails, leaving the pool smaller
                // than requested.
                if (clone == null) return;
                StatusRowView row = _assembler.Binder.BindStatusRow(clone);
                if (row == null) return;
                _rows.Add(row);
            }
        }

        private static string FormatClock(int totalSeconds)
        {
            // Minutes are not wrapped into hours, so 3725 seconds gives 62:05.
            return (totalSeconds / 60) + ":" + (totalSeconds % 60).ToString("00");
        }
    }
}
