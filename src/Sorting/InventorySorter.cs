/*
 * Rearranges part of an inventory grid by category order or by weight. The part runs from a
 * protected row count down to a row limit. Both entry points first clamp the region and merge
 * partial stacks with MergeStacks. They then order the stacks and write grid positions row by row
 * from the region's first slot. Last, they call NotifyChanged so the game redraws. BuildOrder
 * combines ItemClassifier and MaterialTierOrder values into ItemSortKey records, whose CompareTo
 * defines the category order. Items outside the region are never moved.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Brimevel.TabSecret.Core;

namespace Brimevel.TabSecret.Sorting
{
    internal static class InventorySorter
    {
        /// <summary>
        /// Reflection handle for Inventory.Changed, looked up lazily by NotifyChanged and kept for
        /// later calls.
        /// </summary>
        private static MethodInfo _changed;

        // One sort key per stack; index = list position*1000 + column, so the
        // stable order among equal keys follows the inventory's own list.
        public static List<ItemSortKey> BuildOrder(Inventory inventory, int skipRows, int rows)
        {
            var keys = new List<ItemSortKey>();
            List<ItemDrop.ItemData> all = inventory.GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                ItemDrop.ItemData item = all[i];
                if (item == null || item.m_shared == null || !InRegion(inventory, item, skipRows, rows)) continue;
                int category;
                int sub;
                ItemClassifier.Classify(item, out category, out sub);
                string id = ItemClassifier.IdOf(item);
                // Category holds the rank, but Tier and Quality depend on the raw category.
                // Category 4 uses the food total as its tier. Categories up to 3 and category 6
                // use the id's material tier and the item quality. Every other category scores 0
                // in both fields.
                keys.Add(new ItemSortKey
                {
                    Item = item,
                    Category = ItemClassifier.Rank(category),
                    Sub = sub,
                    Tier = category == 4 ? FoodValue(item) : (category <= 3 || category == 6
                        ? MaterialTierOrder.Tier(id) : 0),
                    Quality = category <= 3 || category == 6 ? item.m_quality : 0,
                    Id = id,
                    Stack = item.m_stack,
                    Index = i * 1000 + Math.Max(0, Math.Min(999, item.m_gridPos.x))
                });
            }
            // Index is unique per stack because each list position gets its own block of 1000. No
            // two keys compare equal, so the unstable List.Sort still gives one fixed order.
            keys.Sort();
            return keys;
        }

        /// <summary>
        /// Health, stamina and eitr values are summed and truncated: 30 + 10 + 0.6 gives 40. This
        /// feeds Tier, which sorts descending.
        /// </summary>
        private static int FoodValue(ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.SharedData s = item.m_shared;
            return (int)(s.m_food + s.m_foodStamina + s.m_foodEitr);
        }

        /// <summary>
        /// Row bounds are half-open. With skipRows 1 and rows 4, rows 1 to 3 qualify and row 0 does
        /// not.
        /// </summary>
        private static bool InRegion(Inventory inventory, ItemDrop.ItemData item, int skipRows, int rows)
        {
            Vector2i p = item.m_gridPos;
            return p.x >= 0 && p.x < inventory.GetWidth() && p.y >= skipRows && p.y < rows;
        }

        // One pass, full stacks filled from the smaller ones.
        private static void MergeStacks(Inventory inventory, int skipRows, int rows)
        {
            var groups = new Dictionary<string, List<ItemDrop.ItemData>>();
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item == null || item.m_shared == null || item.m_shared.m_maxStackSize <= 1) continue;
                if (!InRegion(inventory, item, skipRows, rows)) continue;
                // Stacks merge only when the name, the quality and the world level all match.
                // Quality counts only when the item can have more than one level; otherwise 0 is
                // used.
                string key = item.m_shared.m_name + "|" + (item.m_shared.m_maxQuality > 1 ? item.m_quality : 0)
                    + "|" + item.m_worldLevel;
                List<ItemDrop.ItemData> list;
                if (!groups.TryGetValue(key, out list)) groups[key] = list = new List<ItemDrop.ItemData>();
                list.Add(item);
            }
            var empty = new List<ItemDrop.ItemData>();
            foreach (List<ItemDrop.ItemData> group in groups.Values)
            {
                if (group.Count < 2) continue;
                // The group is sorted with the largest stacks first. lo advances through target
                // stacks and hi retreats through source stacks. Units move from the smallest
                // stacks into the largest stack that is not yet full. With max 50 and stacks 40,
                // 30, 10, all 10 units move from the last stack, giving 50, 30, 0. The empty stack
                // is queued and hi drops. lo then passes the full stack and meets hi, leaving 50
                // and 30.
                group.Sort((a, b) => b.m_stack.CompareTo(a.m_stack));
                int max = group[0].m_shared.m_maxStackSize;
                int lo = 0;
                int hi = group.Count - 1;
                while (lo < hi)
                {
                    ItemDrop.ItemData target = group[lo];
                    if (target.m_stack >= max) { lo++; continue; }
                    ItemDrop.ItemData source = group[hi];
                    int move = Math.Min(max - target.m_stack, source.m_stack);
                    target.m_stack += move;
                    source.m_stack -= move;
                    if (source.m_stack <= 0) { empty.Add(source); hi--; }
                }
            }
            // Stacks emptied to zero are removed before BuildOrder runs, so they never get a slot.
            foreach (ItemDrop.ItemData item in empty) inventory.RemoveItem(item);
        }

        public static void Sort(Inventory inventory, int protectedRows, int rows)
        {
            if (inventory == null) return;
            int width = Math.Max(1, inventory.GetWidth());
            // width is at least 1, so the modulo and division below cannot divide by zero. rows is
            // clamped to 1..height, and the protected count to 0..rows.
            rows = Math.Max(1, Math.Min(rows, inventory.GetHeight()));
            int skip = Math.Max(0, Math.Min(protectedRows, rows));

            MergeStacks(inventory, skip, rows);
            List<ItemSortKey> order = BuildOrder(inventory, skip, rows);
            int baseSlot = skip * width;
            for (int i = 0; i < order.Count; i++)
            {
                int slot = baseSlot + i; // gaps re-level to the top of the region
                // Slots fill row by row. With width 8 and skip 1, the first key goes to (0, 1) and
                // the tenth to slot 17, at (1, 2).
                order[i].Item.m_gridPos = new Vector2i(slot % width, slot / width);
            }
            NotifyChanged(inventory);
        }

        public static void SortByWeight(Inventory inventory, int protectedRows, int rows)
        {
            if (inventory == null) return;
            int width = Math.Max(1, inventory.GetWidth());
            rows = Math.Max(1, Math.Min(rows, inventory.GetHeight()));
            int skip = Math.Max(0, Math.Min(protectedRows, rows));
            MergeStacks(inventory, skip, rows);

            var keys = new List<WeightKey>();
            List<ItemDrop.ItemData> all = inventory.GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                ItemDrop.ItemData item = all[i];
                if (item == null || item.m_shared == null || !InRegion(inventory, item, skip, rows)) continue;
                keys.Add(new WeightKey
                {
                    Item = item,
                    Weight = item.GetWeight(),
                    Index = item.m_gridPos.y * width + item.m_gridPos.x
                });
            }
            // Heaviest stacks come first. Equal weights fall back to the current row-major
            // position, so a stack at position 3 stays ahead of one at position 12.
            keys.Sort((a, b) => { int w = b.Weight.CompareTo(a.Weight); return w == 0 ? a.Index.CompareTo(b.Index) : w; });

            int baseSlot = skip * width;
            for (int i = 0; i < keys.Count; i++)
            {
                int slot = baseSlot + i;
                keys[i].Item.m_gridPos = new Vector2i(slot % width, slot / width);
            }
            NotifyChanged(inventory);
        }

        private sealed class WeightKey
        {
            public ItemDrop.ItemData Item;
            public float Weight;
            public int Index;
        }

        public static void NotifyChanged(Inventory inventory)
        {
            // The lookup is retried on every call until it succeeds. When found, the method is
            // invoked with two false arguments; when absent, a warning is logged instead.
            if (_changed == null) _changed = AccessTools.Method(typeof(Inventory), "Changed");
            if (_changed != null) _changed.Invoke(inventory, new object[] { false, false });
            else ModLog.Warn("Inventory.Changed not found: the grid refreshes only on the next change");
        }
    }
}
