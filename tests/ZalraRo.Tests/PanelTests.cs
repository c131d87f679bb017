/*
 * Checks the custom HUD panels against a scripted session's fixed character: resources, hotbar,
 * context slot, forsaken power, food and carry, XP, navigation and status effects. Some tests read
 * the drawn text, fill and sprite after commands and waits. Others call DirectPlayerDataSource
 * directly to check the snapshots the panels draw from. Timers round the remaining seconds up.
 * Power cooldowns under a minute show plain seconds, and longer ones show minutes and seconds.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZalraRo.Data;

namespace ZalraRo.Tests
{
    public class PanelTests
    {
        private const string Slots = "BGH_Hotbar/Binding/Slots/";
        private const string Context = "BGH_Hotbar/Binding/Context";
        private const string Power = "BGH_Hotbar/Binding/ForsakenPower/";
        private const string Food = "BGH_FoodCarry/Binding/Food/";
        private const string Info = "BGH_MinimapOverlay/Binding/InfoFrame/";

        /// <summary>
        /// Returns null when the image is disabled, so a hidden icon and a missing sprite both read
        /// as no sprite.
        /// </summary>
        private static string Sprite(Session s, string path) => s.Get<Image>(path).enabled ? s.Get<Image>(path).sprite?.name : null;

        /// <summary>
        /// Collects the chosen text part of each active status row, in child order.
        /// </summary>
        private static string[] Rows(Session s, string part)
        {
            Transform content = s.Overlay.Find("BGH_StatusEffects/Binding/Content");
            return Enumerable.Range(0, content.childCount).Select(content.GetChild).Where(t => t.gameObject.activeSelf)
                .Select(t => t.Find("Binding/" + part).GetComponent<TMP_Text>().text).ToArray();
        }

        /// <summary>
        /// First inventory item with the given shared name; First throws if there is none.
        /// </summary>
        private static ItemDrop.ItemData Item(Session s, string name) => s.Player.m_inventory.m_inventory.First(i => i.m_shared.m_name == name);

        [Fact]
        public void J5_ResourceBarsShowFillsAndExactValues()
        {
            using var s = new Session();
            s.Run("wait 1");
            // 87 / 120 gives the 0.725 fill.
            Assert.Equal("87 / 120", s.Text("BGH_Resources/Binding/Health/Value"));
            Assert.Equal(0.725f, s.Fill("BGH_Resources/Binding/Health/Fill"), 3);
            // 30 damage takes health from 87 to 57, a fill of 57 / 120 = 0.475.
            s.Run("damage 30", "stamina 20", "wait 0.2");
            Assert.Equal("57 / 120", s.Text("BGH_Resources/Binding/Health/Value"));
            Assert.Equal(0.475f, s.Fill("BGH_Resources/Binding/Health/Fill"), 3);
            Assert.Equal("54 / 110", s.Text("BGH_Resources/Binding/Stamina/Value"));
            // Turning exact values off leaves the value text empty.
            s.Run("set Resources ShowExactResourceValues false", "wait 0.5");
            Assert.Equal("", s.Text("BGH_Resources/Binding/Eitr/Value"));
        }

        [Fact]
        public void J6_HotbarShowsRowZeroWithCountsDurabilitySelectionAndHidesWithTheInventory()
        {
            using var s = new Session();
            s.Run("wait 1");
            Assert.Equal("item_axe_bronze", Sprite(s, Slots + "Slot1/Icon"));
            // Slot 8 is empty, so its icon is disabled.
            Assert.Null(Sprite(s, Slots + "Slot8/Icon"));
            Assert.Equal("12", s.Text(Slots + "Slot3/Panels/Quantity/Count"));
            // The stack of 12 shows its count with no durability panel, while the axe in slot 1
            // fills its durability bar to 0.6.
            Assert.False(s.Overlay.Find(Slots + "Slot3/Panels/Durability").gameObject.activeSelf);
            Assert.Equal(0.6f, s.Fill(Slots + "Slot1/Panels/Durability/DurabilityFill"), 3);
            Assert.True(s.Get<Image>(Slots + "Slot1/Selected").enabled);
            // Equipping the sword moves the selection frame from slot 1 to slot 2.
            s.Run("equip Iron sword", "wait 0.2");
            Assert.True(s.Get<Image>(Slots + "Slot2/Selected").enabled);
            Assert.False(s.Get<Image>(Slots + "Slot1/Selected").enabled);

            // Opening the inventory hides the custom hotbar and shows the vanilla one; closing it
            // reverses both.
            HotkeyBar vanilla = Hud.instance.GetComponentsInChildren<HotkeyBar>(true)[0];
            s.Run("inventory open", "wait 0.2");
            Assert.False(s.Overlay.Find("BGH_Hotbar").gameObject.activeSelf);
            Assert.True(ZalraRo.Example.Host.Shown(vanilla));
            s.Run("inventory close", "wait 0.2");
            Assert.True(s.Overlay.Find("BGH_Hotbar").gameObject.activeSelf);
            Assert.False(ZalraRo.Example.Host.Shown(vanilla));
        }

        [Fact]
        public void J7_ContextSlotShowsAmmoForARangedWeaponAndTheShieldForAOneHandedOne()
        {
            using var s = new Session();
            s.Run("wait 1");
            // With a one-handed weapon the context slot shows the shield. A bow swaps it for
            // arrows with their count of 64, and the two-handed greatsword hides the slot.
            Assert.Equal("item_shield_wood", Sprite(s, Context + "/Icon"));
            s.Run("equip Bow", "wait 0.2");
            Assert.Equal("item_arrowwood", Sprite(s, Context + "/Icon"));
            Assert.Equal("64", s.Text(Context + "/Panels/Quantity/Count"));
            s.Run("equip Greatsword", "wait 0.2");
            Assert.False(s.Overlay.Find(Context).gameObject.activeSelf);
        }

        [Fact]
        public void J8_ForsakenPowerShowsItsIconCooldownMaskAndTimer()
        {
            using var s = new Session();
            s.Run("wait 1");
            Assert.Equal("eikthyr", Sprite(s, Power + "Icon"));
            Assert.False(s.Get<Image>(Power + "CooldownMask").enabled);
            // After 15.5 s of the 90 s cooldown, 74.5 s remain. That rounds up to 75 and shows as
            // 1:15, with the mask filled to 74.5 / 90.
            s.Run("power", "wait 15.5");
            Assert.Equal("1:15", s.Text(Power + "CooldownText"));
            Assert.True(s.Get<Image>(Power + "CooldownMask").enabled);
            Assert.Equal(74.5f / 90f, s.Fill(Power + "CooldownMask"), 2);
            // 32.8 s later, 41.7 s remain. That rounds up to 42 and shows as plain seconds because
            // it is under a minute.
            s.Run("wait 32.8");
            Assert.Equal("42s", s.Text(Power + "CooldownText"));
        }

        [Fact]
        public void J9_FoodTimersCountDownAndCarryShowsWeightAndSlots()
        {
            using var s = new Session();
            s.Run("wait 1.5");
            Assert.Equal("22:29", s.Text(Food + "Slot1/Timer"));
            Assert.Equal("9:59", s.Text(Food + "Slot2/Timer"));
            // The third food slot starts empty.
            Assert.Null(Sprite(s, Food + "Slot3/Icon"));
            // Carry shows weight against the 300 kg limit and used slots against the total.
            Assert.Equal("58.9 / 300 kg", s.Text("BGH_FoodCarry/Binding/Carry/Weight"));
            Assert.Equal("11 / 32", s.Text("BGH_FoodCarry/Binding/Carry/Slots"));
            // Eating honey fills food slot 3 with 20:00, and the carried weight drops to 58.7 kg.
            s.Run("eat Honey", "wait 0.1");
            Assert.Equal("item_honey", Sprite(s, Food + "Slot3/Icon"));
            Assert.Equal("20:00", s.Text(Food + "Slot3/Timer"));
            Assert.Equal("58.7 / 300 kg", s.Text("BGH_FoodCarry/Binding/Carry/Weight"));
        }

        [Fact]
        public void J10_XpShowsTheAverageSkillLevelAndItsProgress()
        {
            using var s = new Session();
            s.Run("wait 1");
            // Level is the average skill level and Progress the percentage toward the next level.
            // Raising Swords to 60 lifts them to 22 and 96.43%.
            Assert.Equal("17", s.Text("BGH_XP/Binding/Level"));
            Assert.Equal("73.57%", s.Text("BGH_XP/Binding/Progress"));
            s.Run("skill Swords 60", "wait 0.5");
            Assert.Equal("22", s.Text("BGH_XP/Binding/Level"));
            Assert.Equal("96.43%", s.Text("BGH_XP/Binding/Progress"));
            // Clearing both the skill dictionary and the skills leaves nothing to average, so both
            // texts show dashes.
            s.Player.m_skills.m_skills.Clear();
            s.Player.m_skills.Clear();
            s.Run("wait 0.5");
            Assert.Equal("--", s.Text("BGH_XP/Binding/Level"));
            Assert.Equal("--", s.Text("BGH_XP/Binding/Progress"));
        }

        [Fact]
        public void J12_NavigationShowsBiomePositionTimeAndWindAndHoldsTheSmallMap()
        {
            using var s = new Session();
            s.Run("wait 1");
            Assert.Equal("Meadows", s.Text(Info + "Biome"));
            // The wind icon is turned to 315 degrees for the session's wind.
            Assert.Equal("x: 100  y: 32  z: 200", s.Text(Info + "Coordinates"));
            Assert.Equal("12:00", s.Text(Info + "WorldTime"));
            Assert.Equal(315f, s.Get<RectTransform>(Info + "WindIcon").localEulerAngles.z, 1);
            // The vanilla small map is reparented into the overlay's map viewport.
            Assert.Same(s.Overlay.Find("BGH_MinimapOverlay/Binding/MapFrame/MapViewport"), Minimap.instance.m_smallRoot.transform.parent);
            s.Run("go 1500 200", "wait 0.5");
            Assert.Equal("BlackForest", s.Text(Info + "Biome"));
            Assert.Equal("x: 1500  y: 32  z: 200", s.Text(Info + "Coordinates"));
            // With the map off the overlay hides. On the small map it returns, and ShowBiome false
            // hides only the biome line.
            s.Run("map off", "wait 0.5");
            Assert.False(s.Overlay.Find("BGH_MinimapOverlay").gameObject.activeSelf);
            s.Run("map small", "set Navigation ShowBiome false", "wait 0.5");
            Assert.True(s.Overlay.Find("BGH_MinimapOverlay").gameObject.activeSelf);
            Assert.False(s.Overlay.Find(Info + "Biome").gameObject.activeSelf);
            Assert.True(s.Overlay.Find(Info + "Coordinates").gameObject.activeSelf);
        }

        [Fact]
        public void J13_StatusRowsShowIconNameAndTimerUpToTheLimitAndThePanelFits()
        {
            using var s = new Session();
            s.Run("wait 1.5");
            Assert.Equal(new[] { "Rested", "Wet", "Shelter" }, Rows(s, "Name"));
            // Only timed effects show a timer; Shelter has an empty one.
            Assert.Equal(new[] { "7:59", "0:59", "" }, Rows(s, "Timer"));
            // 30.5 s rounds up to 0:31. The panel height is rows times 40 plus 30, so four rows
            // give 190.
            s.Run("effect Burning 30.5", "wait 0.2");
            Assert.Equal(new[] { "Rested", "Wet", "Shelter", "Burning" }, Rows(s, "Name"));
            Assert.Equal("0:31", Rows(s, "Timer")[3]);
            Assert.Equal(4 * 40f + 30f, s.Get<RectTransform>("BGH_StatusEffects").rect.height, 1);
            // A limit of 0 still leaves one row, and the height shrinks to 40 + 30.
            s.Run("set StatusEffects MaxStatusEffects 0", "wait 1.1");
            Assert.Equal(new[] { "Rested" }, Rows(s, "Name"));
            Assert.Equal(40f + 30f, s.Get<RectTransform>("BGH_StatusEffects").rect.height, 1);
        }

        [Fact]
        public void ContextSlotTreatsAnyAmmoWeaponAsRangedAndStaysEmptyForAmmoInRowZeroOtherBlockersOrNoWeapon()
        {
            using var s = new Session();
            // Reads snapshots straight from the data source, without drawing, using the plugin's
            // settings.
            var data = new DirectPlayerDataSource(ZalraRoPlugin.Settings);
            Player p = s.Player;
            ItemDrop.ItemData axe = Item(s, "$item_axe_bronze"), arrows = Item(s, "$item_arrowwood");
            // Giving the axe an ammo type makes it count as ranged, so the context slot offers the
            // arrows.
            axe.m_shared.m_ammoType = "$ammo_arrows";
            Assert.Same(arrows, data.ReadContextSlot(p).Item);
            // Arrows moved to row zero, column 7, sit in the hotbar and are no longer offered.
            arrows.m_gridPos = new Vector2i(7, 0);
            Assert.False(data.ReadContextSlot(p).Visible);
            axe.m_shared.m_ammoType = string.Empty;
            // With the ammo type cleared and a torch in the left hand, the slot is hidden; with no
            // weapon at all it stays hidden too.
            p.m_leftItem = Item(s, "$item_torch");
            Assert.False(data.ReadContextSlot(p).Visible);
            p.m_rightItem = p.m_leftItem = null;
            Assert.False(data.ReadContextSlot(p).Visible);
        }

        [Fact]
        public void HotbarTakesRowZeroColumnsZeroToSevenAndItsFingerprintSeesWhatItShows()
        {
            using var s = new Session();
            var data = new DirectPlayerDataSource(ZalraRoPlugin.Settings);
            Player p = s.Player;
            // Column 7 is the last hotbar slot; column 8 lies outside it.
            Item(s, "$item_wood").m_gridPos = new Vector2i(7, 0);
            Item(s, "$item_honey").m_gridPos = new Vector2i(8, 0);
            var slots = new HotbarSlotSnapshot[8];
            data.FillHotbar(p, slots);
            Assert.Equal("$item_wood", slots[7].Item.m_shared.m_name);
            Assert.DoesNotContain(slots, slot => slot.Item?.m_shared.m_name == "$item_honey" || slot.Item?.m_shared.m_name == "$item_bow");

            // The fingerprint follows only what the hotbar shows. The honey stack in column 8 and
            // the arrows' stack leave it unchanged, while the wood stack in column 7, the axe's
            // durability and equipping the bow change it.
            int before = data.ComputeHotbarVisualFingerprint(p);
            Item(s, "$item_honey").m_stack = 2;
            Assert.Equal(before, data.ComputeHotbarVisualFingerprint(p));
            Item(s, "$item_wood").m_stack = 29;
            Assert.NotEqual(before, data.ComputeHotbarVisualFingerprint(p));
            before = data.ComputeHotbarVisualFingerprint(p);
            Item(s, "$item_axe_bronze").m_durability = 59f;
            Assert.NotEqual(before, data.ComputeHotbarVisualFingerprint(p));
            before = data.ComputeHotbarVisualFingerprint(p);
            Item(s, "$item_arrowwood").m_stack = 63;
            Assert.Equal(before, data.ComputeHotbarVisualFingerprint(p));
            s.Run("equip Bow");
            Assert.NotEqual(before, data.ComputeHotbarVisualFingerprint(p));
        }

        [Fact]
        public void CooldownMaskAndTimerFormats()
        {
            using var s = new Session();
            Player p = s.Player;
            s.Run("wait 1");
            // With a cooldown length of 0 the mask is full, and 30.5 s remaining rounds up to 31s.
            p.m_guardianSE.m_cooldown = 0f;
            p.m_guardianPowerCooldown = 30.5f;
            p.SetGuardianPower("GP_Eikthyr");
            s.Run("wait 0.15");
            Assert.Equal("31s", s.Text(Power + "CooldownText"));
            Assert.Equal(1f, s.Fill(Power + "CooldownMask"));
            p.m_guardianSE.m_cooldown = 300f;
            // 60.5 s rounds up to 61 and shows as 1:01. The mask is remaining time over cooldown
            // length, about 60.4 / 300 after the wait.
            p.m_guardianPowerCooldown = 60.5f;
            s.Run("wait 0.15");
            Assert.Equal("1:01", s.Text(Power + "CooldownText"));
            Assert.Equal(60.4f / 300f, s.Fill(Power + "CooldownMask"), 2);
            // 0.3 s rounds up to 1s.
            p.m_guardianPowerCooldown = 0.3f;
            s.Run("wait 0.15");
            Assert.Equal("1s", s.Text(Power + "CooldownText"));
        }

        [Fact]
        public void FoodAndStatusTimersRoundUpAndEndlessEffectsShowNoTime()
        {
            using var s = new Session();
            Player p = s.Player;
            // Sets the timer refresh rate to 5 per second before the times are forced below.
            s.Run("eat Honey", "set Performance TimerHz 5", "wait 0.5");
            // 125.5 s rounds up to 126, shown as 2:06. 3725.5 s becomes 3726, shown as 62:06 with
            // no hour field. 0.9 s becomes 0:01.
            p.m_foods[0].m_time = 125.5f;
            p.m_foods[1].m_time = 3725.5f;
            p.m_foods[2].m_time = 0.9f;
            StatusEffect wet = p.m_seman.m_statusEffects[1];
            // Wet has 0.9 s left, shown as 0:01, while Rested gets a huge TTL and shows no time.
            wet.m_time = wet.m_ttl - 0.9f;
            p.m_seman.m_statusEffects[0].m_ttl = 2000000f;
            s.Run("wait 0.3");
            Assert.Equal("2:06", s.Text(Food + "Slot1/Timer"));
            Assert.Equal("62:06", s.Text(Food + "Slot2/Timer"));
            Assert.Equal("0:01", s.Text(Food + "Slot3/Timer"));
            Assert.Equal(new[] { "", "0:01", "" }, Rows(s, "Timer"));
        }

        [Fact]
        public void NavigationTurnsTheWindClockwiseFromNorthAndWrapsTheDay()
        {
            using var s = new Session();
            var data = new DirectPlayerDataSource(ZalraRoPlugin.Settings);
            EnvMan env = EnvMan.instance;
            // Wind along +x is 90 degrees clockwise from north (+z); wind along -z is 180.
            env.m_windDir = new Vector3(1f, 0f, 0f);
            // 750 / 1440 of a day is minute 750; the tiny extra keeps float rounding from landing
            // just below it.
            env.m_dayFraction = 750f / 1440f + 0.0001f;
            Assert.Equal(90f, data.ReadNavigation(s.Player).WindAngle, 3);
            Assert.Equal(750, data.ReadNavigation(s.Player).MinuteOfDay);
            env.m_windDir = new Vector3(0f, 0f, -1f);
            // A fraction of 1.25 wraps to 0.25 of a day, minute 360.
            env.m_dayFraction = 1.25f;
            Assert.Equal(180f, data.ReadNavigation(s.Player).WindAngle, 3);
            Assert.Equal(360, data.ReadNavigation(s.Player).MinuteOfDay);
            // A zero wind vector gives an angle of 0.
            env.m_windDir = Vector3.zero;
            Assert.Equal(0f, data.ReadNavigation(s.Player).WindAngle);
        }
    }
}
