/*
 * Snapshots every Graphic and GuiBar under the vanilla HUD object, including inactive ones, and
 * switches them off and back on as a group. Hide disables them, and Restore sets each one back to
 * the enabled state recorded in the constructor, not the state at the time of Hide. A flag makes
 * repeated Hide or Restore calls do nothing. Components destroyed in the meantime are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ZalraRo.UI
{
    /// <summary>
    /// Visual mask that never disables vanilla container or root GameObjects.
    /// It disables only actual vanilla Graphic components and GuiBar components,
    /// tracking their prior state and restoring it exactly once.
    /// </summary>
    internal sealed class VanillaVisualMask
    {
        private readonly Graphic[] _graphics;
        private readonly bool[] _graphicStates;
        private readonly GuiBar[] _bars;
        private readonly bool[] _barStates;
        private bool _hidden;

        public VanillaVisualMask(GameObject vanillaGui)
        {
            // A null GameObject gives empty arrays, so Hide and Restore then change nothing.
            _graphics = vanillaGui != null ? vanillaGui.GetComponentsInChildren<Graphic>(true) : new Graphic[0];
            _graphicStates = new bool[_graphics.Length];
            for (int i = 0; i < _graphics.Length; i++)
                _graphicStates[i] = _graphics[i] != null && _graphics[i].enabled;
            _bars = vanillaGui != null ? vanillaGui.GetComponentsInChildren<GuiBar>(true) : new GuiBar[0];
            _barStates = new bool[_bars.Length];
            for (int i = 0; i < _bars.Length; i++)
                _barStates[i] = _bars[i] != null && _bars[i].enabled;
        }

        public void Hide()
        {
            if (_hidden) return;
            _hidden = true;
            for (int i = 0; i < _graphics.Length; i++)
                if (_graphics[i] != null && !IsOptionalVorEmblem(_graphics[i].transform)) _graphics[i].enabled = false;
            for (int i = 0; i < _bars.Length; i++)
                if (_bars[i] != null) _bars[i].enabled = false;
        }

        // Graphics under a VOR_PathEmblem object are left untouched.
        private static bool IsOptionalVorEmblem(Transform t)
        {
            // The walk starts at the graphic's own transform, so an object named exactly
            // VOR_PathEmblem is exempt as well as everything beneath it.
            for (; t != null; t = t.parent)
            {
                if (t.name == "VOR_PathEmblem") return true;
            }
            return false;
        }

        public void Restore()
        {
            if (!_hidden) return;
            _hidden = false;
            // Exempt graphics are skipped here too, since Hide never changed them.
            for (int i = 0; i < _graphics.Length; i++)
                if (_graphics[i] != null && !IsOptionalVorEmblem(_graphics[i].transform))
                    _graphics[i].enabled = _graphicStates[i];
            for (int i = 0; i < _bars.Length; i++)
                if (_bars[i] != null) _bars[i].enabled = _barStates[i];
        }
    }
}
