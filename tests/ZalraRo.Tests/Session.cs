using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZalraRo.Example;
using Object = UnityEngine.Object;

// Harmony patches and the plug-in's statics are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalraRo.Tests
{
    /// <summary>
    /// Starts the plug-in the way the example does, in a fresh world and config folder, with the log captured; stops
    /// it on Dispose.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        private readonly TextWriter _console = System.Console.Out;
        private readonly StringWriter _log = new StringWriter();
        private bool _stopped;
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "zalraro-" + Guid.NewGuid().ToString("N"));
        public readonly Host Host;

        /// <param name="config">Lines written to Brivovel.ZalraRo.cfg before the start.</param>
        public Session(string config = null, bool optionalMods = true, bool noGraphics = false)
        {
            if (config != null)
            {
                System.IO.Directory.CreateDirectory(ConfigFolder);
                File.WriteAllText(ConfigPath, config);
            }
            System.Console.SetOut(_log);
            Host = new Host(Directory, optionalMods, noGraphics);
        }

        public string ConfigFolder => Path.Combine(Directory, "BepInEx", "config");
        public string ConfigPath => Path.Combine(ConfigFolder, "Brivovel.ZalraRo.cfg");
        public string Log => _log.ToString();
        public Player Player => Host.LocalPlayer;

        public void Run(params string[] commands)
        {
            foreach (string command in commands) Host.Run(command);
        }

        /// <summary>The overlay root, or null when there is none.</summary>
        public Transform Overlay => Object.FindObjectsOfType<Canvas>(true).FirstOrDefault(c => c.name == "BGH_Root")?.transform;

        public T Get<T>(string path) where T : Component =>
            (Overlay.Find(path) ?? throw new InvalidOperationException("no " + path)).GetComponent<T>();

        public string Text(string path) => Get<TMP_Text>(path).text;
        public float Fill(string path) => Get<Image>(path).fillAmount;

        /// <summary>The custom nameplate over a character's EnemyHud entry, or null.</summary>
        public Transform Nameplate(Character character) =>
            EnemyHud.instance.m_huds.TryGetValue(character, out EnemyHud.HudData hud) && hud.m_gui.transform.childCount > 0
                ? hud.m_gui.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.StartsWith("BGH_")) : null;

        /// <summary>Destroys the plug-ins as the game does on quit; the config folder stays until Dispose.</summary>
        public void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            Host.Dispose();
        }

        public void Dispose()
        {
            try { Stop(); }
            finally
            {
                System.Console.SetOut(_console);
                if (System.IO.Directory.Exists(Directory)) System.IO.Directory.Delete(Directory, true);
            }
        }
    }
}
