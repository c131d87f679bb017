using System;
using System.Collections.Generic;
using BepInEx.Logging;

namespace ZalraRo.Data;

/// <summary>
/// Reads the native player skill table, including custom skill IDs. Each skill type is counted once,
/// and the optional Extra Skills mod is not required.
/// </summary>
internal sealed class NativeSkillsProgressSource
{
    /// <summary>
    /// Reused between reads to avoid allocating; it is cleared at the start of each Read, so
    /// duplicates are only filtered within one pass over the table.
    /// </summary>
    private readonly HashSet<Skills.SkillType> _seen = new();

    internal NativeSkillsProgressSource(ManualLogSource log)
        => log.LogInfo("[BGH] XP source: native registered player skills, including custom IDs; Extra Skills is not required.");

    /// <summary>
    /// Returns default (Known false) when there is no player, no skill object, no skill list, or
    /// when no skill was counted.
    /// </summary>
    internal XpSnapshot Read(global::Player? player)
    {
        if (player == null) return default;
        var skills = player.GetSkills();
        if (skills == null || skills.m_skills == null) return default;

        _seen.Clear();
        var total = default(SkillProgressAccumulator);
        foreach (var t in skills.m_skills)
        {
            // None and All never enter the average.
            if (t == null || t.m_skill == Skills.SkillType.None || t.m_skill == Skills.SkillType.All) continue;
            // A skill type listed twice counts only once per read.
            if (!_seen.Add(t.m_skill)) continue;

            Skills.Skill? s = null;
            if (skills.m_skillData != null) skills.m_skillData.TryGetValue(t.m_skill, out s);
            if (s == null)
            {
                // A skill without stored data counts as level 0 with no progress.
                total.Add(0f, 0f);
                continue;
            }
            total.Add(s.m_level, s.GetLevelPercentage());
        }
        return total.Snapshot();
    }
}

/// <summary>
/// Averages skill levels including their fractional progress; a skill at level 100 or above counts as exactly 100.
/// </summary>
internal struct SkillProgressAccumulator
{
    private double _sum;
    private int _count;
    internal void Add(float level, float progress)
    {
        // NaN or infinite input is dropped entirely, so it adds to neither the sum nor the count.
        if (float.IsNaN(level) || float.IsInfinity(level) || float.IsNaN(progress) || float.IsInfinity(progress)) return;
        // Progress is clamped to 0..1. Example: level 23 with progress 0.4 adds 23.4, while level
        // 100 or 120 adds exactly 100.
        _sum += level >= 100f ? 100d : level + Math.Max(0d, Math.Min(1d, progress));
        _count++;
    }
    internal XpSnapshot Snapshot()
    {
        if (_count == 0) return default;
        // Example: totals 23.4 and 10.8 average 17.1, giving Level 17 and Progress01 of about 0.1.
        var average = _sum / _count;
        var floor = (int)Math.Floor(average);
        return new XpSnapshot { Known = true, Level = floor, Progress01 = (float)(average - floor) };
    }
}
