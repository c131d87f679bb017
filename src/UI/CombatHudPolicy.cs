/*
 * Decides, for each combat HUD kind, whether that HUD is hidden and whether its target counts as
 * friendly.
 */
namespace ZalraRo.UI {
    internal static class CombatHudPolicy {
        internal static bool Hidden(CombatHudKind kind, bool hideEnemy, bool hidePlayer)
            => kind == CombatHudKind.Player ? hidePlayer : (kind == CombatHudKind.Enemy && hideEnemy);

        /// <summary>
        /// Players count as friendly unless PvP is set without samePath; any other target counts as
        /// friendly when it is tamed or not hostile.
        /// </summary>
        internal static bool Friendly(
            CombatHudKind kind,
            bool targetPvp,
            bool tamed,
            bool hostileNpc,
            bool samePath = false)
            => kind == CombatHudKind.Player ? (!targetPvp || samePath) : (tamed || !hostileNpc);
    }
}
