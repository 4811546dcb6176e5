/*
 * Checks sorting and crafting helpers. InventorySorter reorders a grid region, ItemClassifier and
 * ItemSortKey decide the order, MaterialTierOrder ranks names, SortButtonView clones a button, and
 * QuantityCraft.ClampMax limits batch crafting. Each test builds its own inventory or player with
 * Make, so every position and count in the asserts follows from the setup.
 */
using System.Collections.Generic;
using Brimevel.TabSecret.Features;
using Brimevel.TabSecret.Sorting;
using Brimevel.TabSecret.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Type = ItemDrop.ItemData.ItemType;

namespace Brimevel.TabSecret.Tests
{
    [Collection("Static state")]
    public class SortingTests
    {
        /// <summary>
        /// Shows a cell as prefab name plus stack count, or null when empty, so one string check
        /// covers both the item and the amount.
        /// </summary>
        private static string At(Inventory inventory, int x, int y)
        {
            ItemDrop.ItemData item = inventory.GetItemAt(x, y);
            return item == null ? null : item.m_dropPrefab.name + " " + item.m_stack;
        }

        [Fact]
        public void SortMergesStacksAndKeepsProtectedRowsAndRowsOutsideTheRegion()
        {
            Inventory inv = new Inventory("t", 4, 3);
            ItemDrop stone = Make.Item("Stone", Type.Material, maxStack: 50);
            Make.Stack(inv, Make.Item("Wood", Type.Material, maxStack: 50), 2, 0, 5);
            Make.Stack(inv, stone, 3, 1, 40);
            Make.Stack(inv, stone, 0, 1, 30);
            Make.Stack(inv, stone, 1, 1, 5);
            Make.Stack(inv, Make.Item("Sword", Type.OneHandedWeapon, Skills.SkillType.Swords), 2, 1);
            Make.Stack(inv, Make.Item("Axe", Type.OneHandedWeapon, Skills.SkillType.Axes), 0, 2);

            // Row 0 and the Axe's row keep their items. In row 1 the three Stone stacks (40 + 30 +
            // 5 = 75) merge into 50 and 25 behind the Sword, and the freed cell (3,1) is left
            // empty, so six stacks become five.
            InventorySorter.Sort(inv, 1, 2);

            Assert.Equal("Wood 5", At(inv, 2, 0));
            Assert.Equal("Sword 1", At(inv, 0, 1));
            Assert.Equal("Stone 50", At(inv, 1, 1));
            Assert.Equal("Stone 25", At(inv, 2, 1));
            Assert.Null(At(inv, 3, 1));
            Assert.Equal("Axe 1", At(inv, 0, 2));
            Assert.Equal(5, inv.GetAllItems().Count);
        }

        /// <summary>Named like the game's gamepad component on its buttons.</summary>
        private class UIGamePad : MonoBehaviour { }

        [Fact]
        public void SortButtonCloneDropsTheTemplatesGamepadComponent()
        {
            // The template carries a UIGamePad; the asserts show that only the clone loses it.
            var template = new GameObject("StackAll", typeof(RectTransform), typeof(Image), typeof(Button));
            template.AddComponent<UIGamePad>();

            GameObject clone = SortButtonView.Make(template.GetComponent<Button>(), template.transform.parent,
                Vector3.zero, "TabSecret_SortPlayer", () => { }, "$brimevel_tabsecret_ui_sort");
            // One frame runs before the check, so a removal that only takes effect at the end of a
            // frame is complete.
            FrameDriver.RunFrame(1f / 60f);

            Assert.Null(clone.GetComponent<UIGamePad>());
            Assert.NotNull(template.GetComponent<UIGamePad>());
        }

        [Fact]
        public void SortByWeightPutsTheHeaviestFirstAndKeepsGridOrderOnTies()
        {
            Inventory inv = new Inventory("t", 3, 2);
            Make.Stack(inv, Make.Item("Wood", Type.Material, maxStack: 50, weight: 1f), 0, 0, 5);
            Make.Stack(inv, Make.Item("Stone", Type.Material, maxStack: 50, weight: 2f), 1, 0, 10);
            Make.Stack(inv, Make.Item("Feather", Type.Material, maxStack: 50, weight: 0.1f), 2, 0, 1);
            Make.Stack(inv, Make.Item("Iron", Type.Material, maxStack: 50, weight: 20f), 0, 1, 1);

            // Totals are Stone 10 × 2 = 20, Iron 1 × 20 = 20, Wood 5 × 1 = 5 and Feather 0.1.
            // Stone and Iron tie at 20, and Stone stays first because its cell (1,0) comes before
            // (0,1).
            InventorySorter.SortByWeight(inv, 0, 2);

            Assert.Equal(new[] { "Stone 10", "Iron 1", "Wood 5", "Feather 1" },
                new[] { At(inv, 0, 0), At(inv, 1, 0), At(inv, 2, 0), At(inv, 0, 1) });
        }

        [Fact]
        public void ClassifierTableBeatsRulesAndRanksOrderCategories()
        {
            // A bare ItemData named Hammer gets (3,2) despite its weapon type, so the classifier's
            // own table wins over type rules. The later cases cover a Pickaxes skill on a
            // two-handed weapon, food above zero, name matches, a Misc item falling to Other, and
            // a null item.
            int c, s;
            var hammer = new ItemDrop.ItemData();
            hammer.m_dropPrefab = new GameObject("Hammer");
            hammer.m_shared.m_itemType = Type.OneHandedWeapon;
            ItemClassifier.Classify(hammer, out c, out s);
            Assert.Equal((3, 2), (c, s));

            ItemDrop.ItemData Of(ItemDrop drop) => drop.m_itemData;
            ItemClassifier.Classify(Of(Make.Item("X", Type.TwoHandedWeapon, Skills.SkillType.Pickaxes)), out c, out s);
            Assert.Equal((3, 1), (c, s));
            ItemClassifier.Classify(Of(Make.Item("X", Type.Consumable, food: 5f)), out c, out s);
            Assert.Equal((4, 1), (c, s));
            var mead = Of(Make.Item("X", Type.Consumable));
            // Setting the name after Make replaces "$item_x", so the name alone decides this case
            // and the scrap case.
            mead.m_shared.m_name = "MeadHealth";
            ItemClassifier.Classify(mead, out c, out s);
            Assert.Equal((4, 4), (c, s));
            var scrap = Of(Make.Item("X", Type.Material));
            scrap.m_shared.m_name = "ShinyScrap";
            ItemClassifier.Classify(scrap, out c, out s);
            Assert.Equal((6, 1), (c, s));
            ItemClassifier.Classify(Of(Make.Item("X", Type.Misc)), out c, out s);
            Assert.Equal((ItemClassifier.Other, 1), (c, s));
            ItemClassifier.Classify(null, out c, out s);
            Assert.Equal(ItemClassifier.Other, c);

            // Category 3 ranks ahead of 2, and an unknown category ranks as Other.
            Assert.True(ItemClassifier.Rank(3) < ItemClassifier.Rank(2));
            Assert.Equal(ItemClassifier.Other, ItemClassifier.Rank(99));
        }

        [Fact]
        public void SortKeyOrdersCategorySubTierQualityIdStackIndex()
        {
            ItemSortKey Key(int cat, int sub, int tier, int quality, string id, int stack, int index) =>
                new ItemSortKey { Category = cat, Sub = sub, Tier = tier, Quality = quality, Id = id, Stack = stack, Index = index };
            var keys = new List<ItemSortKey>
            {
                Key(2, 1, 0, 1, "a", 1, 0), Key(1, 2, 0, 1, "a", 1, 1), Key(1, 1, 1, 1, "a", 1, 2),
                Key(1, 1, 2, 1, "b", 1, 3), Key(1, 1, 2, 2, "b", 1, 4), Key(1, 1, 2, 2, "A", 1, 5),
                Key(1, 1, 2, 2, "a", 5, 6), Key(1, 1, 2, 2, "a", 5, 7)
            };
            // Reversing first means the sort itself must produce the order, not the input order.
            // Category ascends and sub ascends. Tier and quality descend. Ids a and A come before
            // b, and among those the stacks of 5 come before the stack of 1. Index breaks the
            // final tie, putting 6 before 7.
            keys.Reverse();
            keys.Sort();
            Assert.Equal(new[] { 6, 7, 5, 4, 3, 2, 1, 0 }, keys.ConvertAll(k => k.Index));
        }

        [Fact]
        public void MaterialTierIsTheHighestNameFoundIgnoringCase()
        {
            // The name holds two material words, and the answer is the higher tier, 3. A name with
            // no material word, or null, gives 0.
            Assert.Equal(3, MaterialTierOrder.Tier("bronzeWoodAxe"));
            Assert.Equal(9, MaterialTierOrder.Tier("FlametalOre"));
            Assert.Equal(0, MaterialTierOrder.Tier("Zzz"));
            Assert.Equal(0, MaterialTierOrder.Tier(null));
        }

        [Fact]
        public void ClampMaxFollowsMaterialsSpaceAndTheNoCostCheat()
        {
            new GameObject("zone").AddComponent<ZoneSystem>();
            ItemDrop wood = Make.Item("Wood", Type.Material, maxStack: 50);
            Recipe club = Make.Recipe(Make.Item("Club", Type.OneHandedWeapon), null, (wood, 2));
            Player player = new GameObject("p").AddComponent<Player>();
            Inventory inv = player.GetInventory();

            Assert.Equal(0, QuantityCraft.ClampMax(player, club, 10));
            inv.AddItem(wood.gameObject, 7);
            // With 7 wood at 2 per club, 7 / 2 = 3 clubs are possible, and a request for 2 caps
            // the answer at 2.
            Assert.Equal(3, QuantityCraft.ClampMax(player, club, 10));
            Assert.Equal(2, QuantityCraft.ClampMax(player, club, 2));

            inv.AddItem(wood.gameObject, 50 * 29);
            // 30 wood stacks and the 2 cells left: 2 clubs fit
            Assert.Equal(2, QuantityCraft.ClampMax(player, club, 10));

            Player cheat = new GameObject("c").AddComponent<Player>();
            // m_noPlacementCost skips the material check, so the requested 5 comes back even
            // though this player has no wood.
            cheat.m_noPlacementCost = true;
            Assert.Equal(5, QuantityCraft.ClampMax(cheat, club, 5));
        }
    }
}
