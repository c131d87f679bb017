/*
 * Starts the plugin through the BepInEx chainloader in a test session and checks the full
 * lifecycle: startup log lines, Harmony patches owned by the plugin, and a setting read from the
 * seeded config. On stop, the runtime must be cleared, the patches removed and every setting
 * written back. Without graphics, only the settings are bound.
 */
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Xunit;
using ZalraRo.Config;

namespace ZalraRo.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Null patch info, for a method that was never patched, compares as false instead of
        /// throwing.
        /// </summary>
        private static bool Patched(MethodBase method) => Harmony.GetPatchInfo(method)?.Owners.Contains("Brivovel.ZalraRo") == true;

        [Fact]
        public void J1_LoadsThroughTheChainloaderPatchesTheGameAndSavesEverySettingOnDestroy()
        {
            // Resolved before the session starts, so the same method can be checked as patched and
            // then as unpatched after Stop.
            MethodBase target = AccessTools.Method(typeof(Hud), nameof(Hud.UpdateHealth));
            using var s = new Session("[Performance]\nCombatHudHz = 7\n");
            s.Run("wait 1");
            Assert.Contains("[BGH] Bootstrap started: ZalraRo 0.2.3.", s.Log);
            Assert.Contains("[BGH] Direct/publicized Harmony patch set installed.", s.Log);
            Assert.Contains("[BGH] Scheduler started.", s.Log);
            Assert.DoesNotContain("Patch target not found", s.Log);
            Assert.DoesNotContain("Harmony patch skipped", s.Log);
            Assert.True(Patched(target));
            Assert.True(Patched(AccessTools.Method(typeof(GameCamera), nameof(GameCamera.UpdateCamera))));
            Assert.Equal(7f, ZalraRoPlugin.Settings.CombatHudHz.Value);

            s.Stop();
            Assert.Null(ZalraRoPlugin.Runtime);
            Assert.False(Patched(target));
            string saved = File.ReadAllText(s.ConfigPath);
            // Every public field of the config type is cast to a config entry, so each must appear
            // in the saved file as its key and serialized value.
            foreach (FieldInfo field in typeof(GalaxyHudConfig).GetFields())
            {
                var entry = (ConfigEntryBase)field.GetValue(ZalraRoPlugin.Settings);
                Assert.Contains($"{entry.Definition.Key} = {entry.GetSerializedValue()}\n", saved);
            }
            Assert.Contains("CombatHudHz = 7\n", saved);
        }

        [Fact]
        public void J1_WithoutAGraphicsDeviceOnlyTheSettingsAreBound()
        {
            // Without graphics, the settings come from the chainloader's plugin config, but no
            // runtime, progress, patches or overlay exist.
            using var s = new Session(noGraphics: true);
            s.Run("wait 1");
            Assert.Same(Chainloader.PluginInfos["Brivovel.ZalraRo"].Instance.Config, ZalraRoPlugin.SettingsFile);
            Assert.NotNull(ZalraRoPlugin.Settings);
            Assert.Null(ZalraRoPlugin.Runtime);
            Assert.Null(ZalraRoPlugin.Progress);
            Assert.DoesNotContain("Runtime created", s.Log);
            Assert.False(Patched(AccessTools.Method(typeof(Hud), nameof(Hud.UpdateHealth))));
            Assert.Null(s.Overlay);
        }
    }
}
