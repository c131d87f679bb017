/*
 * Loads one Unity AssetBundle for the UI, either from an assembly resource or from a file on disk,
 * and keeps it until disposed. EnsureLoaded sets the order of sources. When hot reload is on or
 * the configured name is a rooted path, an existing external file is tried before the embedded
 * resource; otherwise the embedded resource goes first and the file is only a fallback. Both load
 * paths end in FinishLoad, which caches every SpriteAtlas in the bundle and hooks
 * SpriteAtlasManager.atlasRequested so requested atlases are served by tag. Dispose unhooks,
 * unloads and clears the attempt flag, and Reload uses that to start over.
 */
using System;
using System.IO;
using System.Reflection;
using ZalraRo.Config;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.U2D;

namespace ZalraRo.UI
{
    /// <summary>
    /// The caller must Dispose this to unload the bundle and detach the handler from the static
    /// atlas event.
    /// </summary>
    internal sealed class AssetBundleLoader : IDisposable
    {
        private readonly GalaxyHudConfig _config;
        private readonly ManualLogSource _log;
        private readonly string _modDirectory;
        private AssetBundle? _bundle;
        private string? _loadedPath;
        /// <summary>
        /// Holds the atlases taken from the bundle at load time, which OnAtlasRequested searches by
        /// tag.
        /// </summary>
        private SpriteAtlas[]? _atlases;
        /// <summary>
        /// Set by the first EnsureLoaded call so a failed load is not retried on every call; only
        /// Dispose clears it.
        /// </summary>
        private bool _loadAttempted;

        public AssetBundleLoader(GalaxyHudConfig config, ManualLogSource log, string modDirectory)
        {
            _config = config;
            _log = log;
            // A null directory becomes empty, so the later Path.Combine calls yield relative paths
            // instead of throwing.
            _modDirectory = modDirectory ?? string.Empty;
        }

        public AssetBundle? Bundle => _bundle;
        public string? LoadedPath => _loadedPath;

        public bool EnsureLoaded()
        {
            // A loaded bundle returns at once. After one failed attempt, later calls return false
            // without retrying until Dispose or Reload clears the flag.
            if (_bundle != null) return true;
            if (_loadAttempted) return false;
            _loadAttempted = true;

            string configuredName = (_config.BundleFileName.Value ?? string.Empty).Trim();
            // A rooted name counts as an explicit override even with hot reload off. Example:
            // '/mods/ui.bundle' sets preferExternal, while 'ui.bundle' with hot reload off does
            // not.
            bool preferExternal = _config.EnableBundleHotReload.Value || Path.IsPathRooted(configuredName);
            // The path is resolved once so both branches below share the same probe; it is null
            // when no candidate file exists.
            string? externalExisting = ResolveExistingBundlePath();

            if (preferExternal && !string.IsNullOrEmpty(externalExisting))
            {
                if (TryLoadFromFile(externalExisting)) return true;
                _log.LogWarning("[BGH] External UI AssetBundle override failed; trying embedded bundle.");
            }

            // Reached when no external override applies or when it failed; a failed file load has
            // already reset _bundle to null.
            if (TryLoadEmbedded()) return true;

            // Without an override, a file on disk is tried only after the embedded resource fails.
            // When preferExternal was set, the file was already tried above, so it is not tried
            // twice.
            if (!preferExternal && !string.IsNullOrEmpty(externalExisting))
            {
                if (TryLoadFromFile(externalExisting)) return true;
            }

            // This path is only used in the error message; it names the mod-directory location and
            // not the subfolders that were also probed.
            string expected = ResolveExpectedExternalPath();
            _log.LogError("[BGH] UI AssetBundle could not be loaded. Embedded resource 'ZalraRo.zalraro' was unavailable/invalid and no usable external fallback was found (expected '" + expected + "').");
            return false;
        }

        /// <summary>
        /// Copies the whole manifest resource into a byte array and hands it to
        /// AssetBundle.LoadFromMemory; any exception leaves no bundle and no path.
        /// </summary>
        private bool TryLoadEmbedded()
        {
            Assembly assembly = typeof(AssetBundleLoader).Assembly;
            string? resourceName = FindEmbeddedResourceName(assembly);
            if (string.IsNullOrEmpty(resourceName))
            {
                string[] names = assembly.GetManifestResourceNames();
                _log.LogError("[BGH] Embedded UI AssetBundle resource not found. Expected 'ZalraRo.zalraro'. " +
                              "Manifest resource count=" + names.Length + ".");
                return false;
            }

            try
            {
                using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        _log.LogError("[BGH] GetManifestResourceStream returned null for '" + resourceName + "'.");
                        return false;
                    }
                    // The length must fit one byte array, so a zero-length stream or one longer
                    // than int.MaxValue is rejected before allocation.
                    if (stream.Length <= 0L || stream.Length > int.MaxValue)
                    {
                        _log.LogError("[BGH] Embedded UI AssetBundle has invalid size: " + stream.Length + " bytes.");
                        return false;
                    }
                    byte[] data = new byte[(int)stream.Length];
                    int offset = 0;
                    // Stream.Read may return fewer bytes than requested, so the loop keeps reading
                    // until the buffer is full or a read returns zero.
                    while (offset < data.Length)
                    {
                        int read = stream.Read(data, offset, data.Length - offset);
                        if (read <= 0) break;
                        offset += read;
                    }
                    // A short count means the stream ended early, and a truncated buffer is never
                    // passed to Unity.
                    if (offset != data.Length)
                    {
                        _log.LogError("[BGH] Embedded UI AssetBundle read was incomplete: " + offset + "/" + data.Length + " bytes.");
                        return false;
                    }
                    _bundle = AssetBundle.LoadFromMemory(data);
                    if (_bundle == null)
                    {
                        _log.LogError("[BGH] AssetBundle.LoadFromMemory failed for embedded resource '" + resourceName + "'. The bundle may need to be rebuilt with the Unity version used by the current Valheim build.");
                        return false;
                    }
                    _loadedPath = "embedded://" + resourceName;
                    FinishLoad();
                    _log.LogInfo("[BGH] Loaded embedded UI AssetBundle: " + resourceName + " (" + data.Length + " bytes).");
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("[BGH] Exception while loading embedded UI AssetBundle '" + resourceName + "': " + ex);
                _bundle = null;
                _loadedPath = null;
                return false;
            }
        }

        /// <summary>
        /// An exact ordinal match on 'ZalraRo.zalraro' comes first. Then the configured name, with
        /// its directory removed, is matched case-insensitively, either whole or as a dotted
        /// suffix. Example: "Bundles/ui.bundle" becomes "ui.bundle" and matches
        /// "ZalraRo.ui.bundle". A null or blank name falls back to "zalraro".
        /// </summary>
        private string? FindEmbeddedResourceName(Assembly assembly)
        {
            string[] names = assembly.GetManifestResourceNames();
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Equals(names[i], Constants.EmbeddedBundleResourceName, StringComparison.Ordinal)) return names[i];
            }

            string configuredName = Path.GetFileName((_config.BundleFileName.Value ?? Constants.DefaultBundleName).Trim());
            if (string.IsNullOrEmpty(configuredName)) configuredName = Constants.DefaultBundleName;
            string suffix = "." + configuredName;
            // The first match in manifest order wins if several resources end with the same
            // suffix.
            for (int i = 0; i < names.Length; i++)
            {
                if (string.Equals(names[i], configuredName, StringComparison.OrdinalIgnoreCase) || names[i].EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) return names[i];
            }
            return null;
        }

        /// <summary>
        /// On a null result or an exception, both _bundle and _loadedPath are left null so
        /// EnsureLoaded can fall through to the next source.
        /// </summary>
        private bool TryLoadFromFile(string path)
        {
            try
            {
                _bundle = AssetBundle.LoadFromFile(path);
                if (_bundle == null)
                {
                    _log.LogError("[BGH] AssetBundle.LoadFromFile failed: " + path);
                    return false;
                }

                _loadedPath = path;
                FinishLoad();
                _log.LogInfo("[BGH] Loaded external UI AssetBundle: " + path);
                return true;
            }
            catch (Exception ex)
            {
                _log.LogError("[BGH] Exception while loading external UI AssetBundle '" + path + "': " + ex);
                _bundle = null;
                _loadedPath = null;
                return false;
            }
        }

        /// <summary>
        /// This must run only after _bundle is set. It logs the asset names, loads every
        /// SpriteAtlas at once and subscribes the atlas callback.
        /// </summary>
        private void FinishLoad()
        {
            _log.LogInfo("[BGH] Bundle assets: " + string.Join(", ", _bundle!.GetAllAssetNames()));
            _atlases = _bundle.LoadAllAssets<SpriteAtlas>();
            // The event is static, so removing the handler before adding it keeps a single
            // subscription when FinishLoad runs again after a reload.
            SpriteAtlasManager.atlasRequested -= OnAtlasRequested;
            SpriteAtlasManager.atlasRequested += OnAtlasRequested;
        }

        /// <summary>
        /// Registers the first cached atlas whose tag equals the requested tag; tags with no match
        /// are ignored.
        /// </summary>
        private void OnAtlasRequested(string tag, Action<SpriteAtlas> register)
        {
            if (_atlases == null) return;
            for (int i = 0; i < _atlases.Length; i++) if (_atlases[i] != null && _atlases[i].tag == tag) { register(_atlases[i]); return; }
        }

        /// <summary>
        /// Runs a fresh EnsureLoaded with the current config, so a changed file name or hot-reload
        /// setting takes effect; a failed reload leaves no bundle loaded.
        /// </summary>
        public void Reload()
        {
            Dispose();
            _loadAttempted = false;
            EnsureLoaded();
        }

        private string? ResolveExistingBundlePath()
        {
            string name = (_config.BundleFileName.Value ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(name)) name = Constants.DefaultBundleName;
            // A rooted name is used as it stands, and the subfolders are not searched.
            if (Path.IsPathRooted(name)) return File.Exists(name) ? name : null;

            // Probe order: the mod directory, then its Bundles, Bundle and ZalraRo subfolders. The
            // first file that exists wins.
            string[] candidates =
            {
                Path.Combine(_modDirectory, name),
                Path.Combine(_modDirectory, "Bundles", name),
                Path.Combine(_modDirectory, "Bundle", name),
                Path.Combine(_modDirectory, "ZalraRo", name)
            };
            for (int i = 0; i < candidates.Length; i++) if (File.Exists(candidates[i])) return candidates[i];
            return null;
        }

        /// <summary>
        /// Applies the same name handling as ResolveExistingBundlePath but does not check that the
        /// file exists.
        /// </summary>
        private string ResolveExpectedExternalPath()
        {
            string name = (_config.BundleFileName.Value ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(name)) name = Constants.DefaultBundleName;
            if (Path.IsPathRooted(name)) return name;
            return Path.Combine(_modDirectory, name);
        }

        public void Dispose()
        {
            SpriteAtlasManager.atlasRequested -= OnAtlasRequested;
            _atlases = null;
            // Unload(false) frees the bundle but keeps assets already loaded from it alive.
            if (_bundle != null) { _bundle.Unload(false); _bundle = null; }
            _loadedPath = null;
            // Clearing the flag lets the next EnsureLoaded try every source again.
            _loadAttempted = false;
        }
    }
}
