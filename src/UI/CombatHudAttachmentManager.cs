/*
 * Overlays custom prefab nameplates on the game's per-character enemy HUD entries and draws a
 * separate nameplate for the local player. Poll runs at a configurable rate: it drops bindings
 * whose HUD entry has gone or been replaced, binds any new entries, then refreshes each active
 * one. A Binding records what was changed on the vanilla HUD (canvas group state, masked visuals,
 * a hidden emblem image) so that ReleaseBinding can put it back. Prefab instances are pooled per
 * HUD kind under an inactive root; the bundle-reload paths destroy them instead. Nothing is drawn
 * until both SetEnabled(true) and SetOverlayReady(true) have been called, though hiding the
 * vanilla HUD needs only the first.
 */
using System.Collections.Generic;
using ZalraRo.Compatibility;
using ZalraRo.Config;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRo.UI;

internal sealed class CombatHudAttachmentManager : System.IDisposable
{
    /// <summary>
    /// Health fill colours: Hostile for anything CombatHudPolicy.Friendly rejects, Friendly for
    /// allies and always for the local player's own plate.
    /// </summary>
    private static readonly Color Hostile = new(1f, 0.08f, 0.16f, 1f);
    private static readonly Color Friendly = new(0.18f, 0.92f, 0.32f, 1f);

    /// <summary>
    /// Per-character state: the vanilla HUD entry, the host state captured at attach time so it can
    /// be restored, and the pooled prefab instance with its authored layout.
    /// </summary>
    private sealed class Binding
    {
        internal Character Character;
        internal EnemyHud.HudData HudData;
        internal CombatHudKind Kind;
        internal VanillaVisualMask Mask;
        internal CanvasGroup HostGroup;
        /// <summary>
        /// Host canvas group values read once in Attach; RestoreHost writes these back, so they
        /// must be captured before anything is hidden.
        /// </summary>
        internal float HostAlpha;
        internal bool HostInteractable;
        internal bool HostBlocks;
        /// <summary>
        /// True while the host canvas group is forced invisible; RefreshVisibility restores the
        /// host only when this flips from true to false.
        /// </summary>
        internal bool Hidden;
        internal GameObject Instance;
        internal CombatHudVisual Visual;
        /// <summary>
        /// Authored layout of the instance root, read when the instance is bound; the X/Y/Scale
        /// config values are applied on top of it every refresh.
        /// </summary>
        internal Vector2 OriginalPosition;
        internal Vector3 OriginalScale;
        internal ConfigEntry<float> X;
        internal ConfigEntry<float> Y;
        internal ConfigEntry<float> Scale;
        /// <summary>
        /// The host's own "VOR_PathEmblem" image and its enabled state when first found, kept so it
        /// can be re-enabled to exactly that state.
        /// </summary>
        internal Image OriginalVorEmblem;
        internal bool OriginalVorEmblemEnabled;
    }

    private readonly GalaxyHudConfig _config;
    private readonly PrefabCatalog _catalog;
    private readonly PrefabViewBinder _binder;
    private readonly ManualLogSource _log;
    /// <summary>
    /// Keyed by character reference, so at most one binding exists per character.
    /// </summary>
    private readonly Dictionary<Character, Binding> _bindings = new(64);
    /// <summary>
    /// Reused scratch list: stale keys are gathered here during enumeration and detached
    /// afterwards, because removing from _bindings inside the foreach would invalidate the
    /// enumerator.
    /// </summary>
    private readonly List<Character> _stale = new(64);
    private readonly VikingsoldrepublicBridge _vor;
    /// <summary>
    /// One stack per CombatHudKind, indexed by the kind's numeric value; ReleaseVisual caps each
    /// stack at 32, 16 or 4 entries depending on the kind.
    /// </summary>
    private readonly Stack<GameObject>[] _pools =
    {
        new(32), new(4), new(16)
    };
    /// <summary>
    /// Local player nameplate: a host object created under the EnemyHud root holds the prefab
    /// instance; destroying the host removes both.
    /// </summary>
    private GameObject _localHost;
    private GameObject _localInstance;
    private CombatHudVisual _localVisual;
    private Player _localPlayer;
    private Vector2 _localAuthoredPosition;
    private Vector3 _localAuthoredScale;
    private ConfigEntry<float> _localX;
    private ConfigEntry<float> _localY;
    private ConfigEntry<float> _localScale;
    private Transform _poolRoot;
    private bool _enabled;
    private bool _overlayReady;
    /// <summary>
    /// Time at or after which Poll next does work; setting it to 0 forces the next Poll to run at
    /// once.
    /// </summary>
    private float _nextPoll;

    public CombatHudAttachmentManager(GalaxyHudConfig config, PrefabCatalog catalog, PrefabViewBinder binder, ManualLogSource log)
    {
        _config = config;
        _catalog = catalog;
        _binder = binder;
        _log = log;
        _vor = new VikingsoldrepublicBridge(log);
    }

    public bool HasBindings => _bindings.Count > 0;

    /// <summary>
    /// Disabling releases all bindings to the pool and destroys the local plate. Enabling resets
    /// the poll timer and binds every HUD entry that already exists.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (_enabled == enabled) return;
        _enabled = enabled;
        if (!enabled)
        {
            DetachAll(returnToPool: true);
            DestroyLocalPlayer();
            return;
        }

        _nextPoll = 0f;
        AttachExisting(EnemyHud.instance);
    }

    /// <summary>
    /// Going not-ready destroys only the local plate; per-character instances are deactivated, not
    /// released, on the next poll when RefreshVisibility sees _overlayReady false.
    /// </summary>
    public void SetOverlayReady(bool ready)
    {
        if (_overlayReady == ready) return;
        _overlayReady = ready;
        _nextPoll = 0f;
        if (!ready) DestroyLocalPlayer();
    }

    public void Poll(float now)
    {
        if (!_enabled || now < _nextPoll) return;

        // Converts the configured rate to an interval, clamped to 1–20 Hz: 5 gives 0.2 s, 50 is
        // clamped to 20 and gives 0.05 s.
        _nextPoll = now + 1f / Mathf.Clamp(_config.CombatHudHz.Value, 1f, 20f);
        _vor.RefreshAvailability(now);
        RefreshLocalPlayer();
        EnemyHud enemyHud = EnemyHud.instance;

        _stale.Clear();
        foreach (KeyValuePair<Character, Binding> pair in _bindings)
        {
            Binding binding = pair.Value;
            // A binding is stale when its character or GUI object is gone (including destroyed
            // Unity objects), the EnemyHud no longer tracks the character, or it now holds a
            // different HudData for the same character.
            if (binding.Character == null || binding.HudData?.m_gui == null || enemyHud == null ||
                enemyHud.m_huds == null || !enemyHud.m_huds.TryGetValue(pair.Key, out EnemyHud.HudData current) ||
                !ReferenceEquals(current, binding.HudData))
            {
                _stale.Add(pair.Key);
            }
        }

        for (int i = 0; i < _stale.Count; i++) Detach(_stale[i], returnToPool: true);
        // Rebinding after the stale pass picks up replaced entries, which were just detached, as
        // well as entries that appeared since the last poll.
        AttachExisting(enemyHud);

        // Every remaining binding was validated above, so HudData.m_gui is non-null here; inactive
        // GUI objects are skipped.
        foreach (Binding binding in _bindings.Values)
            if (binding.HudData.m_gui.activeInHierarchy) RefreshAll(binding);
    }

    public void AttachExisting(EnemyHud enemyHud)
    {
        if (!_enabled || enemyHud == null || enemyHud.m_huds == null) return;
        foreach (KeyValuePair<Character, EnemyHud.HudData> pair in enemyHud.m_huds) Attach(enemyHud, pair.Key);
    }

    public void OnShowHud(EnemyHud enemyHud, Character character)
    {
        if (_enabled) Attach(enemyHud, character);
    }

    /// <summary>
    /// Creates or refreshes the binding for one character. The local player is excluded here
    /// because RefreshLocalPlayer draws it separately.
    /// </summary>
    public void Attach(EnemyHud enemyHud, Character character)
    {
        if (!_enabled || enemyHud == null || character == null || ReferenceEquals(character, Player.m_localPlayer) ||
            enemyHud.m_huds == null || !enemyHud.m_huds.TryGetValue(character, out EnemyHud.HudData data) ||
            data?.m_gui == null) return;

        if (_bindings.TryGetValue(character, out Binding existing))
        {
            // Same HudData as before: only visibility is re-evaluated, keeping the existing
            // instance and captured host state.
            if (ReferenceEquals(existing.HudData, data))
            {
                RefreshVisibility(existing);
                return;
            }

            // The entry was replaced, so the old binding is released before a new one captures the
            // new GUI's state.
            Detach(character, returnToPool: true);
        }

        CombatHudKind kind = character is Player ? CombatHudKind.Player : character.IsBoss() ? CombatHudKind.Boss : CombatHudKind.Enemy;
        bool hideVanilla = CombatHudPolicy.Hidden(kind, _config.HideEnemyHUD.Value, _config.HidePlayerHUD.Value);
        // With no overlay and nothing to hide there is nothing to change on the vanilla HUD, so no
        // binding is made. When the kind is hidden, a binding is made even without the overlay so
        // the vanilla HUD can be hidden.
        if (!_overlayReady && !hideVanilla) return;

        // A CanvasGroup is added if missing, because hiding the host works through its alpha,
        // interactable and blocksRaycasts.
        CanvasGroup group = data.m_gui.GetComponent<CanvasGroup>();
        if (group == null) group = data.m_gui.AddComponent<CanvasGroup>();

        // The section name depends only on the kind, so every character of the same kind binds the
        // same X, Y and Scale entries and shares one layout.
        string prefix = "Layout." + (kind switch
        {
            CombatHudKind.Player => "BGH_PlayerHud",
            CombatHudKind.Boss => "BGH_BossHud",
            _ => "BGH_EnemyHud"
        });
        Binding binding = new()
        {
            Character = character,
            HudData = data,
            Kind = kind,
            Mask = new VanillaVisualMask(data.m_gui),
            HostGroup = group,
            HostAlpha = group.alpha,
            HostInteractable = group.interactable,
            HostBlocks = group.blocksRaycasts,
            X = ZalraRoPlugin.SettingsFile.Bind(prefix, "X", 0f, "Combat HUD horizontal offset."),
            Y = ZalraRoPlugin.SettingsFile.Bind(prefix, "Y", 0f, "Combat HUD vertical offset."),
            Scale = ZalraRoPlugin.SettingsFile.Bind(prefix, "Scale", 1f, "Combat HUD scale, 0.25 to 3.")
        };
        _bindings[character] = binding;
        RefreshAll(binding);
    }

    /// <summary>
    /// Makes sure the binding has a prefab instance parented under its GUI, first taking one from
    /// the kind's pool and otherwise instantiating one. Returns false when the overlay is not
    /// ready, the catalog fails to load or instantiation fails.
    /// </summary>
    private bool EnsureVisual(Binding b)
    {
        if (b.Instance != null) return true;
        if (!_overlayReady || !_catalog.Load()) return false;

        EnsurePoolRoot(EnemyHud.instance);
        Stack<GameObject> pool = _pools[(int)b.Kind];
        GameObject instance = null;
        while (pool.Count > 0 && instance == null) instance = pool.Pop();

        if (instance == null)
        {
            string prefab = b.Kind == CombatHudKind.Player ? _catalog.PlayerHudPrefabName :
                b.Kind == CombatHudKind.Boss ? "BGH_BossHud" : "BGH_EnemyHud";
            instance = _catalog.Instantiate(prefab, b.HudData.m_gui.transform);
            if (instance == null) return false;
            PrefabOverlayAssembler.EnsureNoRaycasts(instance);
        }
        else instance.transform.SetParent(b.HudData.m_gui.transform, false);

        // Moved last so the overlay draws on top of the vanilla HUD children.
        instance.transform.SetAsLastSibling();
        b.Instance = instance;
        b.Visual = _binder.BindCombatHud(instance);
        // Read from the instance as it is now. ReleaseVisual resets a pooled instance to its
        // original layout before pooling so this value stays the authored one.
        b.OriginalPosition = b.Visual.Root != null ? b.Visual.Root.anchoredPosition : Vector2.zero;
        b.OriginalScale = b.Visual.Root != null ? b.Visual.Root.localScale : Vector3.one;
        return true;
    }

    /// <summary>
    /// Decides three things: whether the custom visual is shown, whether the vanilla visuals are
    /// masked, and whether the whole host is faded out.
    /// </summary>
    private void RefreshVisibility(Binding b)
    {
        bool hide = CombatHudPolicy.Hidden(b.Kind, _config.HideEnemyHUD.Value, _config.HidePlayerHUD.Value);
        bool showCustom = _overlayReady && !hide && EnsureVisual(b);
        // Vanilla is masked when the kind is hidden, or when the custom visual is shown and the
        // kind is Player or the matching suppress setting is on. Example: an enemy, not hidden,
        // visual built, SuppressVanillaEnemyHud off, so both HUDs show.
        bool suppressVanilla = hide ||
            (showCustom && (b.Kind == CombatHudKind.Player ||
             (b.Kind == CombatHudKind.Boss ? _config.SuppressVanillaBossHud.Value :
             _config.SuppressVanillaEnemyHud.Value)));

        if (suppressVanilla) b.Mask.Hide();
        else
        {
            // The host's emblem is re-enabled before the mask is lifted, and the stored reference
            // is dropped so a later suppression searches again.
            RestoreOriginalVor(b);
            b.Mask.Restore();
        }
        if (b.Instance != null && b.Instance.activeSelf != showCustom) b.Instance.SetActive(showCustom);

        // Hiding fades and disables the host; unhiding restores only after a hidden period, so
        // host values the game sets on its own are left alone otherwise.
        if (hide)
        {
            if (b.HostGroup != null)
            {
                b.HostGroup.alpha = 0f;
                b.HostGroup.interactable = false;
                b.HostGroup.blocksRaycasts = false;
            }
        }
        else if (b.Hidden) RestoreHost(b);
        b.Hidden = hide;
    }

    private static void RestoreHost(Binding b)
    {
        if (b.HostGroup == null) return;
        b.HostGroup.alpha = b.HostAlpha;
        b.HostGroup.interactable = b.HostInteractable;
        b.HostGroup.blocksRaycasts = b.HostBlocks;
    }

    /// <summary>
    /// Full refresh of one binding: visibility first, then, only when a visual is shown, layout,
    /// name, health, level and the optional Vikingsoldrepublic parts. Initialized is set last so
    /// each sub-refresh writes every field on its first pass.
    /// </summary>
    private void RefreshAll(Binding b)
    {
        if (b.Character == null || b.HudData?.m_gui == null) return;

        RefreshVisibility(b);
        if (b.Hidden || b.Visual == null || !_overlayReady) return;

        CombatHudVisual v = b.Visual;
        if (v.Root != null)
        {
            Vector2 position = b.OriginalPosition + new Vector2(b.X.Value, b.Y.Value);
            // Scale is clamped to 0.25–3 times the authored scale: a config value of 5 gives 3×
            // and 0.1 gives 0.25×.
            Vector3 scale = b.OriginalScale * Mathf.Clamp(b.Scale.Value, 0.25f, 3f);
            if (v.Root.anchoredPosition != position) v.Root.anchoredPosition = position;
            if (v.Root.localScale != scale) v.Root.localScale = scale;
        }

        string rawName = b.Character.GetHoverName();
        // The name is localized again only when the raw hover name changes, compared ordinally.
        if (!v.Initialized || !string.Equals(v.LastRawName, rawName, System.StringComparison.Ordinal))
        {
            v.LastRawName = rawName;
            v.LastName = ZalraRo.Data.DirectPlayerDataSource.Localize(rawName);
            if (v.Name != null) v.Name.text = v.LastName;
        }
        RefreshHealth(b);
        RefreshLevel(b);
        RefreshVikingsoldrepublic(b);
        v.Initialized = true;
    }

    /// <summary>
    /// Updates fill, colour, relationship orbs and the health text, writing each UI element only
    /// when its cached value differs.
    /// </summary>
    private void RefreshHealth(Binding b)
    {
        if (b.Character == null || b.Visual == null || b.Hidden) return;

        CombatHudVisual v = b.Visual;
        float health = Mathf.Max(0f, b.Character.GetHealth());
        // The floor of 1 prevents division by zero. Example: health 37.2 of 100 gives fill 0.372
        // and text "38 / 100", because both values are rounded up, so a sliver of health never
        // shows as 0.
        float maxHealth = Mathf.Max(1f, b.Character.GetMaxHealth());
        int roundedHealth = Mathf.CeilToInt(health);
        int roundedMax = Mathf.CeilToInt(maxHealth);
        float fill = Mathf.Clamp01(health / maxHealth);
        if (!v.Initialized || Mathf.Abs(v.LastFill - fill) > 0.001f)
        {
            v.LastFill = fill;
            if (v.Fill != null) v.Fill.fillAmount = fill;
        }

        bool isPvpPlayer = false;
        bool isTamed = b.Character.IsTamed();
        if (b.Kind == CombatHudKind.Player)
        {
            Player player = (Player)b.Character;
            // PvP state is read only when the player's network view is present and valid.
            isPvpPlayer = player.m_nview != null && player.m_nview.IsValid() && player.IsPVPEnabled();
        }
        Player local = Player.m_localPlayer;
        bool localEnemy = local != null && BaseAI.IsEnemy(local, b.Character);
        // The Vikingsoldrepublic path check runs only for PvP players while the integration is
        // enabled and a local player exists.
        bool sameVorPath = b.Kind == CombatHudKind.Player && isPvpPlayer && local != null &&
                           _config.EnableVikingsoldrepublic.Value && _vor.AreSamePath(local, (Player)b.Character);
        bool friendly = CombatHudPolicy.Friendly(b.Kind, isPvpPlayer, isTamed, localEnemy, sameVorPath);
        ApplyRelationshipVisuals(v, friendly);

        Color accent = friendly ? Friendly : Hostile;
        if (!v.Initialized || v.LastHealthColor != accent)
        {
            v.LastHealthColor = accent;
            if (v.Fill != null) v.Fill.color = accent;
        }

        bool showExact = _config.ShowExactEnemyHealth.Value;
        if (!v.Initialized || v.LastHealth != roundedHealth || v.LastMaxHealth != roundedMax || v.LastShowExact != showExact)
        {
            v.LastHealth = roundedHealth;
            v.LastMaxHealth = roundedMax;
            v.LastShowExact = showExact;
            if (v.Health != null) v.Health.text = showExact ? $"{roundedHealth} / {roundedMax}" : string.Empty;
        }
    }

    private static void ApplyRelationshipVisuals(CombatHudVisual visual, bool friendly)
    {
        if (visual == null) return;
        Toggle(visual.FriendOrb, friendly);
        Toggle(visual.EnemyOrb, !friendly);
    }

    /// <summary>
    /// Players take their level from PlayerProgressService and show "--" when it is unknown; other
    /// characters use their own level with a floor of 1.
    /// </summary>
    private void RefreshLevel(Binding b)
    {
        CombatHudVisual v = b.Visual;
        if (v == null || b.Character == null || b.Hidden) return;

        int level;
        bool known = true;
        if (b.Kind == CombatHudKind.Player) known = ZalraRo.Data.PlayerProgressService.TryGetRemoteLevel((Player)b.Character, out level);
        else level = Mathf.Max(1, b.Character.GetLevel());
        // Bosses show the level only above 2. Players always show it. Enemies show it above 1, or
        // at 1 when ShowEnemyLevelAtLevelOne is on; with that off, a level-1 enemy shows none.
        bool showLevel = b.Kind == CombatHudKind.Boss
            ? level > 2
            : b.Kind == CombatHudKind.Player || level > 1 || _config.ShowEnemyLevelAtLevelOne.Value;

        if (!v.Initialized || v.LastLevel != level || v.LastLevelKnown != known)
        {
            v.LastLevel = level;
            v.LastLevelKnown = known;
            if (v.Level != null) v.Level.text = known ? level.ToString() : "--";
        }
        v.LastLevelVisible = showLevel;

        // For bosses the level root stays active and only the text is toggled; for other kinds the
        // whole root is toggled.
        if (b.Kind == CombatHudKind.Boss)
        {
            if (v.LevelRoot != null && !v.LevelRoot.gameObject.activeSelf) v.LevelRoot.gameObject.SetActive(true);
            if (v.Level != null && v.Level.gameObject.activeSelf != showLevel) v.Level.gameObject.SetActive(showLevel);
        }
        else if (v.LevelRoot != null && v.LevelRoot.gameObject.activeSelf != showLevel) v.LevelRoot.gameObject.SetActive(showLevel);
    }

    private static void Toggle(RectTransform root, bool visible)
    {
        if (root != null && root.gameObject.activeSelf != visible) root.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Faction, rank and emblem are shown only when the integration is enabled, TryRead succeeds,
    /// the setting is on, the prefab has the target objects, and the value read is non-blank or
    /// non-null. Cached values change only while the part is shown.
    /// </summary>
    private void UpdateOptionalVisuals(CombatHudVisual v, Player player)
    {
        if (v == null) return;

        VikingsoldrepublicBridge.PathVisuals visuals = default;
        // The two flags tell TryRead whether rank and emblem are wanted, based on the settings and
        // on the prefab having the needed objects.
        bool integrationActive = _config.EnableVikingsoldrepublic.Value && _vor.TryRead(
            player,
            _config.ShowRank.Value && v.RankRoot != null && v.RankText != null,
            _config.ShowEmblem.Value && v.EmblemRoot != null && v.EmblemIcon != null,
            out visuals);

        bool showFaction = integrationActive && _config.ShowFaction.Value && v.FactionRoot != null && v.FactionText != null &&
                           !string.IsNullOrWhiteSpace(visuals.Faction);
        bool showRank = integrationActive && _config.ShowRank.Value && v.RankRoot != null && v.RankText != null &&
                        !string.IsNullOrWhiteSpace(visuals.Rank);
        bool showEmblem = integrationActive && _config.ShowEmblem.Value && v.EmblemRoot != null && v.EmblemIcon != null && visuals.Emblem != null;

        if (showFaction && !string.Equals(v.LastFaction, visuals.Faction, System.StringComparison.Ordinal)) { v.FactionText.text = visuals.Faction; v.LastFaction = visuals.Faction; }
        if (showRank && !string.Equals(v.LastRank, visuals.Rank, System.StringComparison.Ordinal)) { v.RankText.text = visuals.Rank; v.LastRank = visuals.Rank; }
        if (showEmblem && !ReferenceEquals(v.LastEmblem, visuals.Emblem)) { v.EmblemIcon.sprite = visuals.Emblem; v.LastEmblem = visuals.Emblem; }

        Toggle(v.FactionRoot, showFaction);
        Toggle(v.RankRoot, showRank);
        Toggle(v.EmblemRoot, showEmblem);
        v.LastFactionVisible = showFaction;
        v.LastRankVisible = showRank;
        v.LastEmblemVisible = showEmblem;
    }

    private void RefreshVikingsoldrepublic(Binding b)
    {
        UpdateOptionalVisuals(b.Visual, b.Character as Player);
        // The host's own emblem is suppressed only while our emblem is visible and our instance is
        // active in the hierarchy.
        bool suppress = _config.SuppressOriginalVorEmblem.Value && b.Visual != null && b.Visual.LastEmblemVisible &&
            b.Instance != null && b.Instance.activeInHierarchy;

        if (suppress && b.OriginalVorEmblem == null && b.HudData?.m_gui != null)
        {
            // Searches the host GUI but skips our own instance subtree, so a child with the same
            // name in the prefab is never taken as the host's emblem.
            Transform source = FindChildByName(b.HudData.m_gui.transform, "VOR_PathEmblem", b.Instance.transform);
            if (source != null)
            {
                b.OriginalVorEmblem = source.GetComponent<Image>();
                if (b.OriginalVorEmblem != null) b.OriginalVorEmblemEnabled = b.OriginalVorEmblem.enabled;
            }
        }

        if (b.OriginalVorEmblem != null)
        {
            // When not suppressing, the image is set back to the state recorded when it was first
            // found.
            if (suppress) b.OriginalVorEmblem.enabled = false;
            else b.OriginalVorEmblem.enabled = b.OriginalVorEmblemEnabled;
        }
    }

    /// <summary>
    /// Depth-first search for the first transform named exactly `name`; the `ignore` subtree, and
    /// the root itself if it is `ignore`, are never searched.
    /// </summary>
    private static Transform FindChildByName(Transform root, string name, Transform ignore)
    {
        if (root == null || ReferenceEquals(root, ignore)) return null;
        if (string.Equals(root.name, name, System.StringComparison.Ordinal)) return root;
        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindChildByName(root.GetChild(i), name, ignore);
            if (found != null) return found;
        }
        return null;
    }

    private void RestoreOriginalVor(Binding b)
    {
        if (b.OriginalVorEmblem != null) b.OriginalVorEmblem.enabled = b.OriginalVorEmblemEnabled;
        b.OriginalVorEmblem = null;
    }

    public void RefreshHealth(Character character)
    {
        if (character != null && _bindings.TryGetValue(character, out Binding b)) RefreshHealth(b);
    }

    /// <summary>
    /// Re-runs the level refresh and then the health refresh for a bound character; unbound or null
    /// characters are ignored.
    /// </summary>
    public void RefreshLevel(Character character)
    {
        if (character != null && _bindings.TryGetValue(character, out Binding b))
        {
            RefreshLevel(b);
            RefreshHealth(b);
        }
    }

    public void OnRemoveHud(Character character) => Detach(character, returnToPool: true);

    public void Detach(Character character, bool returnToPool)
    {
        // ReferenceEquals is used instead of == so that a character Unity has already destroyed
        // can still be used as a key to remove its binding.
        if (ReferenceEquals(character, null) || !_bindings.TryGetValue(character, out Binding b)) return;
        _bindings.Remove(character);
        ReleaseBinding(b, returnToPool);
    }

    /// <summary>
    /// Undoes every host change in order (canvas group, original emblem, mask) before the visual is
    /// pooled or destroyed.
    /// </summary>
    private void ReleaseBinding(Binding b, bool pool)
    {
        RestoreHost(b);
        RestoreOriginalVor(b);
        b.Mask.Restore();
        ReleaseVisual(b, pool);
    }

    private void ReleaseVisual(Binding b, bool pool)
    {
        // Unity reports a destroyed instance as null, so the fields are cleared to drop the
        // leftover references.
        if (b.Instance == null)
        {
            b.Instance = null;
            b.Visual = null;
            return;
        }

        // Resets the root to its authored layout before pooling. Without this, EnsureVisual would
        // read the offset layout as authored: X = 10 applied twice would place the reused plate at
        // 20.
        if (b.Visual?.Root != null)
        {
            b.Visual.Root.anchoredPosition = b.OriginalPosition;
            b.Visual.Root.localScale = b.OriginalScale;
        }
        RestoreOriginalVor(b);

        b.Instance.SetActive(false);
        Stack<GameObject> kindPool = _pools[(int)b.Kind];
        int maxPool = b.Kind == CombatHudKind.Boss ? 4 : b.Kind == CombatHudKind.Player ? 16 : 32;
        // Pooling needs a pool root and room under the cap. Otherwise the instance is destroyed,
        // for example when the EnemyHud never existed to host the root.
        if (pool && kindPool.Count < maxPool && _poolRoot != null)
        {
            b.Instance.transform.SetParent(_poolRoot, false);
            kindPool.Push(b.Instance);
        }
        else Object.Destroy(b.Instance);

        b.Instance = null;
        b.Visual = null;
    }

    /// <summary>
    /// Pools every instance and re-evaluates visibility with the overlay not ready, so vanilla HUDs
    /// return except for hidden kinds; the bindings themselves stay.
    /// </summary>
    public void SuspendOverlayForRebuild()
    {
        _overlayReady = false;
        _nextPoll = 0f;
        foreach (Binding b in _bindings.Values)
        {
            ReleaseVisual(b, pool: true);
            RefreshVisibility(b);
        }
    }

    /// <summary>
    /// Same as suspending, except that instances, the pool and the local plate are all destroyed so
    /// that no objects from the old bundle remain.
    /// </summary>
    public void PrepareBundleReload()
    {
        _overlayReady = false;
        _nextPoll = 0f;
        foreach (Binding b in _bindings.Values)
        {
            ReleaseVisual(b, pool: false);
            RefreshVisibility(b);
        }
        DestroyPooledObjects();
        DestroyLocalPlayer();
    }

    public void DetachAll(bool returnToPool)
    {
        // ReleaseBinding does not touch the dictionary, so enumerating Values here is safe; the
        // dictionary is cleared once after the loop.
        foreach (Binding b in _bindings.Values) ReleaseBinding(b, returnToPool);
        _bindings.Clear();
    }

    /// <summary>
    /// Creates, rebuilds or destroys the local player's plate and then refreshes it. Any failed
    /// precondition, including death, destroys it; a different local player instance causes a
    /// rebuild.
    /// </summary>
    private void RefreshLocalPlayer()
    {
        Player local = Player.m_localPlayer;
        if (!_overlayReady || !_config.ShowLocalPlayerHud.Value || local == null || local.IsDead() ||
            EnemyHud.instance == null)
        {
            DestroyLocalPlayer();
            return;
        }

        if (!ReferenceEquals(_localPlayer, local)) DestroyLocalPlayer();
        if (_localInstance == null)
        {
            if (!_catalog.Load()) return;
            Transform hudRoot = EnemyHud.instance.transform;
            // A zero-size, centred host is created under the EnemyHud root, and the follower
            // component is given the player, the HUD root, the instance and two config entries.
            GameObject host = new("BGH_LocalPlayerHudHost", typeof(RectTransform));
            host.transform.SetParent(hudRoot, false);
            RectTransform rect = (RectTransform)host.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Vector2.zero;

            GameObject instance = _catalog.Instantiate(_catalog.PlayerHudPrefabName, host.transform);
            if (instance == null) { Object.Destroy(host); return; }
            PrefabOverlayAssembler.EnsureNoRaycasts(instance);

            _localHost = host;
            _localInstance = instance;
            _localVisual = _binder.BindCombatHud(instance);
            _localPlayer = local;
            _localAuthoredPosition = _localVisual.Root != null ? _localVisual.Root.anchoredPosition : Vector2.zero;
            _localAuthoredScale = _localVisual.Root != null ? _localVisual.Root.localScale : Vector3.one;
            // This section is separate from the per-kind sections, so the local plate has its own
            // offsets and scale.
            string prefix = "Layout.BGH_LocalPlayerHud";
            _localX = ZalraRoPlugin.SettingsFile.Bind(prefix, "X", 0f, "Local player nameplate horizontal offset.");
            _localY = ZalraRoPlugin.SettingsFile.Bind(prefix, "Y", 0f, "Local player nameplate vertical offset.");
            _localScale = ZalraRoPlugin.SettingsFile.Bind(prefix, "Scale", 1f, "Local player nameplate scale.");

            LocalPlayerNameplateFollower follower = host.AddComponent<LocalPlayerNameplateFollower>();
            follower.Initialize(local, (RectTransform)hudRoot, instance, _config.ShowLocalPlayerHud, _config.LocalPlayerHudWorldHeight);
        }

        CombatHudVisual v = _localVisual;
        if (v == null) return;
        if (v.Root != null)
        {
            Vector2 position = _localAuthoredPosition + new Vector2(_localX.Value, _localY.Value);
            Vector3 scale = _localAuthoredScale * Mathf.Clamp(_localScale.Value, 0.25f, 3f);
            if (v.Root.anchoredPosition != position) v.Root.anchoredPosition = position;
            if (v.Root.localScale != scale) v.Root.localScale = scale;
        }
        string rawName = local.GetHoverName();
        if (!string.Equals(v.LastRawName, rawName, System.StringComparison.Ordinal))
        {
            v.LastRawName = rawName;
            if (v.Name != null) v.Name.text = ZalraRo.Data.DirectPlayerDataSource.Localize(rawName);
        }

        float health = Mathf.Max(0f, local.GetHealth());
        float maxHealth = Mathf.Max(1f, local.GetMaxHealth());
        if (v.Fill != null)
        {
            float fill = Mathf.Clamp01(health / maxHealth);
            if (Mathf.Abs(v.LastFill - fill) > 0.001f) { v.Fill.fillAmount = fill; v.LastFill = fill; }
            // The local plate is always drawn as friendly, regardless of relationship checks.
            if (v.LastHealthColor != Friendly) { v.Fill.color = Friendly; v.LastHealthColor = Friendly; }
        }
        ApplyRelationshipVisuals(v, true);

        int roundedHealth = Mathf.CeilToInt(health);
        int roundedMax = Mathf.CeilToInt(maxHealth);
        bool showExact = _config.ShowExactEnemyHealth.Value;
        if (v.Health != null && (v.LastHealth != roundedHealth || v.LastMaxHealth != roundedMax || v.LastShowExact != showExact))
            v.Health.text = showExact ? $"{roundedHealth} / {roundedMax}" : string.Empty;
        // The caches are updated even when there is no Health text element, so later comparisons
        // still see the current values.
        v.LastHealth = roundedHealth;
        v.LastMaxHealth = roundedMax;
        v.LastShowExact = showExact;

        // Without a progress service the default snapshot is used; its Known is false, so the
        // level shows "--".
        ZalraRo.Data.XpSnapshot snapshot = ZalraRoPlugin.Progress?.GetLocal(local) ?? default;
        if (v.Level != null)
        {
            if (v.LastLevel != snapshot.Level || v.LastLevelKnown != snapshot.Known) v.Level.text = snapshot.Known ? snapshot.Level.ToString() : "--";
            v.LastLevel = snapshot.Level;
            v.LastLevelKnown = snapshot.Known;
        }
        if (v.LevelRoot != null && !v.LevelRoot.gameObject.activeSelf) v.LevelRoot.gameObject.SetActive(true);

        UpdateOptionalVisuals(v, local);
    }

    /// <summary>
    /// Destroying the host also removes the instance and follower under it, and Unity carries this
    /// out at the end of the frame. The layout config entries are kept.
    /// </summary>
    private void DestroyLocalPlayer()
    {
        if (_localHost != null) Object.Destroy(_localHost);
        _localHost = null;
        _localInstance = null;
        _localVisual = null;
        _localPlayer = null;
    }

    /// <summary>
    /// The root is inactive, so pooled instances parented under it stay hidden. No root is created
    /// while there is no EnemyHud.
    /// </summary>
    private void EnsurePoolRoot(EnemyHud hud)
    {
        if (_poolRoot != null || hud == null) return;
        GameObject root = new("BGH_CombatPool", typeof(RectTransform));
        root.transform.SetParent(hud.transform, false);
        root.SetActive(false);
        _poolRoot = root.transform;
    }

    private void DestroyPooledObjects()
    {
        foreach (Stack<GameObject> pool in _pools)
            while (pool.Count > 0)
            {
                GameObject go = pool.Pop();
                if (go != null) Object.Destroy(go);
            }
        if (_poolRoot != null) Object.Destroy(_poolRoot.gameObject);
        _poolRoot = null;
    }

    /// <summary>
    /// Full teardown: bindings released without pooling, pool emptied and its root destroyed, and
    /// the local plate removed.
    /// </summary>
    public void ResetPoolsForBundleReload()
    {
        DetachAll(returnToPool: false);
        DestroyPooledObjects();
        DestroyLocalPlayer();
    }

    public void Dispose()
    {
        // Both flags are cleared before teardown so later Poll or Attach calls do nothing.
        _enabled = false;
        _overlayReady = false;
        ResetPoolsForBundleReload();
    }
}
