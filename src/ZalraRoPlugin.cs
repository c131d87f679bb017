/*
 * Starts the mod under BepInEx. It builds the config wrapper, the progress service and the HUD
 * runtime, installs patches, and starts a coroutine that ticks both services on a real-time delay
 * the runtime adjusts. Config changes stay in memory until OnDestroy saves them, and changes in
 * the VanillaHUD section are passed to the runtime. OnDestroy stops the loop and tears things down
 * in reverse order of creation.
 */
using System;
using System.Collections;
using System.IO;
using ZalraRo.Compatibility;
using ZalraRo.Config;
using ZalraRo.Data;
using ZalraRo.Runtime;
using ZalraRo.UI;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace ZalraRo
{
    [BepInPlugin(Constants.ModGuid, Constants.ModName, Constants.ModVersion)]
    [BepInDependency("brivovel.beldevio.Runeforging", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class ZalraRoPlugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log { get; private set; } = null!;
        internal static GalaxyHudConfig Settings { get; private set; } = null!;
        internal static ConfigFile SettingsFile { get; private set; } = null!;
        internal static GalaxyHudRuntime? Runtime { get; private set; }
        internal static PlayerProgressService? Progress { get; private set; }
        private PatchInstaller? _patches;
        private Coroutine? _scheduler;
        private float _nextProgressError;

        private void Awake()
        {
            Log = Logger;
            Log.LogInfo("[BGH] Bootstrap started: ZalraRo 0.2.3.");
            SettingsFile = Config;
            // Settings are not written to disk on each set; OnDestroy saves them once.
            Config.SaveOnConfigSet = false;
            Settings = new GalaxyHudConfig(Config);
            // When there is no graphics device, only config is set up: Runtime and Progress stay
            // null and no scheduler starts.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
            BrivovelItemRarityCompat.Initialize(Logger); Progress = new PlayerProgressService(Logger);
            // Falls back to the BepInEx plugin folder when the plugin location has no directory
            // part.
            string modDir = Path.GetDirectoryName(Info.Location) ?? BepInEx.Paths.PluginPath;
            Runtime = new GalaxyHudRuntime(Settings, Logger, modDir);
            Config.SettingChanged += OnSettingChanged;
            Log.LogInfo("[BGH] Runtime created. Mod directory: " + modDir);
            _patches = new PatchInstaller(Constants.ModGuid, Logger);
            // A patch failure does not stop startup, because the scheduler loop below still drives
            // the HUD.
            try { _patches.Install(); }
            catch (Exception ex) { Logger.LogError("[BGH] Harmony installation had an unexpected fatal error; continuing with scheduler fallback. " + ex); }
            _scheduler = StartCoroutine(SchedulerLoop());
            Log.LogInfo("[BGH] Scheduler started.");
            Logger.LogInfo("ZalraRo 0.2.3 loaded (publicized direct API, AssetBundle prefab runtime, adaptive scheduler).");
        }

        private IEnumerator SchedulerLoop()
        {
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.1f);
            while (true)
            {
                // While the component is disabled, the loop idles every 0.2 s without ticking
                // either service.
                if (!isActiveAndEnabled) { wait.waitTime = 0.2f; yield return wait; continue; }
                try { Progress?.Tick(); }
                catch (Exception ex) { if (Time.unscaledTime >= _nextProgressError) { _nextProgressError = Time.unscaledTime + 5f; Logger.LogError("[BGH] Progress publication failed; will retry. " + ex); } }
                GalaxyHudRuntime? runtime = Runtime;
                if (runtime != null)
                {
                    try { runtime.Tick(); }
                    catch (Exception ex)
                    {
                        Logger.LogError("[BGH] HUD update failed; restoring vanilla and disabling GalaxyHUD. " + ex);
                        // Unlike a progress error, a HUD failure suspends the runtime instead of
                        // retrying it.
                        runtime.SuspendAfterFailure();
                    }
                    // The runtime picks the next delay, and the same WaitForSecondsRealtime object
                    // is reused with a new waitTime.
                    wait.waitTime = runtime.GetRecommendedSchedulerDelay();
                }
                else wait.waitTime = 0.25f;
                yield return wait;
            }
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs args)
        {
            if (args.ChangedSetting.Definition.Section == "VanillaHUD") Runtime?.ConfigurationChanged();
        }
        private void OnEnable() => Runtime?.SetComponentEnabled(true);
        private void OnDisable()
        {
            Runtime?.SetComponentEnabled(false);
            Progress?.Dispose();
        }
        private void OnDestroy()
        {
            // Stops the loop before the services it ticks are disposed below.
            if (_scheduler != null) { StopCoroutine(_scheduler); _scheduler = null; }
            Config.SettingChanged -= OnSettingChanged;
            HudLayoutEditor.Current?.Close();
            // A failed save is only logged so that the rest of the teardown still runs.
            try { Config.Save(); }
            catch (Exception ex) { Logger.LogWarning(ex.Message); }
            _patches?.Uninstall(); _patches = null;
            Runtime?.Dispose(); Runtime = null;
            Progress?.Dispose(); Progress = null;
        }
    }
}
