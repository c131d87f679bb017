/*
 * Lets the player move and rescale overlay HUD elements at runtime, and keeps each element's
 * offsets as BepInEx config entries. Initialize looks for known child paths under the overlay
 * root. It registers a Part for each element it finds, binds X, Y and Scale under "Layout.<id>",
 * and applies any saved values at once. LateUpdate switches edit mode on and off and picks the
 * element under a click. It turns dragging, the mouse wheel, the arrow keys and R into
 * SetPlacement calls, which clamp the values, write them to config and apply them again. OnGUI
 * draws the selection outline and the toolbar. Close restores the cursor and saves the config
 * file.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZalraRo.UI {
    // Runs after Valheim UI roots update, preventing game scale/layout writes from overriding a
    // loaded layout. F8 edits local Galaxy elements; Escape saves and releases control.
    [DefaultExecutionOrder(32000)]
    internal sealed class HudLayoutEditor : MonoBehaviour {
        /// <summary>
        /// One editable element: its authored baseline plus the config offsets applied on top of
        /// it.
        /// </summary>
        private sealed class Part {
            internal string Id;
            internal RectTransform Rect;
            internal Vector2 Position;
            internal Vector3 Scale;
            internal ConfigEntry<float> X;
            internal ConfigEntry<float> Y;
            internal ConfigEntry<float> Zoom;

            /// <summary>
            /// Adds the offsets to the authored position and scales the authored scale. For
            /// example, Position (100,50) with X=10 and Y=-5 gives (110,45), and a stored Zoom of 4
            /// is clamped to 3.
            /// </summary>
            internal void Apply() {
                // Combat HUD parts are created without a Rect, so Apply does nothing for them.
                if (Rect == null) return;
                Rect.anchoredPosition = Position + new Vector2(X.Value, Y.Value);
                Rect.localScale = Scale * Mathf.Clamp(Zoom.Value, 0.25f, 3f);
            }
        }

        /// <summary>
        /// Set at the end of Initialize. OnDestroy clears it only while it still points at this
        /// instance.
        /// </summary>
        internal static HudLayoutEditor Current { get; private set; }
        /// <summary>
        /// CanEdit refuses to open the editor until this flag is true.
        /// </summary>
        internal static bool InputHooksReady;
        internal static bool IsEditing => Current != null && Current._editing;
        /// <summary>
        /// Order matters: hit testing walks the list from last to first, so a later registration
        /// wins where elements overlap. The toolbar lists the parts in this order.
        /// </summary>
        private readonly List<Part> _parts = new List<Part>(8);
        /// <summary>
        /// Reusable buffer for GetWorldCorners when the selection outline is drawn.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];
        private ConfigFile _config;
        private ConfigEntry<KeyCode> _toggle;
        private bool _editing, _dragging;
        /// <summary>
        /// Cursor lock and visibility saved when editing starts; Close puts them back.
        /// </summary>
        private CursorLockMode _lock;
        private bool _cursor;
        private Part _selected;
        /// <summary>
        /// GUI-space rectangle with its origin at the top left. It is re-centred each time editing
        /// opens.
        /// </summary>
        private Rect _toolbar = new Rect(20f, 20f, 340f, 440f);
        /// <summary>
        /// _pointerStart is the press point in the parent's local space. _offsetStart is the part's
        /// X/Y at that moment, so a drag moves the part relative to where it started.
        /// </summary>
        private Vector2 _pointerStart, _offsetStart, _scroll;
        /// <summary>
        /// Last save failure, shown in the toolbar while the editor is open.
        /// </summary>
        private string _error;
        /// <summary>
        /// Screen size at the last centring, used to notice a resolution change.
        /// </summary>
        private int _screenWidth, _screenHeight;

        /// <summary>
        /// Must run before LateUpdate does anything, because LateUpdate returns early while _toggle
        /// is unbound.
        /// </summary>
        internal void Initialize(ConfigFile config, RectTransform root) {
            _config = config;
            _toggle = config.Bind("LayoutEditor", "ToggleKey", KeyCode.F8,
                "Toggle local HUD layout editor. Escape saves and exits.");
            // Each resource group that exists is registered separately. If none exist, the whole
            // BGH_Resources object is registered instead. Finding one to three of the four logs a
            // warning, but the ones found stay editable.
            int resources = 0;
            foreach (string name in new[] { "Health", "Stamina", "Eitr", "Adrenaline" }) {
                string resourcePath = "BGH_Resources/Binding/" + name;
                if (!(root.Find(resourcePath) is RectTransform)) {
                    continue;
                }

                Register(root, "Resources." + name, resourcePath);
                resources++;
            }

            if (resources == 0) Register(root, "BGH_Resources", "BGH_Resources");
            else if (resources != 4) {
                ZalraRoPlugin.Log.LogWarning(
                    "[BGH] Layout editor: resource groups are incomplete; expected Health, Stamina, Eitr and Adrenaline under BGH_Resources/Binding.");
            }

            // Prefers Binding/Slots and uses Binding/Hotbar/Slots only when the first is missing
            // and the second exists.
            string hotbarPath = "BGH_Hotbar/Binding/Slots";
            if (!(root.Find(hotbarPath) is RectTransform)
                && root.Find("BGH_Hotbar/Binding/Hotbar/Slots") is RectTransform) {
                hotbarPath = "BGH_Hotbar/Binding/Hotbar/Slots";
            }

            // The context panel is tried in three places and the first that exists wins. If none
            // exists, the default path stays and Register skips it without a message.
            string forsakenPath = "BGH_Hotbar/Binding/ForsakenPower";
            string contextPath = "BGH_Hotbar/Binding/Context";
            if (!(root.Find(contextPath) is RectTransform)
                && root.Find("BGH_Hotbar/Binding/Slots/Context") is RectTransform) {
                contextPath = "BGH_Hotbar/Binding/Slots/Context";
            }

            if (!(root.Find(contextPath) is RectTransform)
                && root.Find("BGH_Hotbar/Binding/Hotbar/Context") is RectTransform) {
                contextPath = "BGH_Hotbar/Binding/Hotbar/Context";
            }

            // The split layout is used if any one of the three groups exists. Register ignores the
            // missing ones, and the warning checks only Slots and ForsakenPower.
            bool newHotbar = root.Find(hotbarPath) is RectTransform
                             || root.Find(forsakenPath) is RectTransform
                             || root.Find(contextPath) is RectTransform;
            if (newHotbar) {
                Register(root, "Slots", hotbarPath);
                Register(root, "Context", contextPath);
                Register(root, "ForsakenPower", forsakenPath);
                if (!(root.Find(hotbarPath) is RectTransform)
                    || !(root.Find(forsakenPath) is RectTransform)) {
                    ZalraRoPlugin.Log.LogWarning(
                        "[BGH] Layout editor: incomplete Hotbar groups under Binding (Slots / ForsakenPower).");
                }
            } else {
                // Older layout: the whole hotbar moves as one element.
                Register(root, "BGH_Hotbar", "BGH_Hotbar");
            }

            string foodPath = "BGH_FoodCarry/Binding/Food";
            string carryPath = "BGH_FoodCarry/Binding/Carry";
            // Same pattern as the hotbar: split Food/Carry groups if either exists, otherwise the
            // whole object.
            if (root.Find(foodPath) is RectTransform || root.Find(carryPath) is RectTransform) {
                Register(root, "Food", foodPath);
                Register(root, "Carry", carryPath);
                if (!(root.Find(foodPath) is RectTransform)
                    || !(root.Find(carryPath) is RectTransform)) {
                    ZalraRoPlugin.Log.LogWarning(
                        "[BGH] Layout editor: incomplete FoodCarry groups under Binding (Food / Carry).");
                }
            } else {
                Register(root, "BGH_FoodCarry", "BGH_FoodCarry");
            }

            // Two split minimap layouts are checked before falling back to the whole overlay. In
            // the Map branch, Info is registered without a check, and Register skips it if it is
            // absent.
            if (root.Find("BGH_MinimapOverlay/Binding/MapFrame") is RectTransform
                || root.Find("BGH_MinimapOverlay/Binding/InfoFrame") is RectTransform) {
                Register(root, "MapFrame", "BGH_MinimapOverlay/Binding/MapFrame");
                Register(root, "InfoFrame", "BGH_MinimapOverlay/Binding/InfoFrame");
            } else if (root.Find("BGH_MinimapOverlay/Binding/Map") is RectTransform) {
                Register(root, "Map", "BGH_MinimapOverlay/Binding/Map");
                Register(root, "MapInfo", "BGH_MinimapOverlay/Binding/Info");
            } else {
                Register(root, "BGH_MinimapOverlay", "BGH_MinimapOverlay");
            }
            Register(root, "BGH_XP", "BGH_XP");
            Register(root, "BGH_StatusEffects", "BGH_StatusEffects");
            // Combat HUDs get config entries under the same "Layout.<name>" scheme but no Rect.
            // They are listed in the toolbar and respond to the slider, the arrows and reset,
            // while click selection and the outline skip them.
            foreach (string combatName in new[] { "BGH_EnemyHud", "BGH_BossHud", "BGH_PlayerHud", "BGH_LocalPlayerHud" }) {
                string section = "Layout." + combatName;
                _parts.Add(new Part { Id = combatName, X = config.Bind(section, "X", 0f, "Combat HUD horizontal offset."), Y = config.Bind(section, "Y", 0f, "Combat HUD vertical offset."), Zoom = config.Bind(section, "Scale", 1f, "Combat HUD scale, 0.25 to 3.") });
            }
            // Assigned last, so IsEditing only ever sees an instance whose parts are all
            // registered.
            Current = this;
        }

        /// <summary>
        /// A missing path registers nothing and binds no config. The authored anchored position and
        /// scale are captured as the baseline before the saved offsets are applied.
        /// </summary>
        private void Register(RectTransform root, string id, string path) {
            RectTransform rect = root.Find(path) as RectTransform;
            if (rect == null) return;
            string section = "Layout." + id;
            var part = new Part {
                Id = id,
                Rect = rect,
                Position = rect.anchoredPosition,
                Scale = rect.localScale,
                X = _config.Bind(section, "X", 0f, "Local horizontal offset in parent canvas units."),
                Y = _config.Bind(section, "Y", 0f, "Local vertical offset in parent canvas units."),
                Zoom = _config.Bind(section, "Scale", 1f, "Scale relative to authored element, 0.25 to 3.")
            };
            _parts.Add(part);
            part.Apply();
        }

        /// <summary>
        /// Centres a box of at most 340×560. On a 1920×1080 screen it sits at x=790, y=260. On a
        /// screen narrower than 340 the width shrinks to fit and x becomes 0.
        /// </summary>
        private void CenterToolbar() {
            _toolbar.width = Mathf.Min(340f, Screen.width);
            _toolbar.height = Mathf.Min(560f, Screen.height);
            _toolbar.x = (Screen.width - _toolbar.width) * 0.5f;
            _toolbar.y = (Screen.height - _toolbar.height) * 0.5f;
        }

        // Preserve ordinary Valheim Escape/menu behaviour when editing is inactive.
        private bool CanEdit() => InputHooksReady
                                  && Player.m_localPlayer != null
                                  && !Player.m_localPlayer.IsDead()
                                  && !InventoryGui.IsVisible()
                                  && (Chat.instance == null || !Chat.instance.HasFocus())
                                  && !Console.IsVisible()
                                  && !TextInput.IsVisible()
                                  && !Menu.IsVisible()
                                  && (Minimap.instance == null || Minimap.instance.m_mode != Minimap.MapMode.Large);

        /// <summary>
        /// Pressing the toggle key while editing closes and saves. Opening needs CanEdit, and the
        /// current cursor state is stored before this class overrides it.
        /// </summary>
        private void LateUpdate() {
            if (_toggle == null) return;
            if (Input.GetKeyDown(_toggle.Value)) {
                if (_editing) Close();
                else if (CanEdit()) {
                    _lock = Cursor.lockState;
                    _cursor = Cursor.visible;
                    _editing = true;
                    CenterToolbar();
                    _screenWidth = Screen.width;
                    _screenHeight = Screen.height;
                }
            }
            if (!_editing) return;
            // Escape, or any blocking state such as death, an open inventory, chat focus or the
            // large map, closes the editor and saves.
            if (Input.GetKeyDown(KeyCode.Escape) || !CanEdit()) {
                Close();
                return;
            }
            if (_screenWidth != Screen.width || _screenHeight != Screen.height) {
                CenterToolbar();
                _screenWidth = Screen.width;
                _screenHeight = Screen.height;
            }
            // Re-applied every frame while editing; Close restores the saved values.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // Flips y into GUI coordinates to match _toolbar. For example, on a 1080-pixel screen
            // a mouse y of 1000 becomes 80.
            Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

            // Clicks on the toolbar never change the selection. Any other click first clears the
            // selection, then takes the last-registered active element under the pointer.
            if (Input.GetMouseButtonDown(0) && !_toolbar.Contains(mouse)) {
                _selected = null;
                for (int i = _parts.Count - 1; i >= 0; i--) {
                    Part p = _parts[i];
                    if (p.Rect == null || !p.Rect.gameObject.activeInHierarchy) continue;
                    // Screen-space overlay canvases need a null camera for these conversions;
                    // other canvases use their worldCamera.
                    Camera suppliedCamera = p.Rect.GetComponentInParent<Canvas>()?.renderMode == RenderMode.ScreenSpaceOverlay
                        ? null : p.Rect.GetComponentInParent<Canvas>()?.worldCamera;
                    if (RectTransformUtility.RectangleContainsScreenPoint(p.Rect, Input.mousePosition,
                            suppliedCamera)) {
                        _selected = p;
                        // Dragging starts only if the press converts into the parent's local
                        // space.
                        _dragging = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                            p.Rect.parent as RectTransform, Input.mousePosition, suppliedCamera, out _pointerStart);
                        _offsetStart = new Vector2(p.X.Value, p.Y.Value);
                        break;
                    }
                }
            }

            if (_selected == null) return;
            if (_dragging && _selected.Rect != null && Input.GetMouseButton(0)) {
                Camera suppliedCamera = _selected.Rect.GetComponentInParent<Canvas>()?.renderMode == RenderMode.ScreenSpaceOverlay
                    ? null : _selected.Rect.GetComponentInParent<Canvas>()?.worldCamera;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_selected.Rect.parent as RectTransform, Input.mousePosition, suppliedCamera, out var local)) {
                    // New offset = starting offset + pointer movement. For example, start (10,0),
                    // press at (200,100), pointer now at (230,90) → (40,-10).
                    Vector2 offset = _offsetStart + local - _pointerStart;
                    SetPlacement(_selected, offset.x, offset.y, _selected.Zoom.Value);
                }
            }
            // Releasing the button ends the drag but keeps the selection for wheel and key edits.
            if (!Input.GetMouseButton(0)) _dragging = false;

            // Each wheel unit changes the scale by 0.05, so one notch up from 1 gives 1.05. The
            // wheel is ignored over the toolbar so the list can scroll.
            if (!_toolbar.Contains(mouse) && Mathf.Abs(Input.mouseScrollDelta.y) > 0.01f) {
                SetPlacement(_selected, _selected.X.Value, _selected.Y.Value, _selected.Zoom.Value + Input.mouseScrollDelta.y * 0.05f);
            }
            Vector2 arrows = Vector2.zero;
            // GetKeyDown moves one step per press, not while a key is held; Shift makes the step
            // 10 units. Up raises y.
            float step = Input.GetKey(KeyCode.LeftShift) ? 10f : 1f;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) arrows.x -= step;
            if (Input.GetKeyDown(KeyCode.RightArrow)) arrows.x += step;
            if (Input.GetKeyDown(KeyCode.UpArrow)) arrows.y += step;
            if (Input.GetKeyDown(KeyCode.DownArrow)) arrows.y -= step;
            if (arrows != Vector2.zero) SetPlacement(_selected, _selected.X.Value + arrows.x, _selected.Y.Value + arrows.y, _selected.Zoom.Value);
            // Returns the element to its authored position and scale.
            if (Input.GetKeyDown(KeyCode.R)) SetPlacement(_selected, 0f, 0f, 1f);
        }

        /// <summary>
        /// Clamps to ±10000 units and a scale of 0.25–3, writes the config values and applies them.
        /// The file is written by Close, which calls Save.
        /// </summary>
        private static void SetPlacement(Part p, float x, float y, float scale) {
            p.X.Value = Mathf.Clamp(x, -10000f, 10000f);
            p.Y.Value = Mathf.Clamp(y, -10000f, 10000f);
            p.Zoom.Value = Mathf.Clamp(scale, 0.25f, 3f);
            p.Apply();
        }

        private void OnGUI() {
            if (!_editing) return;
            if (_selected?.Rect != null && _selected.Rect.gameObject.activeInHierarchy) {
                // Corners 0 and 2 are the bottom-left and top-right; their screen y is flipped to
                // draw a GUI box.
                _selected.Rect.GetWorldCorners(_corners);
                Camera suppliedCamera = _selected.Rect.GetComponentInParent<Canvas>()?.renderMode == RenderMode.ScreenSpaceOverlay
                    ? null : _selected.Rect.GetComponentInParent<Canvas>()?.worldCamera;
                Vector2 min = RectTransformUtility.WorldToScreenPoint(suppliedCamera, _corners[0]);
                Vector2 max = RectTransformUtility.WorldToScreenPoint(suppliedCamera, _corners[2]);
                GUI.Box(new Rect(min.x, Screen.height - max.y, max.x - min.x, max.y - min.y), GUIContent.none);
            }
            GUILayout.BeginArea(_toolbar, GUI.skin.box);
            GUILayout.Label("Galaxy HUD — layout editor");
            GUILayout.Label("Drag panel | Wheel: scale | Arrows: move\nShift: 10 units | R: reset | F8/Esc: save");
            // The list gets the toolbar height minus 230, but never less than 60. With a 560
            // toolbar that is 330.
            _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Height(Mathf.Max(60f, _toolbar.height - 230f)));
            // Selecting by name is the only way to reach parts that have no Rect.
            foreach (Part p in _parts) if (GUILayout.Button((_selected == p ? "> " : "") + p.Id)) _selected = p;
            GUILayout.EndScrollView();
            if (_selected != null) {
                GUILayout.Label($"X {_selected.X.Value:0}  Y {_selected.Y.Value:0}  Scale {_selected.Zoom.Value:0.00}");
                float newScale = GUILayout.HorizontalSlider(_selected.Zoom.Value, 0.25f, 3f);
                // The threshold keeps an untouched slider from rewriting config on every GUI pass.
                if (Mathf.Abs(newScale - _selected.Zoom.Value) > 0.001f) SetPlacement(_selected, _selected.X.Value, _selected.Y.Value, newScale);
                if (GUILayout.Button("Reset selected")) SetPlacement(_selected, 0f, 0f, 1f);
            }
            if (GUILayout.Button("Save and close")) Close();
            if (!string.IsNullOrEmpty(_error)) GUILayout.Label(_error);
            GUILayout.EndArea();
        }

        /// <summary>
        /// The _editing guard makes repeated calls harmless. A failed save is caught, logged and
        /// stored in _error for the toolbar.
        /// </summary>
        internal void Close() {
            if (!_editing) return;
            _editing = false;
            _dragging = false;
            Cursor.lockState = _lock;
            Cursor.visible = _cursor;
            try { _config.Save(); } catch (System.Exception ex) { _error = ex.Message; ZalraRoPlugin.Log.LogWarning("[BGH] Layout save failed: " + ex.Message); }
        }
        private void OnDisable() => Close();
        /// <summary>
        /// Disabling or destroying the component still restores the cursor and saves pending edits.
        /// Current is cleared only if it still refers to this instance.
        /// </summary>
        private void OnDestroy() { Close(); if (Current == this) Current = null; }
    }
}
