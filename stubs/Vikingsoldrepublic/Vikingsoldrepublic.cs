// Stand-in for the optional Vikingsoldrepublic plug-in: a player's path and defeated bosses live on the player's ZDO;
// the path has a display name and an emblem, the bosses give a rank title; its own VOR_PathEmblem image goes on each
// player's vanilla gui; ShowEmblem and ShowRank are its own settings.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace Vikingsoldrepublic
{
    public enum ForcePathType { None, Light, Dark, Grey }

    [BepInPlugin("vikingsoldrepublic", "Vikingsoldrepublic", "1.0.0")]
    public class VikingsoldrepublicPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            PathNameplate.ShowEmblem = Config.Bind("Nameplate", "ShowEmblem", true, "Show the path emblem on player nameplates.");
            PathNameplate.ShowRank = Config.Bind("Nameplate", "ShowRank", true, "Show the rank title on player nameplates.");
        }

        /// <summary>Adds the path emblem to the vanilla gui of each shown player that has a path, once.</summary>
        private void LateUpdate()
        {
            if (EnemyHud.instance == null) return;
            foreach (KeyValuePair<Character, EnemyHud.HudData> pair in EnemyHud.instance.m_huds)
            {
                if (!(pair.Key is Player player) || pair.Value.m_gui == null || pair.Value.m_gui.transform.Find("VOR_PathEmblem") != null) continue;
                ForcePathType path = ForcePath.GetPath(player);
                if (path == ForcePathType.None) continue;
                var emblem = new GameObject("VOR_PathEmblem", typeof(RectTransform), typeof(Image));
                emblem.transform.SetParent(pair.Value.m_gui.transform, false);
                emblem.GetComponent<Image>().sprite = ForcePath.PathIcon(path);
                emblem.GetComponent<Image>().enabled = PathNameplate.ShowEmblem.Value;
            }
        }
    }

    public static class ForcePath
    {
        internal const string PathKey = "VOR.Path", BossesKey = "VOR.Bosses";
        private static readonly Dictionary<ForcePathType, Sprite> s_icons = new Dictionary<ForcePathType, Sprite>();

        public static ForcePathType GetPath(Player player) =>
            player != null && player.m_nview != null && player.m_nview.GetZDO() is ZDO zdo ? (ForcePathType)zdo.GetInt(PathKey) : ForcePathType.None;

        public static void SetPath(Player player, ForcePathType path, int bossesDefeated)
        {
            player.m_nview.GetZDO().Set(PathKey, (int)path);
            player.m_nview.GetZDO().Set(BossesKey, bossesDefeated);
        }

        public static string DisplayName(ForcePathType path) => path switch
        {
            ForcePathType.Light => "Path of Light",
            ForcePathType.Dark => "Path of Shadow",
            ForcePathType.Grey => "Grey Path",
            _ => string.Empty
        };

        public static Sprite PathIcon(ForcePathType path)
        {
            if (path == ForcePathType.None) return null;
            if (!s_icons.TryGetValue(path, out Sprite icon) || icon == null) s_icons[path] = icon = new Sprite { name = "VOR_" + path };
            return icon;
        }
    }

    public static class PathNameplate
    {
        public static ConfigEntry<bool> ShowEmblem;
        public static ConfigEntry<bool> ShowRank;

        public static string Title(ForcePathType path, int bossesDefeated) => path == ForcePathType.None ? string.Empty :
            bossesDefeated >= 5 ? "Master" : bossesDefeated >= 3 ? "Knight" : bossesDefeated >= 1 ? "Apprentice" : "Initiate";

        public static int BossesOf(Player player) =>
            player != null && player.m_nview != null && player.m_nview.GetZDO() is ZDO zdo ? zdo.GetInt(ForcePath.BossesKey) : 0;
    }
}
