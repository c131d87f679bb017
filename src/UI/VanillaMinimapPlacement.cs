/*
 * Reparents the small minimap root under a given viewport and scales it so the map image inside
 * fills that viewport; Restore puts everything back. Bind records the root's parent, sibling
 * index, anchors, pivot, size, position, scale and rotation before moving it, and Restore writes
 * those values back. Refresh recomputes the fit only when the viewport size changes, so it can be
 * called every frame. Calling Bind again with the same pair only refreshes, while a new pair first
 * restores the old placement.
 */
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRo.UI
{
    /// <summary>
    /// Moves Valheim's one native, live minimap into a bounded viewport.
    /// No RenderTexture, secondary camera or second map renderer is introduced.
    /// </summary>
    internal sealed class VanillaMinimapPlacement
    {
        private RectTransform _root;
        private RectTransform _viewport;
        private Transform _parent;
        private int _sibling;
        private Vector2 _min;
        private Vector2 _max;
        private Vector2 _pivot;
        private Vector2 _size;
        private Vector2 _originalRectSize;
        private Vector3 _position;
        private Vector3 _scale;
        private Quaternion _rotation;
        private readonly Vector3[] _corners = new Vector3[4];
        private Vector2 _mapCenter;
        private Vector2 _mapSize;
        private Vector2 _lastViewport;

        public void Bind(Minimap map, RectTransform viewport)
        {
            if (map == null || viewport == null || map.m_smallRoot == null ||
                map.m_mapImageSmall == null) return;
            var root = map.m_smallRoot.transform as RectTransform;
            if (root == null) return;
            if (_root == root && _viewport == viewport)
            {
                Refresh();
                return;
            }
            Restore();
            _root = root;
            _viewport = viewport;
            _parent = root.parent;
            _sibling = root.GetSiblingIndex();
            _min = root.anchorMin;
            _max = root.anchorMax;
            _pivot = root.pivot;
            _size = root.sizeDelta;
            _originalRectSize = root.rect.size;
            _position = root.anchoredPosition3D;
            _scale = root.localScale;
            _rotation = root.localRotation;

            // Capture the exact map content rectangle in SmallRoot space before reparenting.
            map.m_mapImageSmall.rectTransform.GetWorldCorners(_corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 2 give the image's minimum and maximum in root-local space.
            Vector3 minimum = root.InverseTransformPoint(_corners[0]);
            Vector3 maximum = root.InverseTransformPoint(_corners[2]);
            _mapCenter = (minimum + maximum) * 0.5f;
            _mapSize = maximum - minimum;
            // A zero-sized image rectangle would divide by zero in Refresh, so binding is
            // abandoned before anything is moved.
            if (_mapSize.x <= 0f || _mapSize.y <= 0f) { _root = null; _viewport = null; return; }

            // Local values are kept while reparenting. With centre anchors, a sizeDelta equal to
            // the old rect size keeps the root's previous dimensions. Making it the first sibling
            // draws it beneath the viewport's other children.
            root.SetParent(viewport, false);
            root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
            root.sizeDelta = _originalRectSize;
            root.localRotation = Quaternion.identity;
            root.SetAsFirstSibling();
            // An impossible size forces the following Refresh to apply the fit.
            _lastViewport = new Vector2(-1f, -1f);
            Refresh();
        }

        public void Refresh()
        {
            if (_root == null || _viewport == null) return;
            Vector2 viewportSize = _viewport.rect.size;
            if (viewportSize == _lastViewport) return;
            _lastViewport = viewportSize;
            // Fit the logical map content to the viewport, then keep its content
            // centre on the viewport centre.
            Vector3 fit = new Vector3(viewportSize.x / _mapSize.x, viewportSize.y / _mapSize.y, 1f);
            // The axes are scaled independently, so the map may stretch. For example, map content
            // 200 by 200 centred at (10, 0) in a 300 by 150 viewport gets scale (1.5, 0.75) and
            // anchored position (-15, 0).
            _root.localScale = fit;
            _root.anchoredPosition = new Vector2(-_mapCenter.x * fit.x, -_mapCenter.y * fit.y);
        }

        public void Restore()
        {
            if (_root != null)
            {
                _root.SetParent(_parent, false);
                _root.SetSiblingIndex(_sibling);
                _root.anchorMin = _min;
                _root.anchorMax = _max;
                _root.pivot = _pivot;
                _root.sizeDelta = _size;
                _root.anchoredPosition3D = _position;
                _root.localScale = _scale;
                _root.localRotation = _rotation;
            }
            // Clearing the references makes Refresh a no-op and lets a later Bind capture fresh
            // values.
            _root = null;
            _viewport = null;
            _parent = null;
        }
    }
}
