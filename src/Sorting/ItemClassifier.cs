/*
 * Gives each item a category number and a sub-category, and maps categories to the rank used for
 * sorting. Classify first looks the item's id up in a case-insensitive dictionary, built from
 * Table on the first call. An id that is not listed falls through to ByRules, which decides from
 * the item type, the skill and substrings of the id. Category and sub are stored together as
 * category*100 + sub. Rank turns a category into the position InventorySorter compares.
 */
using System;
using System.Collections.Generic;
using Brimevel.TabSecret.Core;

namespace Brimevel.TabSecret.Sorting
{
    internal static class ItemClassifier
    {
        /// <summary>
        /// Fallback category. It is also the rank returned for categories outside the Ranks table.
        /// </summary>
        public const int Other = 13;

        /// <summary>
        /// Stays null until the first Classify. An entry listed under 6.2 is stored as 602.
        /// </summary>
        private static Dictionary<string, int> _explicit; // prefab -> category*100 + sub

        /// <summary>
        /// Trophy ids, matched ignoring case, that ByRules gives sub 3 instead of 1.
        /// </summary>
        private static readonly HashSet<string> Bosses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TrophyEikthyr", "TrophyTheElder", "TrophyBonemass", "TrophyDragonQueen",
            "TrophyGoblinKing", "TrophySeekerQueen", "TrophyFader"
        };

        // Rank in the TabSecret category order; index is the category number.
        private static readonly int[] Ranks = { 0, 1, 4, 2, 3, 5, 6, 7, 8, 10, 11, 12, 9, 13 };

        /// <summary>
        /// Each entry is "category.sub:" followed by comma-separated prefab ids.
        /// </summary>
        private static readonly string[] Table =
        {
            // Materials
            "5.1:Wood,FineWood,RoundLog,ElderBark,YggdrasilWood,Blackwood,Bloodwood,Greydwarf_Wood,Finewood",
            "5.2:Stone,Grausten,BlackMarble,Obsidian",
            "5.3:Flint",
            "5.4:Resin",
            "5.5:Coal,Charcoal",
            "6.1:CopperOre,TinOre,IronScrap,IronOre,SilverOre,BlackMetalScrap,FlametalOre,FlametalOreNew,Copperscrap",
            "6.2:Copper,Tin,Bronze,Iron,Silver,BlackMetal,Flametal,FlametalNew",
            "6.3:Chain,Eitr,Sap",
            "7.1:LeatherScraps,Leather,ScaleHide",
            "7.2:DeerHide,TrollHide,WolfPelt,LoxPelt,Wolf_Pelt,AsksvinHide,FenrisHair",
            "7.3:BoneFragments,Bone,WitheredBone",
            "7.4:LinenThread,Flax,Needle,Tar",
            "7.5:Barley,BarleyFlour",
            "7.6:Chitin,Carapace,Mandible,DragonTear,Crystal,Feathers,Obsidianshard,Pot",
            "8.1:Raspberry,Blueberries,Cloudberry,Mushroom,MushroomYellow,MushroomBlue,MushroomJotunPuffs,MushroomMagecap,MushroomSmokePuff,Carrot,CarrotSeeds,Turnip,TurnipSeeds,Onion,OnionSeeds,Dandelion,Thistle,SeedCarrot,SeedTurnip,Vineberry,VineBerryCluster,Fiddlehead",
            "8.2:RawMeat,DeerMeat,WolfMeat,LoxMeat,HareMeat,BugMeat,ChickenMeat,NeckTail,Egg,SerpentMeat,FishRaw,Fish1,Fish2,Fish3,Fish4_cave,Fish5,Fish6,Fish7,Fish8,Fish9,Fish10,Fish11,Fish12,AsksvinTail,Entrails",
            "8.3:Ooze,Guck,Bloodbag,Tentaroot,Ectoplasm,Sap_,Bloodclot,GreydwarfEye,Honeycomb,Wisp,Softtissue,Gland",
            "8.4:MeadBase,Jotunpuffs,Royaljelly,YagluthDrop",
            "10.1:Coins",
            "10.2:Amber",
            "10.3:Ruby",
            "10.4:AmberPearl",
            "10.5:SilverNecklace,Pearl,Pearls",
            // Special keys
            "12.1:CryptKey,DvergrKey,DvergrKeyFragment",
            "12.2:Wishbone,DragonEgg,Tankard_Odin",
            "12.4:Hildir_cryptkey,Hildir_cryptkey_lvl2,Hildir_cryptkey_lvl3,Hildir_cryptkey_lvl4",
            "4.3:Honey,QueensJam",
            "3.6:FishingRod",
            "8.7:FishingBait,FishingBaitForest,FishingBaitSwamp,FishingBaitCave,FishingBaitMountain,FishingBaitPlains,FishingBaitOcean,FishingBaitAshlands,FishingBaitMistlands,FishingBaitDeepNorth",
            "3.2:Hammer,Hammer_blueprint",
            "3.4:Hoe",
            "3.5:Cultivator",
            "3.7:Torch,Scythe,Lantern,Wishbone_Compass,Demister"
        };

        public static string IdOf(ItemDrop.ItemData item)
        {
            // Uses the drop prefab's name when one exists. Otherwise it uses the shared name, or
            // an empty string when shared data is missing.
            if (item.m_dropPrefab != null) return item.m_dropPrefab.name;
            return item.m_shared == null ? string.Empty : item.m_shared.m_name;
        }

        // Never throws: any failure falls back to Other.
        public static void Classify(ItemDrop.ItemData item, out int category, out int sub)
        {
            // Defaults are set first, so the null early return and the catch both leave category
            // Other with sub 1.
            category = Other;
            sub = 1;
            try
            {
                if (item == null || item.m_shared == null) return;
                string id = IdOf(item);
                if (_explicit == null) BuildTable();
                int code;
                // A listed id overrides every rule: code 1004 splits into category 10, sub 4.
                if (_explicit.TryGetValue(id, out code)) { category = code / 100; sub = code % 100; return; }
                ByRules(item, id, out category, out sub);
            }
            catch (Exception) { category = Other; sub = 1; }
        }

        private static void ByRules(ItemDrop.ItemData item, string id, out int category, out int sub)
        {
            ItemDrop.ItemData.SharedData s = item.m_shared;
            // The skill is compared by its enum name. Pickaxes are checked before the item type,
            // so they always land in category 3, sub 1.
            string skill = s.m_skillType.ToString();
            category = Other;
            sub = 1;
            if (skill == "Pickaxes") { category = 3; sub = 1; return; }
            switch (s.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    category = 1; sub = WeaponSub(skill); return;
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    category = 1; sub = 10; return;
                case ItemDrop.ItemData.ItemType.Helmet: category = 2; sub = 1; return;
                case ItemDrop.ItemData.ItemType.Chest: category = 2; sub = 2; return;
                case ItemDrop.ItemData.ItemType.Legs: category = 2; sub = 3; return;
                case ItemDrop.ItemData.ItemType.Shield: category = 2; sub = 4; return;
                case ItemDrop.ItemData.ItemType.Shoulder: category = 2; sub = 5; return;
                case ItemDrop.ItemData.ItemType.Hands:
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.Trinket: category = 2; sub = 6; return;
                case ItemDrop.ItemData.ItemType.Tool: category = 3; sub = 8; return;
                case ItemDrop.ItemData.ItemType.Torch: category = 3; sub = 7; return;
                case ItemDrop.ItemData.ItemType.Consumable:
                    // Food values give sub 1, or sub 2 when the id contains "Cooked" ignoring
                    // case. Ids containing Mead, Potion or Wine give sub 4, and all other
                    // consumables give sub 6.
                    category = 4;
                    if (s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f)
                    {
                        sub = id.IndexOf("Cooked", StringComparison.OrdinalIgnoreCase) >= 0 ? 2 : 1;
                        return;
                    }
                    if (id.IndexOf("Mead", StringComparison.OrdinalIgnoreCase) >= 0
                        || id.IndexOf("Potion", StringComparison.OrdinalIgnoreCase) >= 0
                        || id.IndexOf("Wine", StringComparison.OrdinalIgnoreCase) >= 0) { sub = 4; return; }
                    sub = 6; return; // other consumable
                case ItemDrop.ItemData.ItemType.Trophy:
                    category = 9; sub = Bosses.Contains(id) ? 3 : 1; return;
                case ItemDrop.ItemData.ItemType.Fish: category = 8; sub = 2; return;
                case ItemDrop.ItemData.ItemType.Material:
                    // Only material ids containing "Ore" or "Scrap", ignoring case, become
                    // category 6, sub 1. Every other material keeps Other.
                    if (id.IndexOf("Ore", StringComparison.OrdinalIgnoreCase) >= 0
                        || id.IndexOf("Scrap", StringComparison.OrdinalIgnoreCase) >= 0) { category = 6; sub = 1; }
                    return;
                default: return;
            }
        }

        /// <summary>
        /// Ammo uses sub 10 and unlisted skills use 11. Ammo therefore sorts after crossbows (9)
        /// and before weapons with other skills.
        /// </summary>
        private static int WeaponSub(string skill)
        {
            switch (skill)
            {
                case "Swords": return 1;
                case "Axes": return 2;
                case "Clubs": return 3;
                case "Spears": return 4;
                case "Knives": return 5;
                case "Polearms": return 6;
                case "ElementalMagic":
                case "BloodMagic": return 7;
                case "Bows": return 8;
                case "Crossbows": return 9;
                default: return 11; // any other skill
            }
        }

        public static int Rank(int category)
        {
            // Ranks is indexed by category number. Category 3 ranks 2 and category 2 ranks 4, so
            // pickaxes, tools and torches sort before helmets, chests and shields. Categories 9
            // and 12 rank 10 and 9. Category 0 and anything above 13 rank as Other.
            return category >= 1 && category < Ranks.Length ? Ranks[category] : Other;
        }

        private static void BuildTable()
        {
            _explicit = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in Table)
            {
                int colon = entry.IndexOf(':');
                string[] pos = entry.Substring(0, colon).Split('.');
                // "10.3" becomes 10*100 + 3 = 1003. A malformed entry makes Substring or int.Parse
                // throw, and Classify's catch returns Other for that call.
                int code = int.Parse(pos[0]) * 100 + int.Parse(pos[1]);
                string[] prefabs = entry.Substring(colon + 1).Split(',');
                foreach (string prefab in prefabs)
                {
                    // The first occurrence wins: a repeated id, compared ignoring case, keeps its
                    // earlier code.
                    if (!_explicit.ContainsKey(prefab)) _explicit[prefab] = code;
                }
            }
        }
    }
}
