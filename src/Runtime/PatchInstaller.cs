/*
 * Hooks game methods with Harmony so a HUD runtime hears about HUD, minimap, player and inventory
 * lifecycle, resource changes, equipment, food, skills, status effects and the enemy HUD. Some
 * hooks can also veto the game's own HUD update methods. PatchInstaller resolves each target by
 * name, plus parameter types where overloads exist. It records the target in a set so it is
 * patched once, and logs and skips targets that are missing, ambiguous or throw. Each hook points
 * at a static method of PatchCallbacks, which forwards to ZalraRoPlugin.Runtime through a
 * null-conditional call, so hooks firing while no runtime exists do nothing. Uninstall removes
 * every patch made under this Harmony id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;

namespace ZalraRo.Runtime
{
    internal sealed class PatchInstaller
    {
        private readonly Harmony _harmony;
        private readonly ManualLogSource _log;
        /// <summary>
        /// Holds every resolved target already hooked. A target is added before the Harmony call,
        /// so if that call throws, the method stays in the set and is not retried by later
        /// requests.
        /// </summary>
        private readonly HashSet<MethodBase> _patched = new HashSet<MethodBase>();

        public PatchInstaller(string guid, ManualLogSource log)
        {
            // All patches, including those made by EditorInputGuard, share this id; that is what
            // lets Uninstall remove them together.
            _harmony = new Harmony(guid);
            _log = log;
        }

        public void Install()
        {
            // Awake hooks are postfixes, so the runtime sees an initialised object. OnDestroy
            // hooks are prefixes, so it can drop references while the object is still intact.
            Postfix(typeof(Hud), nameof(Hud.Awake), nameof(PatchCallbacks.HudAwake));
            Prefix(typeof(Hud), nameof(Hud.OnDestroy), nameof(PatchCallbacks.HudDestroying));
            Postfix(typeof(Minimap), nameof(Minimap.Awake), nameof(PatchCallbacks.MinimapAwake));
            Prefix(typeof(Minimap), nameof(Minimap.OnDestroy), nameof(PatchCallbacks.MinimapDestroying));
            // Names passed as plain strings are resolved by AccessTools, which also finds
            // non-public members. A misspelt name only logs a warning.
            Postfix(typeof(Player), "OnSpawned", nameof(PatchCallbacks.PlayerSpawned));
            Prefix(typeof(Player), nameof(Player.OnDestroy), nameof(PatchCallbacks.PlayerDestroying));
            Postfix(typeof(InventoryGui), nameof(InventoryGui.Show), nameof(PatchCallbacks.InventoryShown));
            Postfix(typeof(InventoryGui), nameof(InventoryGui.Hide), nameof(PatchCallbacks.InventoryHidden));

            // These prefixes return bool, and Harmony skips the original method when a prefix
            // returns false. That is how the game's own bars stop updating while the runtime
            // suppresses them.
            Prefix(typeof(Hud), nameof(Hud.UpdateHealth), nameof(PatchCallbacks.AllowVanillaResourceHud));
            Prefix(typeof(Hud), nameof(Hud.UpdateStamina), nameof(PatchCallbacks.AllowVanillaResourceHud));
            Prefix(typeof(Hud), nameof(Hud.UpdateAdrenaline), nameof(PatchCallbacks.AllowVanillaResourceHud));
            Prefix(typeof(Hud), nameof(Hud.UpdateEitr), nameof(PatchCallbacks.AllowVanillaResourceHud));
            Prefix(typeof(Hud), nameof(Hud.UpdateFood), nameof(PatchCallbacks.AllowVanillaFoodHud));
            Prefix(typeof(Hud), nameof(Hud.UpdateGuardianPower), nameof(PatchCallbacks.AllowVanillaGuardianPowerHud));
            Prefix(typeof(Hud), "UpdateStatusEffects", nameof(PatchCallbacks.AllowVanillaStatusHud));

            // Health setters and stamina, eitr and adrenaline changes all funnel into the same
            // resource notification.
            Postfix(typeof(Character), "SetHealth", nameof(PatchCallbacks.CharacterHealthChanged));
            Postfix(typeof(Character), "SetMaxHealth", nameof(PatchCallbacks.CharacterHealthChanged));
            Postfix(typeof(Character), "SetLevel", nameof(PatchCallbacks.CharacterLevelChanged));
            Postfix(typeof(Character), "UseStamina", nameof(PatchCallbacks.CharacterResourceActivity));
            Postfix(typeof(Character), "AddStamina", nameof(PatchCallbacks.CharacterResourceActivity));
            Postfix(typeof(Character), "UseEitr", nameof(PatchCallbacks.CharacterResourceActivity));
            Postfix(typeof(Character), "AddEitr", nameof(PatchCallbacks.CharacterResourceActivity));
            Postfix(typeof(Character), "AddAdrenaline", nameof(PatchCallbacks.CharacterResourceActivity));

            // AccessTools searches base types, so a Player name that only exists on Character
            // resolves to the method already hooked above. The set then skips it, and the
            // Character callback stays in effect.
            Postfix(typeof(Player), "UseStamina", nameof(PatchCallbacks.PlayerResourceActivity));
            Postfix(typeof(Player), "AddStamina", nameof(PatchCallbacks.PlayerResourceActivity));
            Postfix(typeof(Player), "UseEitr", nameof(PatchCallbacks.PlayerResourceActivity));
            Postfix(typeof(Player), "AddEitr", nameof(PatchCallbacks.PlayerResourceActivity));
            Postfix(typeof(Player), "AddAdrenaline", nameof(PatchCallbacks.PlayerResourceActivity));
            // The parameter types select the (float, bool) overload. An overloaded name without
            // types throws AmbiguousMatchException and is skipped with a log entry.
            Postfix(
                typeof(Player),
                "SetMaxStamina",
                nameof(PatchCallbacks.PlayerMaxResourceChanged),
                new[] { typeof(float), typeof(bool) });
            Postfix(
                typeof(Player),
                "SetMaxEitr",
                nameof(PatchCallbacks.PlayerMaxResourceChanged),
                new[] { typeof(float), typeof(bool) });
            Postfix(
                typeof(Player),
                "SetMaxHealth",
                nameof(PatchCallbacks.PlayerMaxResourceChanged),
                new[] { typeof(float), typeof(bool) });

            Postfix(typeof(Humanoid), "EquipItem", nameof(PatchCallbacks.EquipmentChanged));
            Postfix(typeof(Humanoid), "UnequipItem", nameof(PatchCallbacks.EquipmentChanged));
            Postfix(typeof(Humanoid), "DrainEquipedItemDurability", nameof(PatchCallbacks.EquipmentChanged));
            Postfix(typeof(Player), "SetWeaponLoaded", nameof(PatchCallbacks.PlayerWeaponLoaded));
            Postfix(typeof(Player), "UseHotbarItem", nameof(PatchCallbacks.PlayerHotbarUsed));
            Postfix(typeof(Player), "EatFood", nameof(PatchCallbacks.PlayerFoodChanged));
            Postfix(typeof(Player), "ClearFood", nameof(PatchCallbacks.PlayerFoodChanged));
            Postfix(typeof(Player), "RemoveOneFood", nameof(PatchCallbacks.PlayerFoodChanged));
            Postfix(typeof(Player), "SetGuardianPower", nameof(PatchCallbacks.PlayerGuardianPowerChanged));
            Postfix(typeof(Player), "StartGuardianPower", nameof(PatchCallbacks.PlayerGuardianPowerChanged));
            Postfix(typeof(Player), "OnSkillLevelup", nameof(PatchCallbacks.PlayerSkillChanged));
            Postfix(typeof(Skills), "LowerAllSkills", nameof(PatchCallbacks.SkillsChanged));
            Postfix(typeof(Skills), "ResetSkill", nameof(PatchCallbacks.SkillsChanged));
            Postfix(typeof(Skills), "RebalanceSkills", nameof(PatchCallbacks.SkillsChanged));
            Postfix(typeof(Skills), "Clear", nameof(PatchCallbacks.SkillsChanged));

            Postfix(typeof(SEMan), "Internal_AddStatusEffect", nameof(PatchCallbacks.StatusEffectsChanged));
            // Both RemoveStatusEffect overloads, by effect object and by int, are hooked, so
            // removals through either path reach the runtime.
            Postfix(
                typeof(SEMan),
                nameof(SEMan.RemoveStatusEffect),
                nameof(PatchCallbacks.StatusEffectsChanged),
                new[] { typeof(StatusEffect), typeof(bool) });
            Postfix(
                typeof(SEMan),
                nameof(SEMan.RemoveStatusEffect),
                nameof(PatchCallbacks.StatusEffectsChanged),
                new[] { typeof(int), typeof(bool) });
            Postfix(typeof(SEMan), "RemoveAllStatusEffects", nameof(PatchCallbacks.StatusEffectsChanged));
            Postfix(typeof(EnemyHud), nameof(EnemyHud.Awake), nameof(PatchCallbacks.EnemyHudAwake));
            Prefix(typeof(EnemyHud), nameof(EnemyHud.OnDestroy), nameof(PatchCallbacks.EnemyHudDestroying));
            // ShowHud gets a postfix so the enemy HUD entry already exists when the runtime is
            // told. RemoveCharacterHud gets a prefix so the entry still exists.
            Postfix(typeof(EnemyHud), "ShowHud", nameof(PatchCallbacks.EnemyHudShown), new[] { typeof(Character), typeof(bool) });
            Prefix(typeof(EnemyHud), "RemoveCharacterHud", nameof(PatchCallbacks.EnemyHudRemoving), new[] { typeof(Character) });
            // A failure here is caught so the already installed patch set stays in place; only the
            // exception message is logged.
            try
            {
                EditorInputGuard.Install(_harmony);
            }
            catch (Exception exception)
            {
                _log.LogError("[BGH] " + exception.Message);
            }
            // Logged whenever Install finishes, even if some targets were skipped above.
            _log.LogInfo("[BGH] Direct/publicized Harmony patch set installed.");
        }

        private void Prefix(Type type, string method, string callback, Type[] args = null)
        {
            Patch(type, method, callback, true, args);
        }

        private void Postfix(Type type, string method, string callback, Type[] args = null)
        {
            Patch(type, method, callback, false, args);
        }

        /// <summary>
        /// Shared path for both hook kinds: resolve the target, skip duplicates, then attach the
        /// named PatchCallbacks method as prefix or postfix. Errors are logged, never rethrown.
        /// </summary>
        private void Patch(
            Type type,
            string method,
            string callback,
            bool prefix,
            Type[] args)
        {
            try
            {
                // Without argument types the lookup is by name only, which fails on overloaded
                // names.
                MethodInfo target = args == null
                    ? AccessTools.Method(type, method)
                    : AccessTools.Method(type, method, args);
                if (target == null)
                {
                    _log.LogWarning("[BGH] Patch target not found: " +
                        FormatTarget(type, method, args));
                    return;
                }

                // HashSet.Add returns false for a method already patched, so duplicate requests
                // are no-ops.
                if (!_patched.Add(target)) return;
                // The callback is looked up by name on PatchCallbacks, so it must exist there as a
                // static method with a matching name.
                HarmonyMethod callbackMethod = new HarmonyMethod(typeof(PatchCallbacks), callback);
                if (prefix)
                    _harmony.Patch(target, prefix: callbackMethod);
                else
                    _harmony.Patch(target, postfix: callbackMethod);
            }
            catch (AmbiguousMatchException exception)
            {
                _log.LogError("[BGH] Ambiguous Harmony target skipped: " +
                    FormatTarget(type, method, args) + ". " + exception.Message);
            }
            catch (Exception exception)
            {
                _log.LogError("[BGH] Harmony patch skipped: " +
                    FormatTarget(type, method, args) + ". " +
                    exception.GetType().Name + ": " + exception.Message);
            }
        }

        /// <summary>
        /// Builds a readable target for log lines. Example: SEMan.RemoveStatusEffect with int and
        /// bool gives "SEMan.RemoveStatusEffect(Int32, Boolean)". A null entry prints as
        /// &lt;null&gt;.
        /// </summary>
        private static string FormatTarget(Type type, string method, Type[] args)
        {
            if (args == null || args.Length == 0) return type.Name + "." + method;
            string[] names = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
                names[i] = args[i]?.Name ?? "<null>";
            return type.Name + "." + method + "(" + string.Join(", ", names) + ")";
        }

        public void Uninstall()
        {
            // Removes only patches owned by this instance's id, leaving other mods' patches on the
            // same methods in place.
            _harmony.UnpatchAll(_harmony.Id);
        }
    }

    /// <summary>
    /// Harmony injects parameters by name: __instance is the patched object and __0 is the original
    /// call's first argument.
    /// </summary>
    internal static class PatchCallbacks
    {
        /// <summary>
        /// Read on every call, so callbacks always reach the current runtime and do nothing while
        /// it is null.
        /// </summary>
        private static GalaxyHudRuntime Runtime => ZalraRoPlugin.Runtime;

        public static void HudAwake(Hud __instance) { Runtime?.NotifyHud(__instance); }
        public static void HudDestroying(Hud __instance) { Runtime?.NotifyHudDestroyed(__instance); }
        public static void MinimapAwake(Minimap __instance) { Runtime?.NotifyMinimapAwake(__instance); }
        public static void MinimapDestroying(Minimap __instance) { Runtime?.NotifyMinimapDestroyed(__instance); }
        public static void PlayerSpawned(Player __instance) { Runtime?.NotifyPlayerSpawned(__instance); }
        public static void PlayerDestroying(Player __instance) { Runtime?.NotifyPlayerDestroyed(__instance); }
        public static void InventoryShown() { Runtime?.SetInventoryOpen(true); }
        public static void InventoryHidden() { Runtime?.SetInventoryOpen(false); }

        public static bool AllowVanillaResourceHud()
        {
            // With no runtime, the default is false, so the game's own HUD update runs.
            return !(Runtime?.SuppressResources ?? false);
        }

        public static bool AllowVanillaFoodHud()
        {
            return !(Runtime?.SuppressFood ?? false);
        }

        public static bool AllowVanillaGuardianPowerHud()
        {
            return !(Runtime?.SuppressGuardianPower ?? false);
        }

        public static bool AllowVanillaStatusHud()
        {
            return !(Runtime?.SuppressStatuses ?? false);
        }

        public static void CharacterHealthChanged(Character __instance)
        {
            Runtime?.NotifyResourceActivity(__instance);
        }

        public static void CharacterResourceActivity(Character __instance)
        {
            Runtime?.NotifyResourceActivity(__instance);
        }

        public static void CharacterLevelChanged(Character __instance)
        {
            Runtime?.NotifyCharacterLevel(__instance);
        }

        public static void PlayerResourceActivity(Player __instance)
        {
            Runtime?.NotifyResourceActivity(__instance);
        }

        public static void PlayerMaxResourceChanged(Player __instance)
        {
            Runtime?.NotifyResourceActivity(__instance);
        }

        public static void EquipmentChanged(Humanoid __instance)
        {
            Runtime?.NotifyEquipmentChanged(__instance);
        }

        public static void PlayerWeaponLoaded(Player __instance)
        {
            Runtime?.NotifyWeaponLoaded(__instance);
        }

        /// <summary>
        /// Hotbar use marks both the hotbar and the context slot dirty, since using an item can
        /// change either.
        /// </summary>
        public static void PlayerHotbarUsed(Player __instance)
        {
            Runtime?.Invalidate(DirtyFlags.Hotbar | DirtyFlags.Context);
        }

        public static void PlayerFoodChanged(Player __instance)
        {
            Runtime?.NotifyFoodChanged(__instance);
        }

        public static void PlayerGuardianPowerChanged(Player __instance)
        {
            Runtime?.NotifyGuardianPowerChanged(__instance);
        }

        public static void PlayerSkillChanged(Player __instance)
        {
            Runtime?.NotifySkillsChanged(__instance);
        }

        public static void SkillsChanged(Skills __instance)
        {
            Runtime?.NotifySkillsChanged(__instance);
        }

        public static void StatusEffectsChanged(SEMan __instance)
        {
            Runtime?.NotifyStatusEffectsChanged(__instance);
        }

        public static void EnemyHudAwake(EnemyHud __instance)
        {
            Runtime?.NotifyEnemyHudAwake(__instance);
        }

        /// <summary>
        /// Takes no arguments because the runtime only needs to know the enemy HUD is going away.
        /// </summary>
        public static void EnemyHudDestroying()
        {
            Runtime?.NotifyEnemyHudDestroyed();
        }

        /// <summary>
        /// __0 is the character whose HUD is being shown.
        /// </summary>
        public static void EnemyHudShown(EnemyHud __instance, Character __0)
        {
            Runtime?.NotifyEnemyHudShown(__instance, __0);
        }

        /// <summary>
        /// A prefix, so the character's HUD entry is still present when the runtime hears about the
        /// removal.
        /// </summary>
        public static void EnemyHudRemoving(Character __0)
        {
            Runtime?.NotifyEnemyHudRemoving(__0);
        }
    }
}
