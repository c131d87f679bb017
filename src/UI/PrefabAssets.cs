/*
 * PrefabCatalog loads every GameObject in the loader's bundle into a case-insensitive name map. It
 * checks that the required prefabs exist, prepares their text and validates their bindings, and
 * caches a valid result per bundle; Instantiate hands out named copies. PrefabOverlayAssembler
 * instantiates BGH_Root, validates the instance and sorts it just above the game's HUD canvas. It
 * then finds each section as a child of the root, passes it to PrefabViewBinder, and switches off
 * raycasts. Instantiate calls Load each time, but Load returns early while the same bundle stays
 * valid.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using ZalraRo.Config;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRo.UI {
    /// <summary>
    /// Loads editable prefabs from bgh_assets and returns new overlay instances. Valid
    /// prefabs replace native HUD elements at runtime without scene-stored references.
    /// </summary>
    internal sealed class PrefabCatalog {
        private readonly AssetBundleLoader _loader;
        private readonly ManualLogSource _log;
        /// <summary>
        /// Names are matched ignoring case. If two prefabs share a name, the one loaded later
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, GameObject> _prefabs =
            new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        private AssetBundle _loadedBundle;
        private bool _valid;

        /// <summary>
        /// Switches to BGH_PlayerHud only when that optional prefab is present and validates.
        /// </summary>
        public string PlayerHudPrefabName { get; private set; } = "BGH_EnemyHud";

        public PrefabCatalog(AssetBundleLoader loader, ManualLogSource log) {
            _loader = loader;
            _log = log;
        }

        public bool Load() {
            if (!_loader.EnsureLoaded()) return false;
            // Only a valid result is cached. After a failure, every call reloads the bundle's
            // assets and validates them again.
            if (_loadedBundle == _loader.Bundle && _valid) return _valid;
            _prefabs.Clear();
            _loadedBundle = _loader.Bundle;
            GameObject[] loaded = _loadedBundle.LoadAllAssets<GameObject>();
            for (int i = 0; i < loaded.Length; i++) {
                GameObject prefab = loaded[i];
                if (prefab != null) _prefabs[prefab.name] = prefab;
            }

            // Every missing required name is logged before the load fails. Text preparation and
            // binding validation run only while all earlier steps have passed.
            bool ok = true;
            for (int i = 0; i < Required.Length; i++) {
                string name = Required[i];
                if (!_prefabs.ContainsKey(name)) {
                    _log.LogError($"[BGH] AssetBundle is missing prefab '{name}'.");
                    ok = false;
                }
            }
            if (ok) ok = RuntimeTextPreparation.Prepare(_prefabs.Values, _log);
            if (ok) ok = BindingValidation.ValidateCatalog(_prefabs, _log);
            // Reset on each reload so a choice made for an earlier bundle does not carry over.
            PlayerHudPrefabName = "BGH_EnemyHud";
            if (ok && _prefabs.TryGetValue("BGH_PlayerHud", out GameObject optionalPlayerHud)) {
                if (BindingValidation.ValidatePlayerPrefab(optionalPlayerHud, _log))
                    PlayerHudPrefabName = "BGH_PlayerHud";
                else _log.LogWarning("[BGH] Invalid optional BGH_PlayerHud; using the validated EnemyHud appearance for other players.");
            }
            _valid = ok;
            return ok;
        }

        /// <summary>
        /// Forces the next Load to read the bundle again.
        /// </summary>
        public void Reset() {
            _prefabs.Clear();
            _loadedBundle = null;
            _valid = false;
        }

        /// <summary>
        /// Returns null when the catalog is invalid or the name is unknown. The copy keeps its
        /// local transform under the parent and is renamed so it carries no "(Clone)" suffix.
        /// </summary>
        public GameObject Instantiate(string name, Transform parent) {
            if (!Load() || !_prefabs.TryGetValue(name, out GameObject source) || source == null) return null;
            GameObject instance = UnityEngine.Object.Instantiate(source, parent, false);
            instance.name = name;
            return instance;
        }

        // Supporting assets can be added without forcing every optional visual
        // effect to be part of the bgh_assets pipeline.
        private static readonly string[] Required = {
            "BGH_Root", "BGH_Resources", "BGH_Hotbar", "BGH_FoodCarry",
            "BGH_XP", "BGH_MinimapOverlay", "BGH_StatusEffects",
            "BGH_StatusEffectEntry", "BGH_BossHud", "BGH_EnemyHud"
        };
    }

    /// <summary>
    /// Builds player-global overlay from validated AssetBundle prefabs.
    /// </summary>
    internal sealed class PrefabOverlayAssembler {
        private readonly PrefabCatalog _catalog;
        private readonly PrefabViewBinder _binder;
        private readonly ManualLogSource _log;

        public PrefabOverlayAssembler(PrefabCatalog catalog, GalaxyHudConfig config, ManualLogSource log) {
            _catalog = catalog;
            _binder = new PrefabViewBinder(config, log);
            _log = log;
        }

        public PrefabViewBinder Binder => _binder;

        /// <summary>Instantiate and bind one player-global overlay without repeating asset validation.</summary>
        public OverlayView Build(Hud hud) {
            // The root is created without a parent; it becomes an overlay of its own through its
            // Canvas.
            if (hud == null || !_catalog.Load()) return null;
            GameObject root = _catalog.Instantiate("BGH_Root", null);
            if (root == null) return null;
            if (!BindingValidation.ValidateInstance(root, _log)) {
                // Deactivated first because Destroy only takes effect at the end of the frame.
                root.SetActive(false);
                UnityEngine.Object.Destroy(root);
                return null;
            }
            RectTransform rootRect = root.GetComponent<RectTransform>();
            rootRect.localScale = Vector3.one;
            Canvas canvas = root.GetComponent<Canvas>();
            Canvas nativeCanvas = hud.GetComponentInParent<Canvas>();
            // One above the game's HUD canvas, so the overlay draws on top of it.
            if (nativeCanvas != null && canvas != null) canvas.sortingOrder = nativeCanvas.sortingOrder + 1;
            var view = new OverlayView { Root = root, RootRect = rootRect, Canvas = canvas };
            // Sections are found as children of the instantiated root, not instantiated
            // separately. A missing section is logged and its binding is skipped, while the rest
            // of the overlay is still built.
            GameObject resources = Add("BGH_Resources", rootRect);
            if (resources != null) _binder.BindResources(resources, view);
            GameObject hotbar = Add("BGH_Hotbar", rootRect);
            if (hotbar != null) _binder.BindHotbar(hotbar, view);
            GameObject foodCarry = Add("BGH_FoodCarry", rootRect);
            if (foodCarry != null) _binder.BindFoodCarry(foodCarry, view);
            GameObject xp = Add("BGH_XP", rootRect);
            if (xp != null) _binder.BindXp(xp, view);
            GameObject navigation = Add("BGH_MinimapOverlay", rootRect);
            if (navigation != null) _binder.BindNavigation(navigation, view);
            GameObject statuses = Add("BGH_StatusEffects", rootRect);
            if (statuses != null) _binder.BindStatuses(statuses, view);
            // Runs after binding and covers the whole hierarchy at that point, inactive objects
            // included.
            EnsureNoRaycasts(root);
            _log.LogInfo("[BGH] Player-global overlay assembled from editable AssetBundle prefabs.");
            return view;
        }

        /// <summary>
        /// Each call makes a new entry from the cached catalog, or null if the catalog is not
        /// valid.
        /// </summary>
        public GameObject InstantiateStatusEntry(Transform parent) => _catalog.Instantiate("BGH_StatusEffectEntry", parent);

        private GameObject Add(string name, Transform parent) {
            GameObject instance = parent.Find(name)?.gameObject;
            if (instance == null) _log.LogError($"[BGH] Failed to instantiate '{name}'.");
            return instance;
        }

        /// <summary>
        /// Keeps every graphic and canvas group in the overlay, inactive ones included, from
        /// catching pointer events, so clicks reach the game's own UI.
        /// </summary>
        internal static void EnsureNoRaycasts(GameObject root) {
            if (root == null) return;
            Graphic[] graphics = root.GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; i++) graphics[i].raycastTarget = false;
            CanvasGroup[] groups = root.GetComponentsInChildren<CanvasGroup>(true);
            for (int i = 0; i < groups.Length; i++) {
                groups[i].blocksRaycasts = false;
                groups[i].interactable = false;
            }
        }
    }
}
