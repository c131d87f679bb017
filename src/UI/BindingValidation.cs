/*
 * Checks that the UI prefabs loaded into a name-keyed dictionary, and a live copy of the root
 * canvas, carry the child objects and components that other code looks up by path. ValidateCatalog
 * runs a fixed list of (prefab name, relative path, component type) entries through Check, which
 * tests each path on its own prefab and, for all but three standalone prefabs, again under
 * BGH_Root; Valid holds the per-component rules. ValidateInstance repeats the panel checks on an
 * instantiated root, and ValidatePlayerPrefab applies the enemy HUD layout to the player prefab.
 * Required parts log errors and make the result false; optional parts only log warnings.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZalraRo.UI
{
    /// <summary>
    /// Holds no fields; every member is static and works only on its arguments plus the lookups it
    /// makes through BindingPaths.Find, where a null result is treated as a missing object.
    /// </summary>
    internal static class BindingValidation
    {
        /// <summary>
        /// Returns true only when every listed binding passes and BGH_Root has a Canvas, a
        /// CanvasScaler and six named panel children. Both prefabs and log must be non-null, since
        /// neither is checked before use.
        /// </summary>
        internal static bool ValidateCatalog(Dictionary<string, GameObject> prefabs, ManualLogSource log)
        {
            // ok starts true and is only ever cleared. Combining with &= rather than && means
            // every Check below still runs after a failure, so one pass logs every broken binding
            // instead of stopping at the first.
            bool ok = true;
            // Resource bars: each stat needs a fill Image and a value text. Because these paths
            // end in Fill, Valid also requires the Images to have a sprite and Image.Type.Filled;
            // for example Binding/Health/Fill set to type Simple fails, while Binding/Health/Value
            // only needs a font and a shared material.
            ok &= Check<Image>(prefabs, "BGH_Resources", "Binding/Health/Fill", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Resources", "Binding/Health/Value", log);
            ok &= Check<Image>(prefabs, "BGH_Resources", "Binding/Stamina/Fill", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Resources", "Binding/Stamina/Value", log);
            ok &= Check<Image>(prefabs, "BGH_Resources", "Binding/Eitr/Fill", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Resources", "Binding/Eitr/Value", log);
            ok &= Check<Image>(prefabs, "BGH_Resources", "Binding/Adrenaline/Fill", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Resources", "Binding/Adrenaline/Value", log);
            // Hotbar container, then eight slots that each repeat one nine-entry pattern: the slot
            // RectTransform, three Images (RarityGlow, Selected, Icon), the Quantity and
            // Durability panels, the Count text, and the durability back and fill Images. Slots
            // past Slot8 are not in this list.
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots", log);
            // Valid<RectTransform> succeeds only when the Transform found at the path is a
            // RectTransform, so a slot built as a plain Transform fails even though the object
            // exists.
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1", log);
            // RarityGlow, Selected and Icon do not end in Fill, so any Image component is enough
            // for them; no sprite or fill type is required.
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/Icon", log);
            // The Quantity and Durability panels are checked before their own children, so a
            // missing panel logs one error for itself and one for each child path below it.
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/Panels/Quantity/Count", log);
            // DurabilityBack does not end in Fill, so Valid accepts any Image here; DurabilityFill
            // on the next line does and must be a Filled Image with a sprite.
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot1/Panels/Durability/DurabilityFill", log);
            // Slot2 through Slot8 repeat Slot1's entries with only the slot number changed.
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/Icon", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/Panels/Quantity/Count", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot2/Panels/Durability/DurabilityFill", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/Icon", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/Panels/Quantity/Count", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot3/Panels/Durability/DurabilityFill", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/Icon", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/Panels/Quantity/Count", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot4/Panels/Durability/DurabilityFill", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/Icon", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/Panels/Quantity/Count", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot5/Panels/Durability/DurabilityFill", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/Icon", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/Panels/Quantity/Count", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot6/Panels/Durability/DurabilityFill", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/Icon", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/Panels/Quantity/Count", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot7/Panels/Durability/DurabilityFill", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/Selected", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/Icon", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/Panels/Quantity", log);
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/Panels/Durability", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/Panels/Quantity/Count", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/Panels/Durability/DurabilityBack", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Slots/Slot8/Panels/Durability/DurabilityFill", log);
            // CooldownMask is the one path not ending in Fill that Valid still treats as a fill,
            // so it needs a sprite and Image.Type.Filled; the Icon Image and CooldownText only
            // need the basic component checks.
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/ForsakenPower", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/ForsakenPower/Icon", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/ForsakenPower/CooldownMask", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_Hotbar", "Binding/ForsakenPower/CooldownText", log);
            // The Context slot has the glow and icon of a hotbar slot but no Selected image and no
            // quantity or durability panels.
            ok &= Check<RectTransform>(prefabs, "BGH_Hotbar", "Binding/Context", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Context/RarityGlow", log);
            ok &= Check<Image>(prefabs, "BGH_Hotbar", "Binding/Context/Icon", log);
            // The three food slots are addressed directly as Slot1 to Slot3 under Binding/Food
            // without a per-slot RectTransform entry, so only each slot's Icon Image and Timer
            // text are required.
            ok &= Check<RectTransform>(prefabs, "BGH_FoodCarry", "Binding/Food", log);
            ok &= Check<RectTransform>(prefabs, "BGH_FoodCarry", "Binding/Carry", log);
            ok &= Check<Image>(prefabs, "BGH_FoodCarry", "Binding/Food/Slot1/Icon", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_FoodCarry", "Binding/Food/Slot1/Timer", log);
            ok &= Check<Image>(prefabs, "BGH_FoodCarry", "Binding/Food/Slot2/Icon", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_FoodCarry", "Binding/Food/Slot2/Timer", log);
            ok &= Check<Image>(prefabs, "BGH_FoodCarry", "Binding/Food/Slot3/Icon", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_FoodCarry", "Binding/Food/Slot3/Timer", log);
            // Carry readouts are text only; each needs a font and a shared material to pass Valid.
            ok &= Check<TMP_Text>(prefabs, "BGH_FoodCarry", "Binding/Carry/Weight", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_FoodCarry", "Binding/Carry/Slots", log);
            // Binding/Fill ends in Fill, so the XP bar image gets the same filled-sprite rule as
            // the resource bars.
            ok &= Check<Image>(prefabs, "BGH_XP", "Binding/Fill", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_XP", "Binding/Level", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_XP", "Binding/Progress", log);
            // WindIcon further down is a plain Image check, because its path ends in neither Fill
            // nor CooldownMask.
            ok &= Check<RectTransform>(prefabs, "BGH_MinimapOverlay", "Binding/MapFrame", log);
            ok &= Check<RectTransform>(prefabs, "BGH_MinimapOverlay", "Binding/InfoFrame", log);
            // MapViewport sits inside MapFrame and both are listed separately, so a missing
            // MapFrame logs two errors.
            ok &= Check<RectTransform>(prefabs, "BGH_MinimapOverlay", "Binding/MapFrame/MapViewport", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_MinimapOverlay", "Binding/InfoFrame/Biome", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_MinimapOverlay", "Binding/InfoFrame/Coordinates", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_MinimapOverlay", "Binding/InfoFrame/WorldTime", log);
            ok &= Check<Image>(prefabs, "BGH_MinimapOverlay", "Binding/InfoFrame/WindIcon", log);
            // Only the Content container is required on the status effects panel; entry layout is
            // checked on the separate BGH_StatusEffectEntry prefab that follows.
            ok &= Check<RectTransform>(prefabs, "BGH_StatusEffects", "Binding/Content", log);
            // From here the names are the three standalone prefabs named in Check, so these
            // entries are tested on their own prefab only and never looked up under BGH_Root.
            ok &= Check<Image>(prefabs, "BGH_StatusEffectEntry", "Binding/Icon", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_StatusEffectEntry", "Binding/Name", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_StatusEffectEntry", "Binding/Timer", log);
            // Boss and enemy HUDs share one layout: HealthFill (a filled Image, since it ends in
            // Fill), Name and HealthValue texts, and a LevelBadge RectTransform holding a Level
            // text. ValidatePlayerPrefab checks these same five paths on the player prefab.
            ok &= Check<Image>(prefabs, "BGH_BossHud", "Binding/HealthFill", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_BossHud", "Binding/Name", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_BossHud", "Binding/HealthValue", log);
            ok &= Check<RectTransform>(prefabs, "BGH_BossHud", "Binding/LevelBadge", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_BossHud", "Binding/LevelBadge/Level", log);
            ok &= Check<Image>(prefabs, "BGH_EnemyHud", "Binding/HealthFill", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_EnemyHud", "Binding/Name", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_EnemyHud", "Binding/HealthValue", log);
            ok &= Check<RectTransform>(prefabs, "BGH_EnemyHud", "Binding/LevelBadge", log);
            ok &= Check<TMP_Text>(prefabs, "BGH_EnemyHud", "Binding/LevelBadge/Level", log);
            // Optional extras only produce warnings; ok is not touched in either block that
            // follows.
            GameObject enemyHud;
            // TryGetValue keeps an absent HUD from being reported at all; the warn helpers also
            // return early on a null prefab.
            if (prefabs.TryGetValue("BGH_EnemyHud", out enemyHud))
            {
                WarnIncompleteOptionalPathPanels(enemyHud, log);
                WarnOptionalRelationshipOrbs(enemyHud, log);
            }
            GameObject playerHud;
            // BGH_PlayerHud has no required entries in the list above; its required paths are
            // checked by ValidatePlayerPrefab.
            if (prefabs.TryGetValue("BGH_PlayerHud", out playerHud))
            {
                WarnIncompleteOptionalPathPanels(playerHud, log);
                WarnOptionalRelationshipOrbs(playerHud, log);
            }
            GameObject root;
            // The || chain stops at the first failure, so root is only dereferenced once
            // TryGetValue has found it. A missing root, Canvas or CanvasScaler all produce the
            // same single error, and the panel checks in the else branch are then skipped.
            if (!prefabs.TryGetValue("BGH_Root", out root) || root.GetComponent<Canvas>() == null || root.GetComponent<CanvasScaler>() == null)
            {
                log.LogError("BGH_Root must contain Canvas and CanvasScaler.");
                ok = false;
            }
            else
            {
                // Each panel name is looked up directly under the root and logs its own error,
                // giving a panel-level message beside the per-binding errors Check already logged
                // for that panel. The three standalone prefabs are not expected here.
                if (BindingPaths.Find(root.transform, "BGH_Resources") == null) { log.LogError("BGH_Root missing BGH_Resources"); ok = false; }
                if (BindingPaths.Find(root.transform, "BGH_Hotbar") == null) { log.LogError("BGH_Root missing BGH_Hotbar"); ok = false; }
                if (BindingPaths.Find(root.transform, "BGH_FoodCarry") == null) { log.LogError("BGH_Root missing BGH_FoodCarry"); ok = false; }
                if (BindingPaths.Find(root.transform, "BGH_XP") == null) { log.LogError("BGH_Root missing BGH_XP"); ok = false; }
                if (BindingPaths.Find(root.transform, "BGH_MinimapOverlay") == null) { log.LogError("BGH_Root missing BGH_MinimapOverlay"); ok = false; }
                if (BindingPaths.Find(root.transform, "BGH_StatusEffects") == null) { log.LogError("BGH_Root missing BGH_StatusEffects"); ok = false; }
            }
            // True only if no Check failed and the root passed both its component and panel
            // checks; the optional warnings have no effect on it.
            return ok;
        }

        /// <summary>
        /// Checks a live copy of the root using full paths from the root, such as
        /// BGH_Resources/Binding/Health/Fill. The list mirrors the non-standalone entries of
        /// ValidateCatalog; the enemy, boss and status-entry prefabs are not part of this tree and
        /// are not checked.
        /// </summary>
        internal static bool ValidateInstance(GameObject root, ManualLogSource log)
        {
            // The && chain means GetComponent is never called on a null root.
            bool ok = root != null && root.GetComponent<Canvas>() != null && root.GetComponent<CanvasScaler>() != null;
            // Returns at once, before any binding lookup, so a broken root yields one error
            // instead of one per binding.
            if (!ok) { log.LogError("Instantiated BGH_Root lacks Canvas/CanvasScaler."); return false; }
            // Each line passes the full path to BindingPaths.Find but only the part after the
            // panel name to Valid, which reads that string just for its Fill and CooldownMask
            // suffix test, so the result is the same. Plain if statements keep every check running
            // after a failure, as the &= chain does in ValidateCatalog.
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Health/Fill"), "Binding/Health/Fill")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Health/Fill"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Health/Value"), "Binding/Health/Value")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Health/Value"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Stamina/Fill"), "Binding/Stamina/Fill")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Stamina/Fill"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Stamina/Value"), "Binding/Stamina/Value")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Stamina/Value"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Eitr/Fill"), "Binding/Eitr/Fill")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Eitr/Fill"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Eitr/Value"), "Binding/Eitr/Value")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Eitr/Value"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Adrenaline/Fill"), "Binding/Adrenaline/Fill")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Adrenaline/Fill"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Resources/Binding/Adrenaline/Value"), "Binding/Adrenaline/Value")) { log.LogError("Invalid instantiated binding: BGH_Resources/Binding/Adrenaline/Value"); ok = false; }
            // Hotbar slots 1 to 8 follow the same nine-path pattern as in ValidateCatalog, here
            // rooted at BGH_Hotbar inside the instance.
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots"), "Binding/Slots")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1"), "Binding/Slots/Slot1")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/RarityGlow"), "Binding/Slots/Slot1/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/Selected"), "Binding/Slots/Slot1/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/Icon"), "Binding/Slots/Slot1/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/Panels/Quantity"), "Binding/Slots/Slot1/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/Panels/Durability"), "Binding/Slots/Slot1/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/Panels/Quantity/Count"), "Binding/Slots/Slot1/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot1/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot1/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot1/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot1/Panels/Durability/DurabilityFill"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2"), "Binding/Slots/Slot2")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/RarityGlow"), "Binding/Slots/Slot2/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/Selected"), "Binding/Slots/Slot2/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/Icon"), "Binding/Slots/Slot2/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/Panels/Quantity"), "Binding/Slots/Slot2/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/Panels/Durability"), "Binding/Slots/Slot2/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/Panels/Quantity/Count"), "Binding/Slots/Slot2/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot2/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot2/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot2/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot2/Panels/Durability/DurabilityFill"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3"), "Binding/Slots/Slot3")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/RarityGlow"), "Binding/Slots/Slot3/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/Selected"), "Binding/Slots/Slot3/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/Icon"), "Binding/Slots/Slot3/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/Panels/Quantity"), "Binding/Slots/Slot3/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/Panels/Durability"), "Binding/Slots/Slot3/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/Panels/Quantity/Count"), "Binding/Slots/Slot3/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot3/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot3/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot3/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot3/Panels/Durability/DurabilityFill"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4"), "Binding/Slots/Slot4")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/RarityGlow"), "Binding/Slots/Slot4/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/Selected"), "Binding/Slots/Slot4/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/Icon"), "Binding/Slots/Slot4/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/Panels/Quantity"), "Binding/Slots/Slot4/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/Panels/Durability"), "Binding/Slots/Slot4/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/Panels/Quantity/Count"), "Binding/Slots/Slot4/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot4/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot4/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot4/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot4/Panels/Durability/DurabilityFill"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5"), "Binding/Slots/Slot5")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/RarityGlow"), "Binding/Slots/Slot5/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/Selected"), "Binding/Slots/Slot5/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/Icon"), "Binding/Slots/Slot5/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/Panels/Quantity"), "Binding/Slots/Slot5/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/Panels/Durability"), "Binding/Slots/Slot5/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/Panels/Quantity/Count"), "Binding/Slots/Slot5/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot5/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot5/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot5/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot5/Panels/Durability/DurabilityFill"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6"), "Binding/Slots/Slot6")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/RarityGlow"), "Binding/Slots/Slot6/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/Selected"), "Binding/Slots/Slot6/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/Icon"), "Binding/Slots/Slot6/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/Panels/Quantity"), "Binding/Slots/Slot6/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/Panels/Durability"), "Binding/Slots/Slot6/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/Panels/Quantity/Count"), "Binding/Slots/Slot6/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot6/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot6/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot6/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot6/Panels/Durability/DurabilityFill"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7"), "Binding/Slots/Slot7")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/RarityGlow"), "Binding/Slots/Slot7/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/Selected"), "Binding/Slots/Slot7/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/Icon"), "Binding/Slots/Slot7/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/Panels/Quantity"), "Binding/Slots/Slot7/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/Panels/Durability"), "Binding/Slots/Slot7/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/Panels/Quantity/Count"), "Binding/Slots/Slot7/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot7/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot7/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot7/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot7/Panels/Durability/DurabilityFill"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8"), "Binding/Slots/Slot8")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/RarityGlow"), "Binding/Slots/Slot8/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/Selected"), "Binding/Slots/Slot8/Selected")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/Selected"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/Icon"), "Binding/Slots/Slot8/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/Icon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/Panels/Quantity"), "Binding/Slots/Slot8/Panels/Quantity")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/Panels/Quantity"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/Panels/Durability"), "Binding/Slots/Slot8/Panels/Durability")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/Panels/Durability"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/Panels/Quantity/Count"), "Binding/Slots/Slot8/Panels/Quantity/Count")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/Panels/Quantity/Count"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/Panels/Durability/DurabilityBack"), "Binding/Slots/Slot8/Panels/Durability/DurabilityBack")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/Panels/Durability/DurabilityBack"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Slots/Slot8/Panels/Durability/DurabilityFill"), "Binding/Slots/Slot8/Panels/Durability/DurabilityFill")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Slots/Slot8/Panels/Durability/DurabilityFill"); ok = false; }
            // Same suffix rule as the catalog: CooldownMask needs a sprite and Image.Type.Filled,
            // while the ForsakenPower Icon only needs an Image.
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/ForsakenPower"), "Binding/ForsakenPower")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/ForsakenPower"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/ForsakenPower/Icon"), "Binding/ForsakenPower/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/ForsakenPower/Icon"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/ForsakenPower/CooldownMask"), "Binding/ForsakenPower/CooldownMask")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/ForsakenPower/CooldownMask"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/ForsakenPower/CooldownText"), "Binding/ForsakenPower/CooldownText")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/ForsakenPower/CooldownText"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Context"), "Binding/Context")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Context"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Context/RarityGlow"), "Binding/Context/RarityGlow")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Context/RarityGlow"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_Hotbar/Binding/Context/Icon"), "Binding/Context/Icon")) { log.LogError("Invalid instantiated binding: BGH_Hotbar/Binding/Context/Icon"); ok = false; }
            // Food and Carry, then XP, minimap and the status-effect container complete the root's
            // panels; each error names the full instance path so it can be matched against the
            // hierarchy.
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Food"), "Binding/Food")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Food"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Carry"), "Binding/Carry")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Carry"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Food/Slot1/Icon"), "Binding/Food/Slot1/Icon")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Food/Slot1/Icon"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Food/Slot1/Timer"), "Binding/Food/Slot1/Timer")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Food/Slot1/Timer"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Food/Slot2/Icon"), "Binding/Food/Slot2/Icon")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Food/Slot2/Icon"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Food/Slot2/Timer"), "Binding/Food/Slot2/Timer")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Food/Slot2/Timer"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Food/Slot3/Icon"), "Binding/Food/Slot3/Icon")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Food/Slot3/Icon"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Food/Slot3/Timer"), "Binding/Food/Slot3/Timer")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Food/Slot3/Timer"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Carry/Weight"), "Binding/Carry/Weight")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Carry/Weight"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_FoodCarry/Binding/Carry/Slots"), "Binding/Carry/Slots")) { log.LogError("Invalid instantiated binding: BGH_FoodCarry/Binding/Carry/Slots"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_XP/Binding/Fill"), "Binding/Fill")) { log.LogError("Invalid instantiated binding: BGH_XP/Binding/Fill"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_XP/Binding/Level"), "Binding/Level")) { log.LogError("Invalid instantiated binding: BGH_XP/Binding/Level"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_XP/Binding/Progress"), "Binding/Progress")) { log.LogError("Invalid instantiated binding: BGH_XP/Binding/Progress"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_MinimapOverlay/Binding/MapFrame"), "Binding/MapFrame")) { log.LogError("Invalid instantiated binding: BGH_MinimapOverlay/Binding/MapFrame"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_MinimapOverlay/Binding/InfoFrame"), "Binding/InfoFrame")) { log.LogError("Invalid instantiated binding: BGH_MinimapOverlay/Binding/InfoFrame"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_MinimapOverlay/Binding/MapFrame/MapViewport"), "Binding/MapFrame/MapViewport")) { log.LogError("Invalid instantiated binding: BGH_MinimapOverlay/Binding/MapFrame/MapViewport"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_MinimapOverlay/Binding/InfoFrame/Biome"), "Binding/InfoFrame/Biome")) { log.LogError("Invalid instantiated binding: BGH_MinimapOverlay/Binding/InfoFrame/Biome"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_MinimapOverlay/Binding/InfoFrame/Coordinates"), "Binding/InfoFrame/Coordinates")) { log.LogError("Invalid instantiated binding: BGH_MinimapOverlay/Binding/InfoFrame/Coordinates"); ok = false; }
            if (!Valid<TMP_Text>(BindingPaths.Find(root.transform, "BGH_MinimapOverlay/Binding/InfoFrame/WorldTime"), "Binding/InfoFrame/WorldTime")) { log.LogError("Invalid instantiated binding: BGH_MinimapOverlay/Binding/InfoFrame/WorldTime"); ok = false; }
            if (!Valid<Image>(BindingPaths.Find(root.transform, "BGH_MinimapOverlay/Binding/InfoFrame/WindIcon"), "Binding/InfoFrame/WindIcon")) { log.LogError("Invalid instantiated binding: BGH_MinimapOverlay/Binding/InfoFrame/WindIcon"); ok = false; }
            if (!Valid<RectTransform>(BindingPaths.Find(root.transform, "BGH_StatusEffects/Binding/Content"), "Binding/Content")) { log.LogError("Invalid instantiated binding: BGH_StatusEffects/Binding/Content"); ok = false; }
            // False if any single binding failed; each failure has already been logged with its
            // own path.
            return ok;
        }

        // Relationship orbs (EnemyOrb + FriendOrb) are optional: when both are
        // absent nothing is reported, and an incomplete pair only warns.
        private static void WarnOptionalRelationshipOrbs(GameObject prefab, ManualLogSource log)
        {
            // A null prefab is skipped silently, so callers need no check of their own.
            if (prefab == null) return;
            // Both orbs are looked up first so the case where neither exists can return before any
            // warning.
            Transform enemy = BindingPaths.Find(prefab.transform, "Binding/EnemyOrb");
            Transform friend = BindingPaths.Find(prefab.transform, "Binding/FriendOrb");
            if (enemy == null && friend == null) return;
            // The is-test rejects an orb built as a plain Transform. Example: EnemyOrb present as
            // a RectTransform and FriendOrb absent logs one warning, for FriendOrb only.
            if (enemy == null || !(enemy is RectTransform))
                log.LogWarning("[BGH] Optional " + prefab.name + "/Binding/EnemyOrb is missing or not a RectTransform.");
            if (friend == null || !(friend is RectTransform))
                log.LogWarning("[BGH] Optional " + prefab.name + "/Binding/FriendOrb is missing or not a RectTransform.");
        }

        /// <summary>
        /// For each of three optional panels (emblem, title or rank, faction) picks the first
        /// accepted name that exists on the prefab and checks only that one. When no accepted name
        /// exists, the last fallback is passed on and WarnOptionalPanel returns without a warning
        /// because its root is absent, so a panel left out entirely is never reported.
        /// </summary>
        private static void WarnIncompleteOptionalPathPanels(GameObject prefab, ManualLogSource log)
        {
            if (prefab == null) return;
            // Order sets precedence: EmblemBadge over ShowEmblem over Emblem. Example: a prefab
            // with both ShowEmblem and Emblem has only ShowEmblem/Icon, or ShowEmblem itself,
            // tested for an Image.
            if (BindingPaths.Find(prefab.transform, "Binding/EmblemBadge") != null) WarnOptionalPanel<Image>(prefab, "Binding/EmblemBadge", "Binding/EmblemBadge/Icon", log);
            else if (BindingPaths.Find(prefab.transform, "Binding/ShowEmblem") != null) WarnOptionalPanel<Image>(prefab, "Binding/ShowEmblem", "Binding/ShowEmblem/Icon", log);
            else WarnOptionalPanel<Image>(prefab, "Binding/Emblem", "Binding/Emblem/Icon", log);
            // Binding/Title is passed as both root and child, so its TMP_Text must sit on the
            // Title object itself; the ShowRank and Rank forms look for a Text child first.
            if (BindingPaths.Find(prefab.transform, "Binding/Title") != null) WarnOptionalPanel<TMP_Text>(prefab, "Binding/Title", "Binding/Title", log);
            else if (BindingPaths.Find(prefab.transform, "Binding/ShowRank") != null) WarnOptionalPanel<TMP_Text>(prefab, "Binding/ShowRank", "Binding/ShowRank/Text", log);
            else WarnOptionalPanel<TMP_Text>(prefab, "Binding/Rank", "Binding/Rank/Text", log);
            // Faction has two accepted forms: FactionFrame with a FactionText child, or Faction
            // with a Text child.
            if (BindingPaths.Find(prefab.transform, "Binding/FactionFrame") != null) WarnOptionalPanel<TMP_Text>(prefab, "Binding/FactionFrame", "Binding/FactionFrame/FactionText", log);
            else WarnOptionalPanel<TMP_Text>(prefab, "Binding/Faction", "Binding/Faction/Text", log);
        }

        /// <summary>
        /// Warns when an optional panel exists but neither its expected child nor the panel object
        /// itself carries a T; it returns nothing and never affects a validation result.
        /// </summary>
        private static void WarnOptionalPanel<T>(GameObject prefab, string root, string child, ManualLogSource log) where T : Component
        {
            // Panel and child are both resolved from the prefab root, not from the panel, so child
            // paths are given in full.
            Transform parent = BindingPaths.Find(prefab.transform, root);
            // An absent panel counts as deliberately left out and produces no warning.
            if (parent == null) return;
            Transform childTransform = BindingPaths.Find(prefab.transform, child);
            // A child that exists but lacks T does not end the check; the panel object is tried
            // next. Unlike Valid, only the presence of the component is tested, with no font,
            // material or fill-type rules.
            if (childTransform != null && childTransform.GetComponent<T>() != null) return;
            // Accepting T on the panel root lets a panel carry its image or text directly instead
            // of on the named child.
            if (parent.GetComponent<T>() != null) return;
            log.LogWarning("[BGH] Optional " + prefab.name + "/" + root + " has no " + typeof(T).Name + "; that panel will stay hidden until Unity prefab is corrected.");
        }

        /// <summary>
        /// Checks the player HUD against the enemy HUD layout: a RectTransform on the prefab root
        /// plus the same five bindings Check requires of BGH_EnemyHud. Returns false without
        /// logging when the prefab is null or lacks a RectTransform.
        /// </summary>
        internal static bool ValidatePlayerPrefab(GameObject prefab, ManualLogSource log)
        {
            if (prefab == null || prefab.GetComponent<RectTransform>() == null) return false;
            // The && chain stops at the first failing path, so later paths are not tested and only
            // one general warning is logged, without naming which path failed.
            var ok = Valid<Image>(BindingPaths.Find(prefab.transform, "Binding/HealthFill"), "Binding/HealthFill")
                && Valid<TMP_Text>(BindingPaths.Find(prefab.transform, "Binding/Name"), "Binding/Name")
                && Valid<TMP_Text>(BindingPaths.Find(prefab.transform, "Binding/HealthValue"), "Binding/HealthValue")
                && Valid<RectTransform>(BindingPaths.Find(prefab.transform, "Binding/LevelBadge"), "Binding/LevelBadge")
                && Valid<TMP_Text>(BindingPaths.Find(prefab.transform, "Binding/LevelBadge/Level"), "Binding/LevelBadge/Level");
            // A mismatch is logged as a warning, not an error, though the false result still
            // reaches the caller.
            if (!ok) log.LogWarning("[BGH] BGH_PlayerHud does not match the EnemyHud binding contract.");
            return ok;
        }

        /// <summary>
        /// Shared rules for one binding: the object must exist and carry T; text components also
        /// need a font and a shared material; Images whose path ends in Fill or CooldownMask must
        /// be Filled Images with a sprite. Any other component, such as a RectTransform, passes
        /// once GetComponent finds it. Failures are not logged here; callers log with their own
        /// message.
        /// </summary>
        private static bool Valid<T>(Transform t, string path) where T : Component
        {
            if (t == null) return false;
            T c = t.GetComponent<T>();
            if (c == null) return false;
            // GetComponent<TMP_Text> returns whichever concrete TextMeshPro component is attached,
            // and the as-cast then applies the font rule to it.
            TMP_Text text = c as TMP_Text;
            if (text != null && (text.font == null || text.fontSharedMaterial == null)) return false;
            Image img = c as Image;
            // The suffix test is ordinal and so case-sensitive: Binding/Health/Fill and
            // DurabilityFill match, while DurabilityBack, Icon or a lowercase fill do not. For a
            // matching path the result depends only on the sprite and the fill type.
            if (img != null && (path.EndsWith("Fill", System.StringComparison.Ordinal) || path.EndsWith("CooldownMask", System.StringComparison.Ordinal)))
                return img.sprite != null && img.type == Image.Type.Filled;
            // Reached by RectTransform bindings, by text with a font and material, and by Images
            // whose path is neither a fill nor a cooldown mask.
            return true;
        }

        /// <summary>
        /// Validates one catalog entry and logs it on failure. The binding is checked on the named
        /// prefab and, for any name but the three standalone prefabs, again at name + "/" + path
        /// under BGH_Root. Example: BGH_XP with Binding/Level checks that prefab's Binding/Level
        /// and then BGH_Root's BGH_XP/Binding/Level.
        /// </summary>
        private static bool Check<T>(Dictionary<string, GameObject> prefabs, string name, string path, ManualLogSource log) where T : Component
        {
            GameObject prefab;
            // A name absent from the dictionary falls through to the same error as a bad binding.
            if (prefabs.TryGetValue(name, out prefab))
            {
                // path is relative to the prefab's own root transform.
                Transform t = BindingPaths.Find(prefab.transform, path);
                if (Valid<T>(t, path))
                {
                    // Exact string match on three names; these are not expected under BGH_Root,
                    // and ValidateCatalog's root panel list omits them as well, so the second
                    // lookup is skipped.
                    bool standalonePrefab = name == "BGH_EnemyHud" || name == "BGH_BossHud" || name == "BGH_StatusEffectEntry";
                    if (standalonePrefab) return true;
                    GameObject root;
                    // Panels other than the standalone EnemyHud/BossHud/StatusEffectEntry
                    // prefabs must also be present under BGH_Root with the same binding.
                    if (prefabs.TryGetValue("BGH_Root", out root) && Valid<T>(BindingPaths.Find(root.transform, name + "/" + path), path))
                        return true;
                }
            }
            // One error covers every failure: absent prefab, missing or invalid binding on the
            // prefab, absent BGH_Root, or an invalid copy under the root. The message does not say
            // which of these occurred.
            log.LogError("Invalid BGH binding: " + name + "/" + path + " requires " + typeof(T).Name);
            return false;
        }
    }
}
