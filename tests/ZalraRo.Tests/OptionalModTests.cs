/*
 * Checks two optional plug-in integrations and how they behave when missing. A rarity layer tints
 * hotbar slots with the plug-in's palette. A bridge reads a faction plug-in's path, rank and
 * emblem for player nameplates and treats players on the same path as friendly. Sessions with
 * optional mods off must show no effects and log nothing. A registration helper and a dynamically
 * built plug-in with a wrong return type test discovery, its sparse retry and rejection of a
 * mismatched API. Bridge tests call RefreshAvailability with a time before any read.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using Vikingsoldrepublic;
using Xunit;
using ZalraRo.Compatibility;
using Object = UnityEngine.Object;

namespace ZalraRo.Tests
{
    public class OptionalModTests
    {
        /// <summary>
        /// Path prefix of the custom hotbar slots inside the overlay.
        /// </summary>
        private const string Slots = "BGH_Hotbar/Binding/Slots/";

        /// <summary>
        /// Mimics what the BepInEx chainloader does for a loaded plug-in: the component is added to
        /// the manager object, its info is listed under the GUID, and Instance is filled by
        /// reflection so discovery finds a live instance.
        /// </summary>
        private static void Register(string guid, Type pluginType)
        {
            var info = new PluginInfo();
            Chainloader.PluginInfos[guid] = info;
            var plugin = (BaseUnityPlugin)Chainloader.ManagerObject.AddComponent(pluginType);
            typeof(PluginInfo).GetProperty(nameof(PluginInfo.Instance)).SetValue(info, plugin);
        }

        [Fact]
        public void J18_EligibleRareItemsGetThePalettesGlowAndOutlineAndAPaletteChangeRedraws()
        {
            using var s = new Session();
            s.Run("wait 1.5");
            // Slot 2 holds the eligible item, so only it gets the palette glow and the icon
            // outline; slots 1 and 3 stay plain.
            Image glow = s.Get<Image>(Slots + "Slot2/RarityGlow");
            Assert.True(glow.enabled);
            Assert.Equal(new Color(0.2f, 0.5f, 1f, 0.35f), glow.color);
            Assert.True(s.Get<Outline>(Slots + "Slot2/Icon").enabled);
            Assert.False(s.Get<Image>(Slots + "Slot1/RarityGlow").enabled);
            Assert.False(s.Get<Image>(Slots + "Slot3/RarityGlow").enabled);
            Assert.False(s.Get<Outline>(Slots + "Slot3/Icon").enabled);
            // After UIGradientAlpha changes and the wait passes, the glow is redrawn with alpha
            // 0.6.
            s.Run("set Visuals UIGradientAlpha 0.6", "wait 1.1");
            Assert.Equal(0.6f, glow.color.a, 3);
        }

        [Fact]
        public void J18_WithoutThePlugInThereIsNoRarityLookAndNoError()
        {
            // Turning optionalMods off starts the session without the plug-ins, so no glow or
            // outline may be drawn and no rarity message logged.
            using var s = new Session(optionalMods: false);
            s.Run("wait 1.5");
            Assert.False(s.Get<Image>(Slots + "Slot2/RarityGlow").enabled);
            Assert.False(s.Get<Outline>(Slots + "Slot2/Icon").enabled);
            Assert.DoesNotContain("Item Rarity", s.Log);
        }

        [Fact]
        public void PaletteRevisionRisesOnlyOnAChangeAndAFailedReadClearsThePalette()
        {
            using var s = new Session();
            s.Run("wait 1");
            // The item in column 1 of row zero, the one shown in hotbar slot 2.
            ItemDrop.ItemData sword = s.Player.m_inventory.GetItemAt(1, 0);
            int revision = BrivovelItemRarityCompat.PaletteRevision;
            // A refresh that reads the same palette leaves the revision unchanged; a changed
            // outline alpha raises it by exactly one.
            BrivovelItemRarityCompat.RefreshPalette();
            Assert.Equal(revision, BrivovelItemRarityCompat.PaletteRevision);
            s.Run("set Visuals UIOutlineAlpha 0.5");
            BrivovelItemRarityCompat.RefreshPalette();
            Assert.Equal(revision + 1, BrivovelItemRarityCompat.PaletteRevision);
            Assert.True(BrivovelItemRarityCompat.GetVisual(sword).Enabled);

            // Its API throws once the plug-in is gone.
            Object.DestroyImmediate(Chainloader.PluginInfos["brivovel.beldevio.Runeforging"].Instance);
            // The failed read still counts as a change: the revision rises again, the palette is
            // cleared, the notice is logged, and the item loses its visual.
            BrivovelItemRarityCompat.RefreshPalette();
            Assert.Equal(revision + 2, BrivovelItemRarityCompat.PaletteRevision);
            Assert.Contains("[BGH] Item Rarity API unavailable; optional effects disabled.", s.Log);
            Assert.False(BrivovelItemRarityCompat.GetVisual(sword).Enabled);
        }

        [Fact]
        public void J19_PlayerNameplatesShowFactionRankAndEmblemAndTheSamePathIsFriendly()
        {
            using var s = new Session();
            s.Run("wait 1");
            Transform plate = s.Nameplate(s.Host.Ragnhild);
            // The vanilla GUI carries the plug-in's own emblem image, VOR_PathEmblem, which stays
            // disabled while the custom plate shows its badge.
            Image original = EnemyHud.instance.m_huds[s.Host.Ragnhild].m_gui.transform.Find("VOR_PathEmblem").GetComponent<Image>();
            Assert.Equal("Path of Light", plate.Find("Binding/FactionFrame/FactionText").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal("Master", plate.Find("Binding/Title").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal("VOR_Light", plate.Find("Binding/EmblemBadge/Icon").GetComponent<Image>().sprite.name);
            Assert.False(original.enabled);

            // Turning both Compatibility toggles off hides the faction frame and emblem badge and
            // re-enables the vanilla emblem.
            s.Run("set Compatibility.Vikingsoldrepublic ShowFaction false", "set Compatibility.Vikingsoldrepublic ShowEmblem false", "wait 0.3");
            Assert.False(plate.Find("Binding/FactionFrame").gameObject.activeSelf);
            Assert.False(plate.Find("Binding/EmblemBadge").gameObject.activeSelf);
            Assert.True(original.enabled);

            // With PvP on for both, the first other player, on the local player's path, stays
            // friendly, while the second, on another path, shows as an enemy.
            s.Run("pvp Ragnhild on", "pvp Sigurd on", "wait 0.3");
            Assert.True(plate.Find("Binding/FriendOrb").gameObject.activeSelf);
            Assert.True(s.Nameplate(s.Host.Sigurd).Find("Binding/EnemyOrb").gameObject.activeSelf);
        }

        [Fact]
        public void J19_WithoutThePlugInNoBadgesNoErrorAndDiscoveryRetriesSparsely()
        {
            using var s = new Session(optionalMods: false);
            s.Run("wait 1");
            Transform plate = s.Nameplate(s.Host.Ragnhild);
            Assert.False(plate.Find("Binding/FactionFrame").gameObject.activeSelf);
            Assert.False(plate.Find("Binding/Title").gameObject.activeSelf);
            Assert.DoesNotContain("[BGH/VOR]", s.Log);

            // A bridge built by hand, apart from the session's, so the test drives its
            // availability checks and their times.
            var bridge = new VikingsoldrepublicBridge(new ManualLogSource("test"));
            // The check at time 0 fails because no plug-in is registered yet. A plug-in registered
            // afterwards is not seen at 4.9 and is picked up at 5.
            bridge.RefreshAvailability(0f);
            Register("vikingsoldrepublic", typeof(VikingsoldrepublicPlugin));
            bridge.RefreshAvailability(4.9f);
            Assert.False(bridge.Available);
            bridge.RefreshAvailability(5f);
            Assert.True(bridge.Available);
        }

        [Fact]
        public void TryReadNeedsANamedPathAndHonoursThePlugInsOwnToggles()
        {
            using var s = new Session();
            var bridge = new VikingsoldrepublicBridge(new ManualLogSource("test"));
            // The bridge must find the plug-in before TryRead can succeed.
            bridge.RefreshAvailability(0f);
            Player other = s.Host.Ragnhild;
            // Both show flags passed here are true, so only the plug-in's own Nameplate settings
            // remove the rank or emblem below.
            Assert.True(bridge.TryRead(other, true, true, out var visuals));
            Assert.Equal(("Path of Light", "Master", "VOR_Light"), (visuals.Faction, visuals.Rank, visuals.Emblem.name));
            s.Run("set Nameplate ShowRank false");
            bridge.TryRead(other, true, true, out visuals);
            Assert.Equal((null, "VOR_Light"), (visuals.Rank, visuals.Emblem?.name));
            s.Run("set Nameplate ShowEmblem false");
            bridge.TryRead(other, true, true, out visuals);
            Assert.Null(visuals.Emblem);

            // An enum value with no name is not a real path, and neither is None, so TryRead fails
            // for both.
            ForcePath.SetPath(other, (ForcePathType)7, 0);
            Assert.False(bridge.TryRead(other, true, true, out _));
            ForcePath.SetPath(other, ForcePathType.None, 0);
            Assert.False(bridge.TryRead(other, true, true, out _));
        }

        [Fact]
        public void SamePathNeedsBothPlayersOnTheSameRealPath()
        {
            using var s = new Session();
            var bridge = new VikingsoldrepublicBridge(new ManualLogSource("test"));
            bridge.RefreshAvailability(0f);
            // The local player and the first other player start on the same path; the second other
            // player is on another.
            Assert.True(bridge.AreSamePath(s.Player, s.Host.Ragnhild));
            Assert.False(bridge.AreSamePath(s.Player, s.Host.Sigurd));
            // Two players both on None are not on the same path.
            ForcePath.SetPath(s.Player, ForcePathType.None, 0);
            ForcePath.SetPath(s.Host.Ragnhild, ForcePathType.None, 0);
            Assert.False(bridge.AreSamePath(s.Player, s.Host.Ragnhild));
        }

        /// <summary>A plug-in whose ForcePath.GetPath returns int instead of ForcePathType.</summary>
        private static Type MismatchedPlugin()
        {
            // Recreates the plug-in's namespace and type names in a run-only dynamic assembly, so
            // discovery finds them by name but meets GetPath returning int.
            ModuleBuilder module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("MismatchedPaths"), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("MismatchedPaths");
            EnumBuilder pathEnum = module.DefineEnum("Vikingsoldrepublic.ForcePathType", TypeAttributes.Public, typeof(int));
            pathEnum.DefineLiteral("None", 0);
            Type path = pathEnum.CreateType();
            // Defines a static class, abstract and sealed, whose public static methods have
            // exactly the given names, return types and arguments.
            void Static(string type, params (string Name, Type Return, Type[] Args)[] methods)
            {
                TypeBuilder builder = module.DefineType(type, TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                foreach ((string name, Type returns, Type[] args) in methods)
                {
                    ILGenerator il = builder.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Static, returns, args).GetILGenerator();
                    // Each body just returns 0 for a value type or null otherwise; only the
                    // signatures matter here.
                    il.Emit(returns.IsValueType ? OpCodes.Ldc_I4_0 : OpCodes.Ldnull);
                    il.Emit(OpCodes.Ret);
                }
                builder.CreateType();
            }
            Static("Vikingsoldrepublic.ForcePath", ("GetPath", typeof(int), new[] { typeof(Player) }),
                ("DisplayName", typeof(string), new[] { path }), ("PathIcon", typeof(Sprite), new[] { path }));
            Static("Vikingsoldrepublic.PathNameplate", ("Title", typeof(string), new[] { path, typeof(int) }),
                ("BossesOf", typeof(int), new[] { typeof(Player) }));
            // The component type carries the BepInPlugin attribute and a public constructor that
            // calls BaseUnityPlugin's non-public parameterless constructor, which AddComponent
            // runs.
            TypeBuilder plugin = module.DefineType("MismatchedPlugin", TypeAttributes.Public, typeof(BaseUnityPlugin));
            plugin.SetCustomAttribute(new CustomAttributeBuilder(typeof(BepInPlugin).GetConstructors()[0], new object[] { "mismatched", "Mismatched", "1.0" }));
            ILGenerator ctor = plugin.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
            ctor.Emit(OpCodes.Ldarg_0);
            ctor.Emit(OpCodes.Call, typeof(BaseUnityPlugin).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
            ctor.Emit(OpCodes.Ret);
            return plugin.CreateType();
        }

        [Fact]
        public void AMismatchedApiLeavesTheBridgeDisabled()
        {
            using var s = new Session(optionalMods: false);
            // With optionalMods off, the dynamic plug-in is the only one discovery can find.
            Register("mismatched", MismatchedPlugin());
            var bridge = new VikingsoldrepublicBridge(new ManualLogSource("test"));
            // Discovery rejects the API because GetPath returns int instead of the path enum,
            // leaves the bridge unavailable and logs the mismatch.
            bridge.RefreshAvailability(0f);
            Assert.False(bridge.Available);
            Assert.Contains("[BGH/VOR] Vikingsoldrepublic API differs from expected signatures", s.Log);
        }
    }
}
