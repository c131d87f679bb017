/*
 * Checks pure rules without a game session: averaging skill levels and progress into a snapshot,
 * reading item rarity from custom data and deciding which items may carry it, resolving UI paths
 * through alternate nestings, and choosing when combat HUD entries are hidden or friendly. Inputs
 * are built directly, so each assert reflects only the rule under test.
 */
using UnityEngine;
using Xunit;
using ZalraRo.Compatibility;
using ZalraRo.Data;
using ZalraRo.UI;

namespace ZalraRo.Tests
{
    public class SkillProgressAccumulatorTests
    {
        [Fact]
        public void AveragesLevelsWithTheirClampedProgress()
        {
            // 23 plus progress 0.4 gives 23.4, and 10 with 1.8 clamped to 1 gives 11; the mean
            // 34.4 / 2 = 17.2 splits into level 17 and progress 0.2.
            var total = default(SkillProgressAccumulator);
            total.Add(23f, 0.4f);
            total.Add(10f, 1.8f);
            XpSnapshot snapshot = total.Snapshot();
            Assert.True(snapshot.Known);
            Assert.Equal(17, snapshot.Level);
            Assert.Equal(0.2f, snapshot.Progress01, 3);
        }

        [Fact]
        public void LevelsOfHundredAndAboveCountAsHundred()
        {
            // Entries at or above 100 count as exactly 100 with no progress, so the result is
            // level 100 and progress 0 even though 0.5 and 0.9 were passed.
            var total = default(SkillProgressAccumulator);
            total.Add(100f, 0.5f);
            total.Add(120f, 0.9f);
            Assert.Equal(100, total.Snapshot().Level);
            Assert.Equal(0f, total.Snapshot().Progress01);
        }

        [Fact]
        public void NonFiniteInputIsDroppedAndNothingCountedIsUnknown()
        {
            // Each non-finite entry is rejected whole, so the snapshot stays unknown and the later
            // valid entry alone gives 20 and 0.5.
            var total = default(SkillProgressAccumulator);
            total.Add(float.NaN, 0f);
            total.Add(5f, float.PositiveInfinity);
            Assert.False(total.Snapshot().Known);
            total.Add(20f, 0.5f);
            Assert.Equal(20, total.Snapshot().Level);
            Assert.Equal(0.5f, total.Snapshot().Progress01, 3);
        }
    }

    public class ItemRarityRuleTests
    {
        /// <summary>
        /// The rarity string is stored under the compat key only when one is given, so null models
        /// an item with no rarity entry.
        /// </summary>
        private static ItemDrop.ItemData Item(ItemDrop.ItemData.ItemType type, string rarity = null)
        {
            var item = new ItemDrop.ItemData();
            item.m_shared.m_itemType = type;
            if (rarity != null) item.m_customData[BrivovelItemRarityCompat.RarityKey] = rarity;
            return item;
        }

        [Fact]
        public void RarityIsReadFromNumbersAndNamesAndIsZeroOtherwise()
        {
            // Numbers and lowercase names are both read; an out-of-range number, an unknown name,
            // no entry or a null item all yield 0.
            var sword = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            Assert.Equal(2, BrivovelItemRarityCompat.GetRarity(Item(sword, "2")));
            Assert.Equal(3, BrivovelItemRarityCompat.GetRarity(Item(sword, "epic")));
            Assert.Equal(0, BrivovelItemRarityCompat.GetRarity(Item(sword, "5")));
            Assert.Equal(0, BrivovelItemRarityCompat.GetRarity(Item(sword, "Mythic")));
            Assert.Equal(0, BrivovelItemRarityCompat.GetRarity(Item(sword)));
            Assert.Equal(0, BrivovelItemRarityCompat.GetRarity(null));
        }

        [Fact]
        public void WeaponsAndArmourAreEligibleButNotMaterialsOrConsumedWeapons()
        {
            Assert.True(BrivovelItemRarityCompat.IsEligible(Item(ItemDrop.ItemData.ItemType.Shoulder)));
            Assert.False(BrivovelItemRarityCompat.IsEligible(Item(ItemDrop.ItemData.ItemType.Material)));
            // A weapon whose attack consumes the item is refused despite its type, and missing
            // shared data is refused rather than throwing.
            ItemDrop.ItemData thrown = Item(ItemDrop.ItemData.ItemType.OneHandedWeapon);
            thrown.m_shared.m_attack.m_consumeItem = true;
            Assert.False(BrivovelItemRarityCompat.IsEligible(thrown));
            Assert.False(BrivovelItemRarityCompat.IsEligible(new ItemDrop.ItemData { m_shared = null }));
        }
    }

    public class BindingPathsTests
    {
        /// <summary>
        /// Each segment reuses a child found by name, so shared prefixes are created once;
        /// SetParent with false keeps the child's local layout.
        /// </summary>
        private static Transform Tree(params string[] paths)
        {
            var root = new GameObject("Root", typeof(RectTransform)).transform;
            foreach (string path in paths)
            {
                Transform parent = root;
                foreach (string name in path.Split('/'))
                {
                    Transform next = parent.Find(name);
                    if (next == null)
                    {
                        next = new GameObject(name, typeof(RectTransform)).transform;
                        next.SetParent(parent, false);
                    }
                    parent = next;
                }
            }
            return root;
        }

        [Fact]
        public void FindsThePathAsGivenFirst()
        {
            // With both the direct and the Slots-nested form present, the direct path wins.
            Transform root = Tree("Binding/Context/Icon", "Binding/Slots/Context/Icon");
            Assert.Same(root.Find("Binding/Context/Icon"), BindingPaths.Find(root, "Binding/Context/Icon"));
        }

        [Fact]
        public void FindsContextUnderSlotsThenTheHotbarNestedForm()
        {
            // Only nested forms exist, so Context is found under Slots and Slots under Hotbar;
            // with no form present the result is null.
            Transform nested = Tree("Binding/Slots/Context/Icon", "Binding/Hotbar/Slots/Slot1");
            Assert.Same(nested.Find("Binding/Slots/Context/Icon"), BindingPaths.Find(nested, "Binding/Context/Icon"));
            Assert.Same(nested.Find("Binding/Hotbar/Slots/Slot1"), BindingPaths.Find(nested, "Binding/Slots/Slot1"));
            Assert.Null(BindingPaths.Find(nested, "Binding/Food"));
        }
    }

    public class CombatHudPolicyTests
    {
        [Fact]
        public void OnlyEnemiesAndPlayersCanBeHidden()
        {
            // An enemy hides on the second argument, a player on the third, and a boss never, even
            // with both set.
            Assert.True(CombatHudPolicy.Hidden(CombatHudKind.Enemy, true, false));
            Assert.False(CombatHudPolicy.Hidden(CombatHudKind.Enemy, false, true));
            Assert.True(CombatHudPolicy.Hidden(CombatHudKind.Player, false, true));
            Assert.False(CombatHudPolicy.Hidden(CombatHudKind.Boss, true, true));
        }

        [Fact]
        public void PlayersAreFriendlyWithoutPvpOrOnTheSamePath()
        {
            // With the first flag clear a player is friendly; with it set, only samePath makes it
            // friendly.
            Assert.True(CombatHudPolicy.Friendly(CombatHudKind.Player, false, false, true));
            Assert.False(CombatHudPolicy.Friendly(CombatHudKind.Player, true, false, false));
            Assert.True(CombatHudPolicy.Friendly(CombatHudKind.Player, true, false, true, samePath: true));
        }

        [Fact]
        public void CreaturesAreFriendlyWhenTamedOrNotHostile()
        {
            // Creatures are friendly with the second flag set or with all flags clear; samePath
            // does not help an enemy whose first flag is set.
            Assert.True(CombatHudPolicy.Friendly(CombatHudKind.Enemy, false, true, true));
            Assert.True(CombatHudPolicy.Friendly(CombatHudKind.Boss, false, false, false));
            Assert.False(CombatHudPolicy.Friendly(CombatHudKind.Enemy, true, false, true, samePath: true));
        }
    }
}
