/*
 * Drives a running session to check how the overlay replaces the game's own HUD: which vanilla
 * parts are hidden and kept from updating under each setting, how disabling the overlay or a
 * failing update brings them back, and how the scheduler picks its next delay. The last test binds
 * the vanilla bridge directly and checks that restoring returns each canvas group it touched to
 * its earlier state.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using Xunit;
using ZalraRo.Config;
using ZalraRo.Runtime;
using static ZalraRo.Example.Host;

namespace ZalraRo.Tests
{
    public class VanillaTests
    {
        /// <summary>
        /// These are the vanilla HUD and minimap parts that the overlay hides, shared by the
        /// visibility asserts.
        /// </summary>
        private static Component[] Parts()
        {
            Hud hud = Hud.instance;
            return new Component[]
            {
                hud.m_healthBarRoot, hud.m_staminaBar2Root, hud.m_eitrBarRoot, hud.m_adrenalineBarRoot, hud.m_foodBarRoot,
                hud.m_gpRoot, hud.m_statusEffectListRoot, Minimap.instance.m_biomeNameSmall, Minimap.instance.m_windMarker
            };
        }

        /// <summary>
        /// True only if the part's recorded update frame is the current frame, so a part updated on
        /// an earlier frame counts as not updated.
        /// </summary>
        private static bool Updated(string part) => Hud.s_updated.TryGetValue(part, out int frame) && frame == Time.frameCount;

        [Fact]
        public void J14_VanillaPartsAreHiddenAndNotUpdatedPerSettingAndRestoredAtTheEnd()
        {
            using var s = new Session();
            s.Run("wait 1");
            Assert.All(Parts(), part => Assert.False(Shown(part)));
            Assert.False(Updated("health") || Updated("food") || Updated("guardian power") || Updated("status effects"));
            // Turning off food suppression must show and update only the food bar; health stays
            // hidden and is not updated.
            s.Run("set VanillaHUD SuppressVanillaFood false", "wait 0.5");
            Assert.True(Shown(Hud.instance.m_foodBarRoot));
            Assert.True(Updated("food"));
            Assert.False(Shown(Hud.instance.m_healthBarRoot));
            Assert.False(Updated("health"));

            // Groups are captured before Stop, and parts without one are skipped, so the return to
            // full alpha can be checked afterwards.
            CanvasGroup[] groups = Parts().Select(part => part.GetComponent<CanvasGroup>()).Where(g => g != null).ToArray();
            s.Stop();
            Assert.All(groups, group => Assert.Equal(1f, group.alpha));
        }

        [Fact]
        public void J20_EnabledSwitchesTheOverlayAndAFailingUpdateRestoresVanillaAndDisablesIt()
        {
            using var s = new Session();
            s.Run("wait 1", "set General Enabled false", "wait 0.5");
            Assert.False(s.Overlay.gameObject.activeSelf);
            Assert.All(Parts(), part => Assert.True(Shown(part)));
            // Disabling also moves the small map back under the minimap's own transform.
            Assert.Same(Minimap.instance.transform, Minimap.instance.m_smallRoot.transform.parent);
            // The inventory opened while disabled hides the reused overlay's hotbar once enabled.
            s.Run("inventory open", "wait 0.5", "set General Enabled true", "wait 0.5");
            Assert.True(s.Overlay.gameObject.activeSelf);
            Assert.False(Shown(Hud.instance.m_healthBarRoot));
            Assert.False(s.Overlay.Find("BGH_Hotbar").gameObject.activeSelf);
            s.Run("inventory close", "wait 0.5");
            Assert.True(s.Overlay.Find("BGH_Hotbar").gameObject.activeSelf);

            // Nulling the first slot's shared data and signalling a change makes the next update
            // throw, which must restore vanilla and switch Enabled off.
            ItemDrop.ItemData axe = s.Player.m_inventory.GetItemAt(0, 0);
            ItemDrop.ItemData.SharedData shared = axe.m_shared;
            axe.m_shared = null;
            s.Player.m_inventory.Changed();
            s.Run("wait 0.5");
            Assert.Contains("[BGH] HUD update failed; restoring vanilla and disabling GalaxyHUD.", s.Log);
            Assert.False(s.Overlay.gameObject.activeSelf);
            Assert.All(Parts(), part => Assert.True(Shown(part)));
            ZalraRoPlugin.SettingsFile.Save();
            // The config is saved explicitly, then only the text between the General header and
            // the next section is searched for Enabled.
            Assert.Contains("Enabled = false\n", File.ReadAllText(s.ConfigPath).Split("[General]")[1].Split('[')[0]);

            // The scheduler goes on: once mended and enabled again, the overlay is back.
            axe.m_shared = shared;
            s.Run("set General Enabled true", "wait 0.5");
            Assert.True(s.Overlay.gameObject.activeSelf);
        }

        [Fact]
        public void SchedulerDelayIsClampedFlooredWithoutAnOverlayAndShortenedByActivity()
        {
            using var s = new Session(noGraphics: true);
            // This runtime is built on its own config file, separate from the session's plugin.
            var config = new GalaxyHudConfig(new ConfigFile(Path.Combine(s.Directory, "delay.cfg"), false));
            var runtime = new GalaxyHudRuntime(config, new ManualLogSource("test"), s.Directory);
            // For this runtime the delay stays within 0.2 to 0.5 s: 20 Hz still gives 0.2, and 0.5
            // Hz gives 0.5.
            config.SchedulerIdleHz.Value = 20f;
            Assert.Equal(0.2f, runtime.GetRecommendedSchedulerDelay(), 4);
            config.SchedulerIdleHz.Value = 0.5f;
            Assert.Equal(0.5f, runtime.GetRecommendedSchedulerDelay(), 4);
            // Resource activity at 10 Hz shortens the delay to 0.1, below the idle floor, and hot
            // reload shortens it to 0.05.
            config.FastResourceHz.Value = 10f;
            runtime.NotifyResourceActivity(s.Player);
            Assert.Equal(0.1f, runtime.GetRecommendedSchedulerDelay(), 4);
            config.EnableBundleHotReload.Value = true;
            Assert.Equal(0.05f, runtime.GetRecommendedSchedulerDelay(), 4);
            // After two seconds the activity no longer counts, so turning hot reload off returns
            // the delay to the 0.5 idle value.
            s.Run("wait 2");
            config.EnableBundleHotReload.Value = false;
            Assert.Equal(0.5f, runtime.GetRecommendedSchedulerDelay(), 4);
        }

        [Fact]
        public void SchedulerDelayFollowsCombatBindingsAndARunningCooldown()
        {
            using var s = new Session();
            s.Run("wait 2");
            GalaxyHudRuntime runtime = ZalraRoPlugin.Runtime;
            // With the overlay bound, the delay starts at 0.1, and setting the idle rate to 2 Hz
            // gives 0.2.
            Assert.Equal(0.1f, runtime.GetRecommendedSchedulerDelay(), 4);
            s.Run("set Performance SchedulerIdleHz 2");
            Assert.Equal(0.2f, runtime.GetRecommendedSchedulerDelay(), 4);
            // Once the power command has run, a cooldown rate of 8 Hz gives 1 / 8 = 0.125 s.
            s.Run("set Performance CooldownHz 8", "power", "wait 1.5");
            Assert.Equal(0.125f, runtime.GetRecommendedSchedulerDelay(), 4);
        }

        [Fact]
        public void BridgeRestoresTheCanvasGroupsItFoundAndRemovesItsOwnEffect()
        {
            using var s = new Session(noGraphics: true);
            Hud hud = Hud.instance;
            // This group already exists with non-default values, so the restore must bring back
            // 0.7 and non-interactable, not the defaults.
            CanvasGroup found = hud.m_healthBarRoot.gameObject.AddComponent<CanvasGroup>();
            found.alpha = 0.7f;
            found.interactable = false;
            var bridge = new VanillaHudBridge(new GalaxyHudConfig(new ConfigFile(Path.Combine(s.Directory, "bridge.cfg"), false)));
            bridge.Bind(hud);
            CanvasGroup added = hud.m_staminaBar2Root.GetComponent<CanvasGroup>();
            CanvasGroup hotbar = hud.GetComponentsInChildren<HotkeyBar>(true)[0].GetComponent<CanvasGroup>();
            Assert.Equal(0f, found.alpha);
            Assert.Equal(0f, added.alpha);
            Assert.Equal(0f, hotbar.alpha);
            // An open inventory shows the hotbar while the found group stays at 0.
            bridge.SetInventoryOpen(true);
            Assert.Equal(1f, hotbar.alpha);
            Assert.Equal(0f, found.alpha);

            bridge.Restore();
            Assert.Equal((0.7f, false, true), (found.alpha, found.interactable, found.blocksRaycasts));
            Assert.Equal((1f, true, true), (added.alpha, added.interactable, added.blocksRaycasts));
            // A second bind after the restore records 0.7 again, so a second restore leaves it
            // unchanged.
            bridge.Bind(hud);
            bridge.Restore();
            Assert.Equal(0.7f, found.alpha);
        }
    }
}
