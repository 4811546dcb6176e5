/*
 * Orders stacks for the category sort by rank and sub ascending, then tier and quality descending.
 * Next come the id alphabetically ignoring case and larger stacks first. The original position
 * breaks any remaining tie.
 */
using System;

namespace Brimevel.TabSecret.Sorting
{
    internal sealed class ItemSortKey : IComparable<ItemSortKey>
    {
        public ItemDrop.ItemData Item;
        public int Category;
        public int Sub;
        public int Tier;   // material order or food value, descending
        public int Quality;
        public string Id;
        public int Stack;
        public int Index;  // tie-breaker

        public int CompareTo(ItemSortKey other)
        {
            int c = Category.CompareTo(other.Category);
            if (c != 0) return c;
            c = Sub.CompareTo(other.Sub);
            if (c != 0) return c;
            // The operands are reversed here, and for Quality and Stack, so that larger values
            // come first.
            c = other.Tier.CompareTo(Tier);
            if (c != 0) return c;
            c = other.Quality.CompareTo(Quality);
            if (c != 0) return c;
            c = string.Compare(Id, other.Id, StringComparison.OrdinalIgnoreCase);
            if (c != 0) return c;
            c = other.Stack.CompareTo(Stack);
            return c != 0 ? c : Index.CompareTo(other.Index);
        }
    }
}
