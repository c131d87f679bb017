using System;
using BepInEx.Logging;
using UnityEngine;

namespace ZalraRo.Data;

/// <summary>
/// Publishes the local numeric level and reads replicated remote numeric levels.
/// Only the owner writes the level to its ZDO; ZDO network synchronization handles publication.
/// </summary>
internal sealed class PlayerProgressService : IDisposable
{
    internal const string LevelKey = "ZalraRo.Progress.Level";
    internal const string OwnerKey = "ZalraRo.Progress.Owner";
    internal const string VersionKey = "ZalraRo.Progress.Version";
    private readonly NativeSkillsProgressSource _source;
    private global::Player? _player;
    private XpSnapshot _current;
    private float _nextSample;
    private ZDO? _publishedZdo;
    private bool _publicationKnown;
    private long _publishedOwner;
    private int _publishedLevel = int.MinValue;

    internal PlayerProgressService(ManualLogSource log) => _source = new NativeSkillsProgressSource(log);

    internal void Tick()
    {
        var local = global::Player.m_localPlayer;
        // A changed or removed local player first clears the old publication while _player still
        // points at the old player, then forces an immediate resample.
        if (!ReferenceEquals(local, _player))
        {
            ClearPublication();
            _player = local;
            _current = default;
            _nextSample = 0f;
        }
        if (_player == null) return;

        var now = Time.unscaledTime;
        if (now < _nextSample) return;
        _nextSample = now + 0.25f;           // resample the skill table at most four times per second
        _current = _source.Read(_player);
        Publish();
    }

    /// <summary>Force the next tick to resample the local skill table.</summary>
    internal void Invalidate() => _nextSample = 0f;

    internal XpSnapshot GetLocal(global::Player? player) => ReferenceEquals(player, _player) ? _current : default;

    private void Publish()
    {
        var nview = _player != null ? _player.m_nview : null;
        // Only the owning client writes; non-owners return without touching the ZDO.
        if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
        var zdo = nview.GetZDO();
        if (zdo == null) return;
        var owner = zdo.GetOwner();
        // An owner of 0 is never published, because readers reject an owner of 0.
        if (owner == 0) return;
        var level = _current.Known ? _current.Level : int.MinValue;
        // Skips the writes when the same ZDO already carries this level and owner, so an unchanged
        // value is not set again on every sample.
        if (ReferenceEquals(zdo, _publishedZdo) && _publicationKnown &&
            _publishedLevel == level && _publishedOwner == owner) return;

        // An unknown snapshot is published as int.MinValue with version 0, and readers treat both
        // as no level.
        zdo.Set(LevelKey, level);
        zdo.Set(OwnerKey, owner);
        zdo.Set(VersionKey, _current.Known ? 1 : 0);
        _publishedZdo = zdo;
        _publishedLevel = level;
        _publishedOwner = owner;
        _publicationKnown = true;
    }

    /// <summary>Reads a remote player's published level; a valid level may be 0.</summary>
    internal static bool TryGetRemoteLevel(global::Player? player, out int level)
    {
        level = 0;
        var nview = player != null ? player.m_nview : null;
        if (nview == null || !nview.IsValid()) return false;
        var zdo = nview.GetZDO();
        // Version must be exactly 1; 0 marks an unknown or cleared publication.
        if (zdo == null || zdo.GetInt(VersionKey, 0) != 1) return false;
        var owner = zdo.GetOwner();
        if (owner == 0 || zdo.GetLong(OwnerKey, 0L) != owner) return false; // stale role/transfer data is hidden
        var published = zdo.GetInt(LevelKey, int.MinValue);
        // int.MinValue is the unknown marker; 0 is a real level.
        if (published == int.MinValue) return false;
        level = published;
        return true;
    }

    /// <summary>Clear this client's current publication while it still owns the ZDO.</summary>
    private void ClearPublication()
    {
        var nview = _player != null ? _player.m_nview : null;
        // The ZDO is only cleared while this client still owns that same ZDO; otherwise the local
        // record is just forgotten.
        if (_publishedZdo != null && nview != null && nview.IsValid() && nview.IsOwner() && ReferenceEquals(nview.GetZDO(), _publishedZdo))
        {
            _publishedZdo.Set(VersionKey, 0);
            _publishedZdo.Set(OwnerKey, 0L);
            _publishedZdo.Set(LevelKey, int.MinValue);
        }
        _publishedZdo = null;
        _publicationKnown = false;
        _publishedLevel = int.MinValue;
    }

    public void Dispose() { ClearPublication(); _player = null; _current = default; }
}
