/*
 * Hides chosen parts of the game's HUD and minimap by driving CanvasGroups instead of deactivating
 * objects, and can put every change back. Capture records a target's original CanvasGroup values
 * once, adding a CanvasGroup if none exists. Hide then zeroes alpha and turns off interaction and
 * raycasts. Hotbar masks are also kept in a separate list, so SetInventoryOpen can show them while
 * the inventory is open and hide them otherwise. Config flags are read only when a Hud or minimap
 * is bound, and Restore clears every cache so the next Bind captures fresh state.
 */
using System.Collections.Generic;
using UnityEngine;

using ZalraRo.Config;
using ZalraRo.UI;

namespace ZalraRo.Runtime
{
    internal sealed class VanillaHudBridge
    {
        private readonly GalaxyHudConfig _config;
        private Hud _hud;
        private Minimap _minimap;
        private bool _inventoryOpen;
        private NavigationView _navigation;
        /// <summary>
        /// Keyed by GameObject, so an object reached by both a field and a path gets one Mask, and
        /// the values seen first are the ones restored.
        /// </summary>
        private readonly Dictionary<GameObject, Mask> _masks = new Dictionary<GameObject, Mask>();
        /// <summary>
        /// A subset of the masks above, so Restore covers these too.
        /// </summary>
        private readonly List<Mask> _hotbars = new List<Mask>();
        private readonly VanillaMinimapPlacement _mapPlacement =
            new VanillaMinimapPlacement();

        internal VanillaHudBridge(GalaxyHudConfig config)
        {
            _config = config;
        }

        public void SetNavigationView(NavigationView view)
        {
            _navigation = view;
        }

        public void Bind(Hud hud)
        {
            if (hud == null) return;
            // A different Hud restores the old one first. Binding the same Hud again returns
            // without re-hiding or capturing hotbars twice.
            if (_hud != null && !ReferenceEquals(_hud, hud)) Restore();
            if (ReferenceEquals(_hud, hud)) return;

            _hud = hud;
            // Config flags are checked only here. Changing one takes effect on the next Bind to a
            // new Hud.
            if (_config.SuppressVanillaResources.Value)
            {
                Hide(hud.m_healthBarRoot);
                Hide(hud.m_staminaBar2Root);
                Hide(hud.m_eitrBarRoot);
                Hide(hud.m_adrenalineBarRoot);
                // Paths are resolved around the hudroot object. A path that is not found is
                // skipped, because Hide ignores null.
                HidePaths(
                    "healthpanel/Health",
                    "healthpanel/healthicon",
                    "healthpanel/darken",
                    "staminapanel",
                    "eitrpanel",
                    "adrenalinepanel");
            }
            if (_config.SuppressVanillaFood.Value)
            {
                Hide(hud.m_foodBarRoot);
                HidePaths(
                    "healthpanel/Food",
                    "healthpanel/FoodText",
                    "healthpanel/foodicon",
                    "healthpanel/foodicon (1)",
                    "healthpanel/food2",
                    "healthpanel/food1",
                    "healthpanel/food0");
            }
            if (_config.SuppressVanillaGuardianPower.Value)
            {
                Hide(hud.m_gpRoot);
                HidePaths("GuardianPower");
            }
            if (_config.SuppressVanillaStatusEffects.Value)
            {
                Hide(hud.m_statusEffectListRoot);
                HidePaths("StatusEffects");
            }
            if (_config.HideVanillaHotbarOutsideInventory.Value)
            {
                // The true argument includes inactive hotbars, so bars enabled later are masked
                // too.
                HotkeyBar[] bars = hud.GetComponentsInChildren<HotkeyBar>(true);
                for (int i = 0; i < bars.Length; i++) _hotbars.Add(Capture(bars[i].gameObject));
            }
            // Reapplies the last known inventory state so freshly captured hotbars start hidden or
            // shown correctly.
            SetInventoryOpen(_inventoryOpen);
            BindMinimap(Minimap.instance);
        }

        private void HidePaths(params string[] paths)
        {
            for (int i = 0; i < paths.Length; i++) Hide(FindInHud(_hud.transform, paths[i]));
        }

        /// <summary>
        /// Tries the Hud transform as hudroot, then child paths, then up to four ancestors named
        /// HUD or hudroot. Example: a Hud under a parent named hudroot resolves through
        /// parent.Find(path).
        /// </summary>
        private static Transform FindInHud(Transform hud, string path)
        {
            if (hud == null) return null;
            if (hud.name == "hudroot") return hud.Find(path);
            Transform direct = hud.Find("hudroot/" + path) ?? hud.Find(path) ??
                hud.Find("HUD/hudroot/" + path);
            if (direct != null) return direct;
            Transform parent = hud.parent;
            for (int i = 0; i < 4 && parent != null; i++, parent = parent.parent)
            {
                if (parent.name == "HUD" || parent.name == "hudroot")
                    return parent.name == "HUD" ? parent.Find("hudroot/" + path) : parent.Find(path);
            }
            return null;
        }

        private void Hide(Component component)
        {
            if (component != null) Capture(component.gameObject).Hide();
        }

        private Mask Capture(GameObject go)
        {
            Mask mask;
            if (_masks.TryGetValue(go, out mask)) return mask;
            // Original values are taken before any Hide, so Restore returns the object to how the
            // game left it.
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            bool added = group == null;
            if (added) group = go.AddComponent<CanvasGroup>();
            mask = new Mask
            {
                Group = group,
                Added = added,
                Alpha = group.alpha,
                Interactable = group.interactable,
                Blocks = group.blocksRaycasts
            };
            _masks.Add(go, mask);
            return mask;
        }

        public void BindMinimap(Minimap map)
        {
            // A null map or the already bound map is a no-op, so repeat calls do not hide anything
            // twice.
            if (map == null || ReferenceEquals(_minimap, map)) return;
            _minimap = map;
            if (_config.SuppressVanillaMinimapBiomeText.Value) Hide(map.m_biomeNameSmall);
            if (_config.SuppressVanillaMinimapWind.Value) Hide(map.m_windMarker);
        }

        /// <summary>
        /// Mirrors the game's small minimap: the navigation root is active only while m_smallRoot
        /// is active, and SetActive runs only on a change. The placement is rebound each call.
        /// </summary>
        public void SyncMinimapLayout()
        {
            if (_navigation?.Root == null) return;
            Minimap map = Minimap.instance;
            // A missing minimap counts as closed, which hides the navigation root.
            bool open = map != null && map.m_smallRoot != null && map.m_smallRoot.activeSelf;
            if (_navigation.Root.gameObject.activeSelf != open)
                _navigation.Root.gameObject.SetActive(open);
            if (map != null) _mapPlacement.Bind(map, _navigation.MapViewport);
        }

        public void MinimapDestroyed(Minimap map)
        {
            if (ReferenceEquals(_minimap, map)) _minimap = null;
        }

        public void SetInventoryOpen(bool open)
        {
            _inventoryOpen = open;
            for (int i = 0; i < _hotbars.Count; i++)
            {
                Mask mask = _hotbars[i];
                // Unity reports a destroyed CanvasGroup as null, so masks on destroyed hotbars are
                // skipped.
                if (mask.Group == null) continue;
                if (open)
                {
                    mask.Group.alpha = mask.Alpha;
                    mask.Group.interactable = mask.Interactable;
                    mask.Group.blocksRaycasts = mask.Blocks;
                }
                else mask.Hide();
            }
        }

        /// <summary>
        /// Restores the minimap placement and every captured mask. It then forgets the Hud, minimap
        /// and masks so a later Bind starts over.
        /// </summary>
        public void Restore()
        {
            _mapPlacement.Restore();
            foreach (Mask mask in _masks.Values) mask.Restore();
            _masks.Clear();
            _hotbars.Clear();
            _hud = null;
            _minimap = null;
        }

        /// <summary>
        /// Original CanvasGroup values for one hidden object, plus whether the group was added
        /// here.
        /// </summary>
        private sealed class Mask
        {
            internal CanvasGroup Group;
            internal float Alpha;
            internal bool Added;
            internal bool Interactable;
            internal bool Blocks;

            internal void Hide()
            {
                if (Group == null) return;
                Group.alpha = 0f;
                Group.interactable = false;
                Group.blocksRaycasts = false;
            }

            internal void Restore()
            {
                if (Group == null) return;
                Group.alpha = Alpha;
                Group.interactable = Interactable;
                Group.blocksRaycasts = Blocks;
            }
        }
    }
}
