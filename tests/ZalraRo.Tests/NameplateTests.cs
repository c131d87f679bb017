/*
 * Checks the combat nameplates that replace the vanilla enemy HUD graphics. Each tracked character
 * gets a pooled plate whose health text, fill, relation orb and level badge follow that character.
 * The local player's plate tracks its head on screen, and other players' levels come from values a
 * service publishes on each player's ZDO. Removing a character returns its plate to a capped pool
 * and unmasks the vanilla GUI. Layout and Combat settings changed at run time are picked up after
 * a short wait.
 */
using System.Linq;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZalraRo.Data;

namespace ZalraRo.Tests
{
    public class NameplateTests
    {
        /// <summary>
        /// Expected health fill colors: hostile for enemies, friendly for other players.
        /// </summary>
        private static readonly Color Hostile = new Color(1f, 0.08f, 0.16f, 1f);
        private static readonly Color Friendly = new Color(0.18f, 0.92f, 0.32f, 1f);

        /// <summary>
        /// Plate parts sit under a Binding child. A wrong path makes Find return null, so a renamed
        /// part fails the test with a null reference.
        /// </summary>
        private static T Part<T>(Transform plate, string path) where T : Component => plate.Find("Binding/" + path).GetComponent<T>();
        private static bool Active(Transform plate, string path) => plate.Find("Binding/" + path).gameObject.activeSelf;

        [Fact]
        public void J15_EachEntryGetsANameplateWithHealthRelationAndLevelOverMaskedVanillaGraphics()
        {
            using var s = new Session();
            s.Run("wait 1");
            // The regular enemy and the other player share the BGH_EnemyHud prefab; only the boss
            // uses BGH_BossHud.
            Transform enemy = s.Nameplate(s.Host.Enemy), boss = s.Nameplate(s.Host.Boss), other = s.Nameplate(s.Host.Ragnhild);
            Assert.Equal(("BGH_EnemyHud", "BGH_BossHud", "BGH_EnemyHud"), (enemy.name, boss.name, other.name));
            Assert.Equal("Greydwarf", Part<TMP_Text>(enemy, "Name").text);
            Assert.Equal("80 / 80", Part<TMP_Text>(enemy, "HealthValue").text);
            Assert.Equal(Hostile, Part<Image>(enemy, "HealthFill").color);
            Assert.True(Active(enemy, "EnemyOrb") && !Active(enemy, "FriendOrb"));
            Assert.Equal(Friendly, Part<Image>(other, "HealthFill").color);
            Assert.True(Active(other, "FriendOrb") && !Active(other, "EnemyOrb"));
            Assert.Equal("2", Part<TMP_Text>(enemy, "LevelBadge/Level").text);
            // The vanilla name text is disabled, so only the custom plate shows a name.
            Assert.False(EnemyHud.instance.m_huds[s.Host.Enemy].m_name.enabled);

            // Taking 30 from 80 leaves 50, and 50 / 80 gives the 0.625 fill.
            s.Run("hit Greydwarf 30");
            Assert.Equal("50 / 80", Part<TMP_Text>(enemy, "HealthValue").text);
            Assert.Equal(0.625f, Part<Image>(enemy, "HealthFill").fillAmount, 3);

            // X moves to 25 while Y keeps its layout value of 20.
            s.Run("set Layout.BGH_EnemyHud X 25", "wait 0.3");
            Assert.Equal(new Vector2(25f, 20f), ((RectTransform)enemy).anchoredPosition);
            // Hiding the enemy HUD fades the vanilla GUI to alpha 0 and deactivates the regular
            // enemy plate, but the boss plate stays active.
            s.Run("set Combat HideEnemyHUD true", "wait 0.3");
            Assert.Equal(0f, EnemyHud.instance.m_huds[s.Host.Enemy].m_gui.GetComponent<CanvasGroup>().alpha);
            Assert.False(enemy.gameObject.activeSelf);
            Assert.True(boss.gameObject.activeInHierarchy);
        }

        [Fact]
        public void J15_ARemovedCharacterGivesItsNameplateToThePoolAndItsVanillaGuiBack()
        {
            // The session starts with the HUD hidden and then turns it on, so the plate exists
            // before it is hidden again and the character is removed.
            using var s = new Session("[Combat]\nHideEnemyHUD = true\n");
            s.Run("set Combat HideEnemyHUD false", "wait 1");
            EnemyHud.HudData hud = EnemyHud.instance.m_huds[s.Host.Enemy];
            Transform plate = s.Nameplate(s.Host.Enemy);
            s.Run("set Combat HideEnemyHUD true", "wait 0.3");
            Assert.Equal(0f, hud.m_gui.GetComponent<CanvasGroup>().alpha);
            // Removal restores alpha 1 and the vanilla name, and moves the plate under the
            // BGH_CombatPool object.
            EnemyHud.instance.RemoveCharacterHud(s.Host.Enemy);
            Assert.Equal(1f, hud.m_gui.GetComponent<CanvasGroup>().alpha);
            Assert.True(hud.m_name.enabled);
            Assert.Equal("BGH_CombatPool", plate.parent.name);
        }

        [Fact]
        public void J16_TheLocalNameplateFollowsTheHeadOnScreenAndHidesWhenDead()
        {
            using var s = new Session();
            s.Run("set Combat ShowLocalPlayerHud true", "wait 1");
            RectTransform host = (RectTransform)EnemyHud.instance.transform.Find("BGH_LocalPlayerHudHost");
            // The host is anchored at screen center, so its y equals the head's screen y minus
            // half the screen height, checked to one decimal. The head point is 2.25 units above
            // the player's position.
            Vector3 head = Camera.main.WorldToScreenPoint(s.Player.transform.position + Vector3.up * 2.25f);
            Assert.Equal(head.y - Screen.height / 2f, host.anchoredPosition.y, 1);
            Transform plate = host.GetChild(0);
            Assert.True(plate.gameObject.activeSelf);
            Assert.Equal("87 / 120", Part<TMP_Text>(plate, "HealthValue").text);
            Assert.Equal("17", Part<TMP_Text>(plate, "LevelBadge/Level").text);
            // Raising the world height from 2.25 to 4 must lift the plate by more than 100 pixels.
            s.Run("set Combat LocalPlayerHudWorldHeight 4", "wait 0.5");
            Assert.True(host.anchoredPosition.y > head.y - Screen.height / 2f + 100f);
            s.Run("die", "wait 0.5");
            // After death the host may be destroyed, which Unity's null comparison reports as
            // null; otherwise the plate must be hidden.
            Assert.True(host == null || !plate.gameObject.activeSelf);
        }

        [Fact]
        public void J11_TheLocalLevelIsPublishedAndOtherPlayersShowTheirsOrDashesWhenStale()
        {
            using var s = new Session();
            s.Run("wait 1");
            ZDO zdo = s.Player.m_nview.GetZDO();
            // The local player publishes level 17 with version 1 and owner 1 on its own ZDO.
            Assert.Equal((17, 1, 1L), (zdo.GetInt(PlayerProgressService.LevelKey), zdo.GetInt(PlayerProgressService.VersionKey), zdo.GetLong(PlayerProgressService.OwnerKey)));
            Assert.Equal("23", Part<TMP_Text>(s.Nameplate(s.Host.Ragnhild), "LevelBadge/Level").text);
            // The second other player has no usable publication, so its badge shows dashes.
            Assert.Equal("--", Part<TMP_Text>(s.Nameplate(s.Host.Sigurd), "LevelBadge/Level").text);
        }

        [Fact]
        public void LevelBadgesFollowTheKindAndTheLevelOneSetting()
        {
            // With level-one enemy badges off, a level 1 enemy hides its whole badge, while the
            // level 2 boss keeps the badge frame but hides the number.
            using var s = new Session("[Combat]\nShowEnemyLevelAtLevelOne = false\n");
            s.Host.Enemy.m_level = 1;
            s.Host.Boss.m_level = 2;
            s.Run("wait 1");
            Transform enemy = s.Nameplate(s.Host.Enemy), boss = s.Nameplate(s.Host.Boss);
            Assert.False(Active(enemy, "LevelBadge"));
            Assert.True(Active(boss, "LevelBadge") && !Active(boss, "LevelBadge/Level"));
            s.Host.Boss.SetLevel(3);
            // After SetLevel(3) and turning the setting on, the enemy badge reads 1 and the boss
            // number reads 3.
            s.Run("set Combat ShowEnemyLevelAtLevelOne true", "wait 0.3");
            Assert.True(Active(enemy, "LevelBadge"));
            Assert.Equal("1", Part<TMP_Text>(enemy, "LevelBadge/Level").text);
            Assert.True(Active(boss, "LevelBadge/Level"));
            Assert.Equal("3", Part<TMP_Text>(boss, "LevelBadge/Level").text);
        }

        [Fact]
        public void RemoteLevelsNeedVersionOneTheCurrentOwnerAndAKnownLevel()
        {
            // No graphics are needed, because only ZDO values and the static reader are exercised.
            using var s = new Session(noGraphics: true);
            Player other = s.Host.Ragnhild;
            ZDO zdo = other.m_nview.GetZDO();
            // Zero is accepted as a level, but int.MinValue marks an unknown level and is
            // rejected.
            zdo.Set(PlayerProgressService.LevelKey, 0);
            Assert.True(PlayerProgressService.TryGetRemoteLevel(other, out int level));
            Assert.Equal(0, level);
            zdo.Set(PlayerProgressService.LevelKey, int.MinValue);
            Assert.False(PlayerProgressService.TryGetRemoteLevel(other, out _));
            zdo.Set(PlayerProgressService.LevelKey, 5);
            // A version of 0 is rejected even when the level is known.
            zdo.Set(PlayerProgressService.VersionKey, 0);
            Assert.False(PlayerProgressService.TryGetRemoteLevel(other, out _));
            zdo.Set(PlayerProgressService.VersionKey, 1);
            // When the ZDO owner is 9, which is not the owner stored under OwnerKey, the level is
            // rejected.
            zdo.SetOwner(9);
            Assert.False(PlayerProgressService.TryGetRemoteLevel(other, out _));
            zdo.SetOwner(0);
            // Even when both owner values are 0 the level is rejected, so a zero owner does not
            // count as a match.
            zdo.Set(PlayerProgressService.OwnerKey, 0L);
            Assert.False(PlayerProgressService.TryGetRemoteLevel(other, out _));
        }

        [Fact]
        public void PublicationIsWrittenOnlyOnAChangeAndClearedOnlyWhileOwned()
        {
            using var s = new Session(noGraphics: true);
            ZDO zdo = s.Player.m_nview.GetZDO();
            // A separate service, ticked by hand, working on the session player's ZDO.
            var progress = new PlayerProgressService(new ManualLogSource("test"));
            progress.Tick();
            Assert.Equal(17, zdo.GetInt(PlayerProgressService.LevelKey));
            // An outside write of 99 survives the next Tick, because the service writes only when
            // its own computed level changes.
            zdo.Set(PlayerProgressService.LevelKey, 99);
            s.Run("wait 0.3");
            progress.Tick();
            Assert.Equal(99, zdo.GetInt(PlayerProgressService.LevelKey));
            s.Run("skill Swords 60");
            // Invalidate makes the next Tick recompute the level, which raising Swords moved to
            // 22.
            progress.Invalidate();
            progress.Tick();
            Assert.Equal(22, zdo.GetInt(PlayerProgressService.LevelKey));

            // Disposing while another peer (owner 7) holds the ZDO leaves the publication in
            // place.
            zdo.SetOwner(7);
            progress.Dispose();
            Assert.Equal(1, zdo.GetInt(PlayerProgressService.VersionKey));
            // Once owned again, Dispose clears version to 0, owner to 0 and level to int.MinValue,
            // the unknown marker that TryGetRemoteLevel rejects.
            zdo.SetOwner(1);
            progress.Tick();
            progress.Dispose();
            Assert.Equal((0, 0L, int.MinValue), (zdo.GetInt(PlayerProgressService.VersionKey), zdo.GetLong(PlayerProgressService.OwnerKey), zdo.GetInt(PlayerProgressService.LevelKey)));
        }

        [Fact]
        public void PoolsKeepAtMostTheirCap()
        {
            using var s = new Session();
            for (int i = 0; i < 34; i++)
                World.Spawn<Character>("$enemy_greydwarf", s.Player.transform.position + new Vector3(i * 0.1f, 0f, 3f), 1);
            // Moving 5000 units away removes every character's HUD, so all plates go back to the
            // pool.
            s.Run("wait 1", "go 5000 5000", "wait 1");
            Transform pool = EnemyHud.instance.transform.Find("BGH_CombatPool");
            // 35 enemies went: 32 are kept; the two other players' nameplates, of the same prefab, are in their own pool.
            Assert.Equal(32 + 2, Enumerable.Range(0, pool.childCount).Count(i => pool.GetChild(i).name == "BGH_EnemyHud"));
            // The single boss plate is kept in the pool under its own prefab name.
            Assert.Equal(1, Enumerable.Range(0, pool.childCount).Count(i => pool.GetChild(i).name == "BGH_BossHud"));
        }
    }
}
