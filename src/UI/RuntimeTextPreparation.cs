/*
 * Finds one usable TMP text on the live HUD and copies its font asset and shared material onto
 * every TMP text in the given prefabs, including inactive ones. A candidate counts as usable only
 * when its font has an atlas texture and its shared material has a supported shader and a main
 * texture. While no such text exists the method returns false so the caller can try again. A
 * static flag limits the waiting warning to one message per run of failures.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZalraRo.UI
{
    /// <summary>
    /// Copies the native Valheim TMP font/material pair into the bundled prefabs.
    /// </summary>
    internal static class RuntimeTextPreparation
    {
        /// <summary>
        /// Shared across calls. It is set after the first failed attempt and cleared on success, so
        /// a later stall warns again.
        /// </summary>
        private static bool _waitingLogged;

        internal static bool Prepare(IEnumerable<GameObject> prefabs, ManualLogSource log)
        {
            Hud hud = Hud.instance;
            TMP_Text native = null;
            if (hud != null)
            {
                foreach (TMP_Text candidate in hud.GetComponentsInChildren<TMP_Text>(true))
                {
                    if (candidate == null || candidate.font == null || candidate.font.atlasTexture == null)
                    {
                        continue;
                    }
                    Material material = candidate.fontSharedMaterial;
                    if (material == null || material.shader == null || !material.shader.isSupported ||
                        material.mainTexture == null)
                    {
                        continue;
                    }
                    // The first usable text is kept as a fallback. Any later one whose font name
                    // contains "norse", ignoring case, replaces it and ends the scan.
                    if (native == null) native = candidate;
                    if (candidate.font.name.IndexOf("norse", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        native = candidate;
                        break;
                    }
                }
            }

            if (native == null)
            {
                if (!_waitingLogged)
                    log.LogWarning("[BGH] Waiting for a usable native HUD TMP font/material/atlas. Overlay remains disabled; loading will retry.");
                _waitingLogged = true;
                return false;
            }

            int count = 0;
            foreach (GameObject prefab in prefabs)
            {
                foreach (TMP_Text text in prefab.GetComponentsInChildren<TMP_Text>(true))
                {
                    text.font = native.font;
                    text.fontSharedMaterial = native.fontSharedMaterial;
                    count++;
                }
            }
            _waitingLogged = false;
            log.LogInfo("[BGH] Prepared " + count + " bundled TMP texts with native font/material: " + native.font.name);
            return true;
        }
    }
}
