/*
 * Scores a prefab id by the highest tier among the name fragments it contains. Names and Tiers are
 * parallel arrays of 33 entries each.
 */
using System;

namespace Brimevel.TabSecret.Sorting
{
    // Grid sort only, not the cross-mod tier of the intended field.
    internal static class MaterialTierOrder
    {
        private static readonly string[] Names =
        {
            "Wood", "Stone", "Antler", "Rags", "Leather", "Flint", "Bone", "Hard", "Root", "Troll",
            "Bronze", "Copper", "Tin", "Iron", "Drake", "Silver", "Wolf", "Padded", "BlackMetal",
            "Lox", "Carapace", "Mage", "Eitr", "Dvergr", "Crystal", "Asksvin", "Ash", "Charred",
            "Flametal", "Fire", "Frost", "Moder", "Blood"
        };

        private static readonly int[] Tiers =
        {
            1, 1, 1, 1, 1, 2, 2, 2, 2, 2,
            3, 3, 3, 4, 4, 5, 5, 5, 6, 6,
            7, 7, 7, 7, 7, 8, 8, 8, 9, 9,
            9, 9, 9
        };

        /// <summary>
        /// Matching ignores case and skips fragments whose tier is not above the best so far.
        /// "Bloodwood" contains "Wood" (1) and "Blood" (9), so it scores 9. Empty ids and ids with
        /// no fragment score 0.
        /// </summary>
        public static int Tier(string prefab)
        {
            if (string.IsNullOrEmpty(prefab)) return 0;
            int best = 0;
            for (int i = 0; i < Names.Length; i++)
            {
                if (Tiers[i] > best && prefab.IndexOf(Names[i], StringComparison.OrdinalIgnoreCase) >= 0)
                    best = Tiers[i];
            }
            return best;
        }
    }
}
