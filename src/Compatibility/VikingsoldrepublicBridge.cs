/*
 * Reaches a separately loaded faction-path plugin purely through reflection, finding it by
 * scanning loaded plugins for an assembly that defines the expected path, nameplate and enum
 * types. RefreshAvailability retries discovery every 5 seconds until the method signatures match,
 * then marks the bridge available and stops searching. AreSamePath and TryRead then invoke the
 * cached methods through reused argument arrays and clear those arrays in finally blocks. They
 * turn any exception into a false result, with a warning logged at most every 15 seconds. Display
 * toggles on the other plugin are read from static fields exposing a bool Value property and count
 * as shown when absent.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;

namespace ZalraRo.Compatibility;

/// <summary>
/// Optional reflection adapter for Vikingsoldrepublic.
/// Its MethodInfo/FieldInfo members are resolved only when discovery finds a plugin instance whose assembly contains
/// the expected entry points with the expected signatures. A missing plugin/API only leaves the adapter disabled;
/// the main assembly does not reference it as a hard type. The adapter only reads.
/// </summary>
internal sealed class VikingsoldrepublicBridge
{
    private readonly ManualLogSource _log;
    private MethodInfo? _getPath, _displayName, _pathIcon, _title, _bossesOf;
    private FieldInfo? _sourceEmblemToggle, _sourceRankToggle;
    private PropertyInfo? _entryValue;
    private bool _available;
    private float _nextDiscovery, _nextReadError;
    /// <summary>
    /// The argument arrays are reused across calls so no array is allocated per invoke. Every
    /// finally block nulls them, so no player or path object stays referenced after a call.
    /// </summary>
    private readonly object?[] _playerArg = new object?[1], _pathArg = new object?[1], _titleArgs = new object?[2];

    internal bool Available => _available;

    internal VikingsoldrepublicBridge(ManualLogSource log) { _log = log; }

    internal void RefreshAvailability(float now)
    {
        // A sparse retry supports optional late load without listing Unity objects.
        if (now < _nextDiscovery) return;
        // Example: at now = 3 while unavailable, the next attempt is at 8. Once available, each
        // call past the gate sets a 20 second gate and returns here.
        _nextDiscovery = now + (_available ? 20f : 5f);
        if (_available) return;

        try
        {
            // Types are looked up in each plugin instance's own assembly, so the target is found
            // whatever its plugin GUID is.
            foreach (var loaded in Chainloader.PluginInfos)
            {
                PluginInfo info = loaded.Value;
                if (info == null || info.Instance == null) continue;
                Assembly assembly = info.Instance.GetType().Assembly;
                Type? forcePath = assembly.GetType("Vikingsoldrepublic.ForcePath", false);
                Type? nameplate = assembly.GetType("Vikingsoldrepublic.PathNameplate", false);
                if (forcePath == null || nameplate == null) continue;
                var forcePathType = assembly.GetType("Vikingsoldrepublic.ForcePathType", false);
                if (forcePathType == null || !forcePathType.IsEnum) continue;

                // Parameter types are given exactly, so an overload with different parameters is
                // not picked up.
                _getPath = forcePath.GetMethod("GetPath", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { typeof(Player) }, null);
                _displayName = forcePath.GetMethod("DisplayName", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { forcePathType }, null);
                _pathIcon = forcePath.GetMethod("PathIcon", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { forcePathType }, null);
                _title = nameplate.GetMethod("Title", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { forcePathType, typeof(int) }, null);
                _bossesOf = nameplate.GetMethod("BossesOf", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new[] { typeof(Player) }, null);

                // Return types are checked too. On a mismatch this returns without trying later
                // plugins, and because _available stays false the next attempt comes 5 seconds
                // later and logs again.
                if (_getPath == null || _displayName == null || _pathIcon == null || _title == null || _bossesOf == null ||
                    _getPath.ReturnType != forcePathType || _displayName.ReturnType != typeof(string) ||
                    _pathIcon.ReturnType != typeof(Sprite) || _title.ReturnType != typeof(string) || _bossesOf.ReturnType != typeof(int))
                {
                    _log.LogWarning("[BGH/VOR] Vikingsoldrepublic API differs from expected signatures; adapter disabled safely.");
                    return;
                }

                // Both toggles are optional. A missing field leaves SourceFlag on its fallback.
                _sourceEmblemToggle = nameplate.GetField("ShowEmblem", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                _sourceRankToggle = nameplate.GetField("ShowRank", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // The Value property is taken from the rank toggle's type and also used for the
                // emblem toggle.
                _entryValue = _sourceRankToggle?.FieldType.GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
                _available = true;
                _log.LogInfo("[BGH/VOR] Optional Vikingsoldrepublic bridge enabled; no hard DLL dependency.");
                return;
            }
        }
        catch (Exception e)
        {
            _log.LogWarning("[BGH/VOR] Optional bridge discovery failed: " + e.GetType().Name);
        }
    }

    /// <summary>
    /// Returns the toggle's bool Value. A missing field, a null entry or a non-bool value yields
    /// the fallback.
    /// </summary>
    private bool SourceFlag(FieldInfo? field, bool fallback)
    {
        if (field == null || _entryValue == null) return fallback;
        object? entry = field.GetValue(null);
        return entry != null && _entryValue.GetValue(entry, null) is bool value ? value : fallback;
    }

    /// <summary>
    /// True when both players belong to the same path other than None.
    /// </summary>
    internal bool AreSamePath(Player? localPlayer, Player? remotePlayer)
    {
        if (!_available || localPlayer == null || remotePlayer == null) return false;
        try
        {
            _playerArg[0] = localPlayer;
            object localPath = _getPath!.Invoke(null, _playerArg)!;
            // Paths are compared by name here, so a value whose ToString is None, in any letter
            // case, means the player has no path.
            if (localPath == null || string.Equals(localPath.ToString(), "None", StringComparison.OrdinalIgnoreCase)) return false;
            _playerArg[0] = remotePlayer;
            object? remotePath = _getPath.Invoke(null, _playerArg);
            // Equals on the boxed enum compares the underlying values, so two players on the same
            // path match.
            return remotePath != null && localPath.Equals(remotePath);
        }
        catch (Exception e)
        {
            // This shares one 15 second gate with TryRead, which keeps repeated failures from
            // flooding the log.
            if (Time.unscaledTime >= _nextReadError)
            {
                _nextReadError = Time.unscaledTime + 15f;
                _log.LogWarning("[BGH/VOR] Affiliation lookup failed: " + e.GetType().Name);
            }
            return false;
        }
        finally { _playerArg[0] = null; }
    }

    internal bool TryRead(Player? player, bool wantRank, bool wantEmblem, out PathVisuals result)
    {
        result = default;
        if (!_available || player == null) return false;
        try
        {
            _playerArg[0] = player;
            object path = _getPath!.Invoke(null, _playerArg)!;
            if (path == null || string.Equals(path.ToString(), "None", StringComparison.OrdinalIgnoreCase)) return false;

            _pathArg[0] = path;
            result.Faction = _displayName!.Invoke(null, _pathArg) as string;
            // A path with no readable display name is treated as no path, and Rank and Emblem are
            // then not read.
            if (string.IsNullOrWhiteSpace(result.Faction)) return false;

            if (wantRank && SourceFlag(_sourceRankToggle, true))
            {
                // _playerArg still holds the player from the GetPath call, so it serves as the
                // argument here.
                int completed = (int)_bossesOf!.Invoke(null, _playerArg)!;
                _titleArgs[0] = path;
                _titleArgs[1] = completed;
                result.Rank = _title!.Invoke(null, _titleArgs) as string;
            }
            if (wantEmblem && SourceFlag(_sourceEmblemToggle, true))
                result.Emblem = _pathIcon!.Invoke(null, _pathArg) as Sprite;
            // True means a faction name exists. Rank and Emblem may still be null when they were
            // not wanted, were switched off on the other plugin's side, or were not returned.
            return true;
        }
        catch (Exception e)
        {
            if (Time.unscaledTime >= _nextReadError)
            {
                _nextReadError = Time.unscaledTime + 15f;
                _log.LogWarning("[BGH/VOR] Read failed; leaving optional badges hidden: " + e.GetType().Name);
            }
            return false;
        }
        finally { _playerArg[0] = null; _pathArg[0] = null; _titleArgs[0] = null; _titleArgs[1] = null; }
    }

    /// <summary>
    /// Result holder. Fields left null were either not requested or not provided.
    /// </summary>
    internal struct PathVisuals
    {
        internal string? Faction, Rank;
        internal Sprite? Emblem;
    }
}
