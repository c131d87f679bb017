/*
 * Keeps a UI element above the local player's head. Each frame it projects a point above the
 * player through the main camera into the parent rect's local space, and eases the host toward
 * that point. The visual is hidden whenever the feature is off, the player is dead, no camera
 * exists, or the point is behind the camera or off screen. Initialize must run first and starts
 * the visual hidden. Each hide resets smoothing, so the next visible frame snaps straight to
 * place.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ZalraRo.UI {
    [DefaultExecutionOrder(10000)]
    internal sealed class LocalPlayerNameplateFollower : MonoBehaviour {
        private const float PositionSmoothingRate = 30f;
        /// <summary>
        /// 150 squared. A target that jumps more than 150 local units snaps instead of easing.
        /// </summary>
        private const float SnapDistanceSquared = 22500f;
        private Player _player;
        private RectTransform _uiParent;
        private RectTransform _host;
        private GameObject _visual;
        private ConfigEntry<bool> _enabled;
        private ConfigEntry<float> _worldHeight;
        private Canvas _canvas;

        private Camera _camera;
        private float _nextCameraProbe;
        private Vector2 _screenPosition;
        private bool _hasScreenPosition;

        internal void Initialize(Player player, RectTransform uiParent, GameObject visual,
            ConfigEntry<bool> enabled, ConfigEntry<float> worldHeight) {
            _player = player;
            _uiParent = uiParent;
            _host = (RectTransform)transform;
            _visual = visual;
            _enabled = enabled;
            _worldHeight = worldHeight;
            _canvas = uiParent != null ? uiParent.GetComponentInParent<Canvas>() : null;
            if (_visual != null) _visual.SetActive(false);
        }

        private void LateUpdate() {
            if (_visual == null) return;
            if (_player == null || _uiParent == null || _enabled == null || !_enabled.Value || _player.IsDead()) {
                HideVisual();
                return;
            }

            float now = Time.unscaledTime;
            // Camera.main is looked up again at most once a second, unless the cached camera is
            // gone or disabled. A different camera resets smoothing so the element does not glide
            // across.
            if (_camera == null || !_camera.isActiveAndEnabled || now >= _nextCameraProbe) {
                Camera probed = Camera.main;
                if (!ReferenceEquals(probed, _camera)) _hasScreenPosition = false;
                _camera = probed;
                _nextCameraProbe = now + 1f;
            }
            if (_camera == null) {
                HideVisual();
                return;
            }

            // The height setting is clamped to 0.5–5 units above the player's position.
            Vector3 world = _player.transform.position + Vector3.up * Mathf.Clamp(_worldHeight.Value, 0.5f, 5f);
            Vector3 screen = _camera.WorldToScreenPoint(world);
            // z <= 0 means the point is behind the camera.
            if (screen.z <= 0f || screen.x < 0f || screen.x > Screen.width || screen.y < 0f || screen.y > Screen.height) {
                HideVisual();
                return;
            }

            Camera suppliedCamera = _canvas != null && _canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? _canvas.worldCamera : null;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_uiParent,
                    screen, suppliedCamera, out Vector2 target)) {
                HideVisual();
                return;
            }
            if (!_hasScreenPosition || (target - _screenPosition).sqrMagnitude > SnapDistanceSquared) {
                _screenPosition = target;
                _hasScreenPosition = true;
            } else {
                // Smoothing that does not depend on frame rate. At 60 fps (dt ≈ 0.0167) blend = 1
                // − e^(−0.5) ≈ 0.39 of the remaining gap per frame.
                float blend = 1f - Mathf.Exp(-Mathf.Max(0f, Time.unscaledDeltaTime) * PositionSmoothingRate);
                _screenPosition = Vector2.Lerp(_screenPosition, target, blend);
            }
            // Skips sub-pixel writes so the RectTransform is not dirtied for no visible change.
            if ((_host.anchoredPosition - _screenPosition).sqrMagnitude > 0.0001f) {
                _host.anchoredPosition = _screenPosition;
            }
            if (!_visual.activeSelf) _visual.SetActive(true);
        }

        private void HideVisual() {
            _hasScreenPosition = false;
            if (_visual != null && _visual.activeSelf) _visual.SetActive(false);
        }


        private void OnDisable() {
            _hasScreenPosition = false;
        }
    }
}
