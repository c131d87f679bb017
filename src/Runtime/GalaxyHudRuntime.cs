/*
 * Drives the custom HUD overlay: it builds the overlay from AssetBundle prefabs onto the game's
 * Hud, feeds it local player data, and hands the vanilla HUD back when disabled or when assembly
 * fails. Game hooks call the Notify methods, which mostly raise DirtyFlags or reset a sample
 * deadline. Tick, called repeatedly, applies pending flags in ProcessDirty and then polls at
 * configured rates in SampleContinuous. GetRecommendedSchedulerDelay tells the caller how long to
 * wait before the next Tick. The view, the presenter and the player binding are torn down together
 * and rebuilt through Rebuild when the Hud instance, the bundle or the configuration changes.
 */
using System;
using System.Collections.Generic;
using ZalraRo.Compatibility;
using ZalraRo.Config;
using ZalraRo.Data;
using ZalraRo.UI;
using BepInEx.Logging;
using UnityEngine;

namespace ZalraRo.Runtime
{
    internal sealed class GalaxyHudRuntime : IDisposable
    {
        private readonly GalaxyHudConfig _config;
        private readonly ManualLogSource _log;
        private readonly AssetBundleLoader _bundleLoader;
        private readonly PrefabCatalog _catalog;
        private readonly PrefabOverlayAssembler _assembler;
        private readonly DirectPlayerDataSource _data;
        private readonly VanillaHudBridge _vanilla;
        private readonly CombatHudAttachmentManager _combat;
        /// <summary>
        /// Reused buffers the data source fills on each update, so sampling needs no new arrays per
        /// tick: eight hotbar slots, three food slots and a list with an initial capacity of 24
        /// status effects.
        /// </summary>
        private readonly HotbarSlotSnapshot[] _hotbarScratch = new HotbarSlotSnapshot[8];
        private readonly FoodSnapshot[] _foodScratch = new FoodSnapshot[3];
        private readonly List<StatusEffect> _statusScratch = new List<StatusEffect>(24);

        private Hud _hud;
        private Player _player;
        private Inventory _subscribedInventory;
        private OverlayView _view;
        private CachedOverlayPresenter _presenter;
        /// <summary>
        /// Last known inventory state, kept even while inactive so EnableRuntime and Rebuild can
        /// apply it to a fresh view.
        /// </summary>
        private bool _inventoryOpen;
        private bool _rebuildRequested;
        private bool _active;
        private bool _ready;
        /// <summary>
        /// Key state from the previous Tick, used for edge detection of the reload key.
        /// </summary>
        private bool _reloadKeyHeld;
        /// <summary>
        /// True while the guardian power cooldown is above 0.01 s; this speeds up both cooldown
        /// sampling and the recommended scheduler delay.
        /// </summary>
        private bool _forsakenCooldownActive;
        /// <summary>
        /// Earliest unscaled time for an automatic Rebuild when no view exists; it is pushed 5 s
        /// ahead after a failed build.
        /// </summary>
        private float _nextRebuildAttempt;
        private float _nextResourceSample;
        /// <summary>
        /// End of the fast resource window; while now is before it, resources are polled at
        /// FastResourceHz instead of IdleResourceHz.
        /// </summary>
        private float _resourceFastUntil;
        private float _nextCooldownSample;
        private float _nextTimerSample;
        private float _nextNavigationSample;
        /// <summary>
        /// Starts with every flag set, so the first ready Tick pushes a full update.
        /// </summary>
        private DirtyFlags _dirty = DirtyFlags.All;
        private bool _componentEnabled = true;
        /// <summary>
        /// int.MinValue marks the fingerprint as unknown, so the next timer pass sees a mismatch
        /// and redraws the hotbar.
        /// </summary>
        private int _lastHotbarVisualFingerprint = int.MinValue;

        /// <summary>
        /// Wires the pipeline loader → catalog → assembler; the combat manager shares the catalog
        /// and the assembler's binder. Nothing is built until Tick runs.
        /// </summary>
        public GalaxyHudRuntime(GalaxyHudConfig config, ManualLogSource log, string modDirectory)
        {
            _config = config;
            _log = log;
            _bundleLoader = new AssetBundleLoader(config, log, modDirectory);
            _catalog = new PrefabCatalog(_bundleLoader, log);
            _assembler = new PrefabOverlayAssembler(_catalog, config, log);
            _data = new DirectPlayerDataSource(config);
            _vanilla = new VanillaHudBridge(config);
            _combat = new CombatHudAttachmentManager(config, _catalog, _assembler.Binder, log);
        }

        /// <summary>
        /// The overlay counts as live only when it is built, active, component-enabled and enabled
        /// in config; every Suppress property also requires this, so none of them can be true while
        /// the overlay is not live.
        /// </summary>
        public bool Ready => _ready && _active && _componentEnabled && _config.Enabled.Value;
        public bool SuppressResources => Ready && _config.SuppressVanillaResources.Value;
        public bool SuppressFood => Ready && _config.SuppressVanillaFood.Value;
        public bool SuppressGuardianPower => Ready && _config.SuppressVanillaGuardianPower.Value;
        public bool SuppressStatuses => Ready && _config.SuppressVanillaStatusEffects.Value;

        /// <summary>
        /// Starts from the idle rate clamped to 2–20 Hz (0.05–0.5 s), slows to at least 0.2 s while
        /// nothing is bound, then takes the shortest interval any current need demands. Example:
        /// IdleHz 4 gives 0.25 s; inside a fast window with FastResourceHz 10 it drops to 0.1 s;
        /// hot reload caps it at 0.05 s. The result is always clamped to 0.025–0.5 s.
        /// </summary>
        public float GetRecommendedSchedulerDelay()
        {
            float poll = 1f / Mathf.Clamp(_config.SchedulerIdleHz.Value, 2f, 20f);
            if (!_active || !_ready || _player == null) poll = Mathf.Max(poll, 0.2f);
            float now = Time.unscaledTime;
            if (now < _resourceFastUntil) poll = Mathf.Min(poll, FastResourceInterval());
            if (_forsakenCooldownActive) poll = Mathf.Min(poll, CooldownInterval());
            if (_active && _combat.HasBindings)
                poll = Mathf.Min(poll, 1f / Mathf.Clamp(_config.CombatHudHz.Value, 1f, 20f));
            if (_config.EnableBundleHotReload.Value) poll = Mathf.Min(poll, 0.05f);
            return Mathf.Clamp(poll, 0.025f, 0.5f);
        }

        /// <summary>
        /// Clears the rebuild backoff, so if no view exists the next Tick retries assembly at once
        /// instead of waiting out the 5 s delay.
        /// </summary>
        public void NotifyHud(Hud hud) => _nextRebuildAttempt = 0f;

        public void NotifyHudDestroyed(Hud hud)
        {
            // A null hud falls through and tears down the current overlay; a destroyed Hud that is
            // not the bound one is ignored.
            if (hud != null && hud != _hud) return;
            DestroyOverlay();
            _hud = null;
        }

        public void NotifyMinimapAwake(Minimap minimap)
        {
            // While the overlay is not live the minimap is left alone; navigation sampling in Tick
            // binds Minimap.instance once the overlay is ready.
            if (_active && _ready) _vanilla.BindMinimap(minimap);
        }

        public void NotifyMinimapDestroyed(Minimap minimap) => _vanilla.MinimapDestroyed(minimap);

        public void NotifyPlayerSpawned(Player player)
        {
            // Only the local player is bound; spawns of other players are ignored.
            if (player != null && player == Player.m_localPlayer) BindPlayer(player);
        }

        public void NotifyPlayerDestroyed(Player player)
        {
            // Unbinds, which also unsubscribes from the inventory, only when the destroyed player
            // is the one currently bound.
            if (player != null && player == _player) BindPlayer(null);
        }

        public void SetInventoryOpen(bool open)
        {
            // The state is stored before the active check so it survives while the runtime is
            // disabled.
            _inventoryOpen = open;
            if (!_active) return;
            _presenter?.SetHotbarVisible(!open);
            _vanilla.SetInventoryOpen(open);
        }

        /// <summary>
        /// Flags only accumulate here; ProcessDirty applies and clears them on the next ready Tick.
        /// </summary>
        public void Invalidate(DirtyFlags flags) => _dirty |= flags;

        public void NotifyResourceActivity(Character character)
        {
            if (character == null) return;
            // A change on the local player goes to the overlay and switches resource polling into
            // its fast window; any other character only refreshes its combat HUD health.
            if (character == _player || character == Player.m_localPlayer)
            {
                _dirty |= DirtyFlags.Resources;
                RequestFastResources();
            }
            else _combat.RefreshHealth(character);
        }

        public void NotifyCharacterLevel(Character character)
        {
            if (character == null) return;
            if (character == _player || character == Player.m_localPlayer) _dirty |= DirtyFlags.Resources;
            else _combat.RefreshLevel(character);
        }

        public void NotifyEquipmentChanged(Humanoid humanoid)
        {
            // Equipment changes touch the hotbar, the context slot and the carry readout.
            if (humanoid != null && humanoid == Player.m_localPlayer)
                _dirty |= DirtyFlags.Hotbar | DirtyFlags.Context | DirtyFlags.Carry;
        }

        public void NotifyWeaponLoaded(Player player)
        {
            if (player != null && player == Player.m_localPlayer)
                _dirty |= DirtyFlags.Hotbar | DirtyFlags.Context;
        }

        public void NotifyFoodChanged(Player player)
        {
            if (player != null && player == Player.m_localPlayer)
            {
                _dirty |= DirtyFlags.Resources | DirtyFlags.Food | DirtyFlags.Carry;
                RequestFastResources();
            }
        }

        public void NotifyGuardianPowerChanged(Player player)
        {
            if (player != null && player == Player.m_localPlayer)
            {
                _dirty |= DirtyFlags.Forsaken;
                _nextCooldownSample = 0f;
            }
        }

        public void NotifySkillsChanged(Player player)
        {
            // The progress cache is invalidated for any player's skill change, but only a change
            // on the local player marks XP dirty.
            ZalraRoPlugin.Progress?.Invalidate();
            if (player != null && player == Player.m_localPlayer) _dirty |= DirtyFlags.Xp;
        }

        public void NotifySkillsChanged(Skills skills)
        {
            ZalraRoPlugin.Progress?.Invalidate();
            Player player = Player.m_localPlayer;
            // The Skills object is matched by reference against the local player's m_skills.
            if (player != null && player.m_skills == skills) _dirty |= DirtyFlags.Xp;
        }

        public void NotifyStatusEffectsChanged(SEMan seman)
        {
            Player player = Player.m_localPlayer;
            // The status effect manager is matched by reference; a status change marks resources
            // and carry dirty along with statuses, and starts fast resource polling.
            if (player != null && player.m_seman == seman)
            {
                _dirty |= DirtyFlags.Resources | DirtyFlags.Carry | DirtyFlags.Statuses;
                RequestFastResources();
            }
        }

        public void NotifyEnemyHudShown(EnemyHud enemyHud, Character character) =>
            _combat.OnShowHud(enemyHud, character);

        public void NotifyEnemyHudRemoving(Character character) => _combat.OnRemoveHud(character);

        public void NotifyEnemyHudAwake(EnemyHud enemyHud)
        {
            if (_active) _combat.AttachExisting(enemyHud);
        }

        public void NotifyEnemyHudDestroyed() => _combat.ResetPoolsForBundleReload();

        public void ConfigurationChanged()
        {
            // Deferred to the next active Tick, so several changes within one frame cost a single
            // rebuild.
            _rebuildRequested = true;
        }

        public void SetComponentEnabled(bool enabled)
        {
            // Disabling tears the runtime down at once. Re-enabling only lifts the gate: the next
            // Tick sees that config Enabled differs from _active and calls EnableRuntime.
            _componentEnabled = enabled;
            if (!enabled) DisableRuntime();
        }

        /// <summary>
        /// Runs in a fixed order: reload key, enable/disable sync, combat polling, pending rebuild,
        /// Hud swap detection, build with backoff, player binding and visibility, and finally dirty
        /// updates before timed sampling.
        /// </summary>
        public void Tick()
        {
            if (!_componentEnabled) return;
            // Read before the enabled check, so a reload works even while the overlay is off; the
            // view then stays empty until the runtime is enabled.
            HandleDeveloperReloadKey();
            bool enabled = _config.Enabled.Value;
            if (enabled != _active)
            {
                if (enabled) EnableRuntime();
                else DisableRuntime();
            }
            if (!_active) return;
            _combat.SetEnabled(true);
            _combat.Poll(Time.unscaledTime);
            if (_rebuildRequested)
            {
                _rebuildRequested = false;
                Rebuild();
            }
            // A reference comparison catches a replaced Hud: the overlay built on the old one is
            // destroyed and rebuilt below against the new one.
            if (!ReferenceEquals(_hud, Hud.instance))
            {
                DestroyOverlay();
                _hud = Hud.instance;
            }
            if (_hud == null)
            {
                _ready = false;
                return;
            }
            // Example: a failed build at t = 100 s blocks further automatic attempts until t = 105
            // s, unless NotifyHud clears the wait first.
            if ((_view == null || _view.Root == null) && Time.unscaledTime >= _nextRebuildAttempt)
            {
                Rebuild();
                if (!_ready) _nextRebuildAttempt = Time.unscaledTime + 5f;
            }
            if (!_ready || _presenter == null) return;

            Player current = Player.m_localPlayer;
            // Player.m_localPlayer can change without any Notify call, so it is polled here and
            // rebound on any mismatch, including a change to null.
            if (!ReferenceEquals(current, _player)) BindPlayer(current);
            if (_player == null)
            {
                _presenter.SetAllVisible(false);
                return;
            }

            // The overlay follows the active state of the vanilla HUD root, so hiding the game HUD
            // also hides the overlay; a missing root counts as visible.
            _presenter.SetAllVisible(_hud.m_rootObject == null || _hud.m_rootObject.activeInHierarchy);
            bool inventoryOpen = InventoryGui.IsVisible();
            // Inventory visibility is polled as well, so the hotbar shows or hides even without a
            // SetInventoryOpen call.
            if (inventoryOpen != _inventoryOpen) SetInventoryOpen(inventoryOpen);

            float now = Time.unscaledTime;
            // Dirty updates run first; their new deadlines can push the resource and cooldown
            // samples forward, so the same data is not read twice in one tick.
            ProcessDirty(now);
            SampleContinuous(now);
        }

        private void HandleDeveloperReloadKey()
        {
            // Turning hot reload off also clears the held state.
            if (!_config.EnableBundleHotReload.Value) { _reloadKeyHeld = false; return; }
            bool held = Input.GetKey(_config.ReloadBundleKey.Value);
            // Edge-triggered: the bundle reloads once per key press, not on every frame the key is
            // held.
            if (held && !_reloadKeyHeld) ReloadBundle();
            _reloadKeyHeld = held;
        }

        private void ProcessDirty(float now)
        {
            DirtyFlags dirty = _dirty;
            // With no player the flags stay set. Otherwise they are copied and cleared before any
            // update runs, so a flag raised during these updates is kept for the next tick.
            if (dirty == DirtyFlags.None || _player == null) return;
            _dirty = DirtyFlags.None;

            if ((dirty & DirtyFlags.Resources) != 0)
            {
                // A changed reading extends the fast window but never shortens it, and the next
                // poll is scheduled one fast interval later so SampleContinuous does not repeat
                // this read straight away.
                if (_presenter.ApplyResources(_data.ReadResources(_player)))
                    _resourceFastUntil = Mathf.Max(_resourceFastUntil, now + FastWindow());
                _nextResourceSample = now + FastResourceInterval();
            }
            if ((dirty & DirtyFlags.Hotbar) != 0)
            {
                _data.FillHotbar(_player, _hotbarScratch);
                _presenter.ApplyHotbar(_hotbarScratch);
                // Records the fingerprint of what was just drawn, so the timer pass redraws only
                // when it differs.
                _lastHotbarVisualFingerprint = _data.ComputeHotbarVisualFingerprint(_player);
            }
            if ((dirty & DirtyFlags.Context) != 0) _presenter.ApplyContext(_data.ReadContextSlot(_player));
            if ((dirty & DirtyFlags.Forsaken) != 0)
            {
                ForsakenPowerSnapshot snapshot = _data.ReadForsakenPower(_player);
                _presenter.ApplyForsaken(snapshot);
                // A cooldown above 0.01 s switches to CooldownHz sampling; otherwise the power is
                // checked once per second. Example: CooldownHz 10 gives one sample every 0.1 s.
                _forsakenCooldownActive = snapshot.CooldownRemaining > 0.01f;
                _nextCooldownSample = now + (_forsakenCooldownActive ? CooldownInterval() : 1f);
            }
            if ((dirty & DirtyFlags.Food) != 0)
            {
                _data.FillFoods(_player, _foodScratch);
                _presenter.SyncFoods(_foodScratch);
            }
            if ((dirty & DirtyFlags.Carry) != 0) _presenter.ApplyCarry(_data.ReadCarry(_player));
            if ((dirty & DirtyFlags.Xp) != 0) _presenter.ApplyXp(_data.ReadXp(_player));
            if ((dirty & DirtyFlags.Statuses) != 0)
            {
                _data.FillHudStatusEffects(_player, _statusScratch);
                _presenter.SyncStatuses(_statusScratch);
            }
            if ((dirty & DirtyFlags.Navigation) != 0)
            {
                // Rebinding each time picks up a Minimap that was created after the overlay.
                _vanilla.BindMinimap(Minimap.instance);
                _vanilla.SyncMinimapLayout();
                _presenter.ApplyNavigation(_data.ReadNavigation(_player));
            }
        }

        /// <summary>
        /// Four groups run on independent deadlines: resources, power cooldown, the timer-driven
        /// readouts, and navigation.
        /// </summary>
        private void SampleContinuous(float now)
        {
            if (now >= _nextResourceSample)
            {
                bool changed = _presenter.ApplyResources(_data.ReadResources(_player));
                // Unlike ProcessDirty, a change here restarts the window from now. Example:
                // FastResourceHz 10, IdleResourceHz 2 and a 1 s window; after a change at t = 0,
                // resources are read every 0.1 s until t = 1, then every 0.5 s.
                if (changed) _resourceFastUntil = now + FastWindow();
                _nextResourceSample = now + (now < _resourceFastUntil ? FastResourceInterval() : IdleResourceInterval());
            }
            if (now >= _nextCooldownSample)
            {
                ForsakenPowerSnapshot snapshot = _data.ReadForsakenPower(_player);
                _presenter.ApplyForsaken(snapshot);
                _forsakenCooldownActive = snapshot.CooldownRemaining > 0.01f;
                _nextCooldownSample = now + (_forsakenCooldownActive ? CooldownInterval() : 1f);
            }
            if (now >= _nextTimerSample)
            {
                // The deadline is set before the work is done. This pass refreshes slower readouts
                // (palette, XP, food timers, context slot, statuses, carry), and redraws the
                // hotbar only when its visual fingerprint has changed.
                _nextTimerSample = now + TimerInterval();
                BrivovelItemRarityCompat.RefreshPalette();
                _presenter.ApplyXp(_data.ReadXp(_player));
                _data.FillFoods(_player, _foodScratch);
                _presenter.SyncFoods(_foodScratch);
                int hotbarFingerprint = _data.ComputeHotbarVisualFingerprint(_player);
                if (hotbarFingerprint != _lastHotbarVisualFingerprint)
                {
                    _lastHotbarVisualFingerprint = hotbarFingerprint;
                    _data.FillHotbar(_player, _hotbarScratch);
                    _presenter.ApplyHotbar(_hotbarScratch);
                    _presenter.ApplyContext(_data.ReadContextSlot(_player));
                }
                _presenter.ApplyContext(_data.ReadContextSlot(_player));
                _data.FillHudStatusEffects(_player, _statusScratch);
                _presenter.SyncStatuses(_statusScratch);
                _presenter.ApplyCarry(_data.ReadCarry(_player));
            }
            if (now >= _nextNavigationSample)
            {
                _nextNavigationSample = now + NavigationInterval();
                _vanilla.BindMinimap(Minimap.instance);
                _vanilla.SyncMinimapLayout();
                _presenter.ApplyNavigation(_data.ReadNavigation(_player));
            }
        }

        private void BindPlayer(Player player)
        {
            // The old inventory is unsubscribed before the new one is hooked, so a previous
            // player's inventory cannot keep dirtying the overlay and rebinding the same player
            // never attaches the handler twice.
            if (_subscribedInventory != null) _subscribedInventory.m_onChanged -= OnInventoryChanged;
            _player = player;
            // Combat overlays are marked ready only when the runtime is active, the overlay is
            // ready and a player is bound.
            _combat.SetOverlayReady(_active && _ready && player != null);
            _subscribedInventory = player != null ? player.m_inventory : null;
            if (_subscribedInventory != null) _subscribedInventory.m_onChanged += OnInventoryChanged;
            // Full reset for the new binding, even a null one: unknown fingerprint, every dirty
            // flag set, and all sample deadlines at zero so each group refreshes on the next ready
            // Tick.
            _lastHotbarVisualFingerprint = int.MinValue;
            _dirty |= DirtyFlags.All;
            _nextTimerSample = 0f;
            _nextNavigationSample = 0f;
            _nextCooldownSample = 0f;
            RequestFastResources();
            if (_active) _combat.AttachExisting(EnemyHud.instance);
        }

        private void OnInventoryChanged()
        {
            // Inventory edits can change the hotbar contents, the context slot and the carry
            // readout.
            _dirty |= DirtyFlags.Hotbar | DirtyFlags.Context | DirtyFlags.Carry;
        }

        /// <summary>
        /// Opens or extends the fast window and zeroes the resource deadline, so the next ready
        /// Tick reads resources. Example: a 1 s window requested at t = 20 keeps fast polling until
        /// at least t = 21.
        /// </summary>
        private void RequestFastResources()
        {
            float now = Time.unscaledTime;
            _resourceFastUntil = Mathf.Max(_resourceFastUntil, now + FastWindow());
            _nextResourceSample = 0f;
        }

        private void EnableRuntime()
        {
            _active = true;
            _combat.SetEnabled(true);
            if (_hud == null) _hud = Hud.instance;
            // A view that DisableRuntime only hid is reused and shown again; a destroyed or
            // never-built view is rebuilt from scratch.
            if (_view == null || _view.Root == null) Rebuild();
            else
            {
                _ready = true;
                _combat.SetOverlayReady(true);
                _view.Root.SetActive(true);
                _vanilla.SetNavigationView(_view.Navigation);
                _vanilla.Bind(_hud);
                _vanilla.SetInventoryOpen(_inventoryOpen);
                _presenter.SetHotbarVisible(!_inventoryOpen);
                _combat.SetEnabled(true);
                _dirty |= DirtyFlags.All;
            }
        }

        private void DisableRuntime()
        {
            _active = false;
            _ready = false;
            _combat.SetOverlayReady(false);
            _combat.SetEnabled(false);
            _vanilla.Restore();
            // The view object is kept, only deactivated, so EnableRuntime can show it again
            // without a rebuild.
            if (_view?.Root != null) _view.Root.SetActive(false);
        }

        private void Rebuild()
        {
            // Teardown always runs first, even when nothing will be built, so vanilla HUD state is
            // restored and the old root is removed before a new one exists.
            _ready = false;
            _combat.SetOverlayReady(false);
            _nextRebuildAttempt = 0f;
            _combat.SuspendOverlayForRebuild();
            _vanilla.Restore();
            if (_view?.Root != null)
            {
                // The editor is closed before destruction, and SetActive(false) hides the root at
                // once because Object.Destroy only takes effect at the end of the frame.
                _view.Root.GetComponent<HudLayoutEditor>()?.Close();
                _view.Root.SetActive(false);
                UnityEngine.Object.Destroy(_view.Root);
            }
            _view = null;
            _presenter = null;
            // When inactive or without a Hud, the method returns here with _ready false and the
            // overlay stays absent.
            if (!_active || _hud == null) return;
            _view = _assembler.Build(_hud);
            // On failure the vanilla HUD, already restored above, stays in use, and Tick waits 5 s
            // before trying again.
            if (_view == null)
            {
                _log.LogError("[BGH] Overlay could not be assembled from AssetBundle prefabs. Vanilla HUD remains enabled.");
                return;
            }
            HudLayoutEditor editor = _view.Root.AddComponent<HudLayoutEditor>();
            editor.Initialize(ZalraRoPlugin.SettingsFile, _view.RootRect);
            // _ready is set only after the presenter, vanilla bridge and inventory state are in
            // place; BindPlayer runs last so its full dirty set reaches the new presenter.
            _presenter = new CachedOverlayPresenter(_view, _config, _assembler);
            _vanilla.SetNavigationView(_view.Navigation);
            _vanilla.Bind(_hud);
            _vanilla.SetInventoryOpen(_inventoryOpen);
            _presenter.SetHotbarVisible(!_inventoryOpen);
            _ready = true;
            _combat.SetOverlayReady(true);
            _combat.SetEnabled(true);
            _combat.AttachExisting(EnemyHud.instance);
            BindPlayer(Player.m_localPlayer);
        }

        private void ReloadBundle()
        {
            _log.LogInfo("[BGH] Reloading authored UI AssetBundle...");
            // The view built from the old bundle is removed before the catalog is reset and the
            // bundle reloaded, and only then is the overlay rebuilt.
            _combat.PrepareBundleReload();
            _vanilla.Restore();
            if (_view?.Root != null)
            {
                _view.Root.GetComponent<HudLayoutEditor>()?.Close();
                _view.Root.SetActive(false);
                UnityEngine.Object.Destroy(_view.Root);
            }
            _view = null;
            _presenter = null;
            _ready = false;
            _combat.SetOverlayReady(false);
            _catalog.Reset();
            _bundleLoader.Reload();
            _nextRebuildAttempt = 0f;
            // When the runtime is inactive the view stays empty, and EnableRuntime later builds it
            // from the reloaded bundle.
            if (_active)
            {
                if (_hud == null) _hud = Hud.instance;
                Rebuild();
            }
        }

        private void DestroyOverlay()
        {
            // Unlike DisableRuntime, this destroys the view and drops the player binding, but
            // leaves _active unchanged, so Tick rebuilds once a Hud is available.
            if (_subscribedInventory != null) _subscribedInventory.m_onChanged -= OnInventoryChanged;
            _subscribedInventory = null;
            _player = null;
            _combat.SuspendOverlayForRebuild();
            _vanilla.Restore();
            if (_view?.Root != null)
            {
                _view.Root.GetComponent<HudLayoutEditor>()?.Close();
                _view.Root.SetActive(false);
                UnityEngine.Object.Destroy(_view.Root);
            }
            _view = null;
            _presenter = null;
            _ready = false;
        }

        /// <summary>
        /// Each rate is clamped before it is inverted, which bounds the intervals: fast resources
        /// and cooldown 0.05–1 s, idle resources 0.1–1 s, timer 0.2–4 s, navigation 0.1–2 s. The
        /// fast window itself is 0.1–5 s.
        /// </summary>
        private float FastResourceInterval() => 1f / Mathf.Clamp(_config.FastResourceHz.Value, 1f, 20f);
        private float IdleResourceInterval() => 1f / Mathf.Clamp(_config.IdleResourceHz.Value, 1f, 10f);
        private float CooldownInterval() => 1f / Mathf.Clamp(_config.CooldownHz.Value, 1f, 20f);
        private float TimerInterval() => 1f / Mathf.Clamp(_config.TimerHz.Value, 0.25f, 5f);
        private float NavigationInterval() => 1f / Mathf.Clamp(_config.NavigationHz.Value, 0.5f, 10f);
        private float FastWindow() => Mathf.Clamp(_config.ResourceFastWindowSeconds.Value, 0.1f, 5f);

        public void SuspendAfterFailure()
        {
            DisableRuntime();
            // Writing Enabled = false is required; otherwise the next Tick would see config
            // enabled with _active false and switch the runtime straight back on.
            _config.Enabled.Value = false;
        }

        public void Dispose()
        {
            // The overlay is torn down first (inventory unsubscribed, vanilla HUD restored), then
            // the combat manager and the bundle loader are disposed.
            DestroyOverlay();
            _combat.Dispose();
            _bundleLoader.Dispose();
        }
    }
}
