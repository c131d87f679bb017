/*
 * Freezes local player input, controller input and camera updates while the HUD layout editor is
 * editing, using Harmony patches on the game's own methods. Install resolves all three targets
 * before patching any of them, so a missing method throws before a single patch is applied. The
 * patches hold no state of their own and read HudLayoutEditor.IsEditing on every call.
 */
using System;
using System.Reflection;
using ZalraRo.UI;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ZalraRo.Runtime
{
    internal static class EditorInputGuard
    {
        internal static void Install(Harmony harmony)
        {
            MethodInfo playerInput = AccessTools.Method(typeof(Player), "TakeInput");
            MethodInfo controllerInput = AccessTools.Method(typeof(PlayerController), "TakeInput");
            MethodInfo camera = AccessTools.Method(typeof(GameCamera), "UpdateCamera", new[] { typeof(float) });
            if (playerInput == null || controllerInput == null || camera == null)
                throw new InvalidOperationException("HUD editor input hooks unavailable; editor is disabled.");
            harmony.Patch(playerInput,
                postfix: new HarmonyMethod(typeof(EditorInputGuard), nameof(PlayerInput)));
            harmony.Patch(controllerInput,
                postfix: new HarmonyMethod(typeof(EditorInputGuard), nameof(ControllerInput)));
            harmony.Patch(camera,
                prefix: new HarmonyMethod(typeof(EditorInputGuard), nameof(CameraInput)));
            // Reached only after all three Patch calls return, so the flag reports that every hook
            // is in place.
            HudLayoutEditor.InputHooksReady = true;
        }

        private static void PlayerInput(Player __instance, ref bool __result)
        {
            // Postfix that overrides whatever TakeInput computed, and only for the local player,
            // so other Player instances keep their own result while editing.
            if (__instance == Player.m_localPlayer && HudLayoutEditor.IsEditing) __result = false;
        }

        private static void ControllerInput(ref bool __result)
        {
            // Same override for PlayerController, but with no player check.
            if (HudLayoutEditor.IsEditing) __result = false;
        }

        private static bool CameraInput()
        {
            // A Harmony prefix returning false skips the original UpdateCamera, so the camera
            // stays still while editing; returning true lets it run as usual.
            return !HudLayoutEditor.IsEditing;
        }
    }
}
