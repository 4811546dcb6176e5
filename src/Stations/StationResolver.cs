using System.Collections.Generic;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Core;

namespace Brimevel.TabSecret.Stations
{
    /// <summary>
    /// One record per station prefab; Token holds the station's m_name.
    /// </summary>
    internal sealed class StationInfo
    {
        public readonly string PrefabName;
        public readonly string Token;
        public readonly StationKind Kind;

        public StationInfo(string prefabName, string token, StationKind kind)
        {
            PrefabName = prefabName;
            Token = token;
            Kind = kind;
        }
    }

    internal static class StationResolver
    {
        /// <summary>
        /// Keyed by the prefab name with "(Clone)" stripped, so all instances of a station share
        /// one entry.
        /// </summary>
        private static readonly Dictionary<string, StationInfo> _cache = new Dictionary<string, StationInfo>();
        private static int _recipeCount = -1;

        public static StationInfo Resolve(CraftingStation station)
        {
            if (station == null) return null;
            // ObjectDB is already loaded by the game while the inventory and the building
            // hover text use the station: no forced build.
            int count = ObjectDB.instance != null && ObjectDB.instance.m_recipes != null
                ? ObjectDB.instance.m_recipes.Count : 0;
            // A different recipe count drops every cached kind. The count is 0 while ObjectDB or
            // its recipe list is missing, which also counts as a change.
            if (count != _recipeCount)
            {
                _cache.Clear();
                _recipeCount = count;
            }
            string prefab = PrefabName(station.gameObject.name);
            StationInfo info;
            if (_cache.TryGetValue(prefab, out info)) return info;

            StationKind kind = IsCooking(station, prefab)
                ? StationKind.Cooking
                : (VanillaSnapshot.IsVanillaStation(prefab) ? StationKind.Vanilla : StationKind.Modded);
            if (kind == StationKind.Modded)
            {
                ModLog.Info("Station " + prefab + " is modded (not in vanilla snapshot)");
            }
            info = new StationInfo(prefab, station.m_name, kind);
            _cache[prefab] = info;
            return info;
        }

        // Called from the prefab list after each local recipe rebuild: a new set of
        // recipes changes the station of some recipes without changing its count. The
        // cached info is rebuilt only when a row is drawn.
        public static void ClearCache()
        {
            _cache.Clear();
            _recipeCount = -1;
        }

        private static string PrefabName(string name)
        {
            // Trim removes the space left before "(Clone)", so "forge (Clone)" and "forge" both
            // resolve to "forge".
            if (name != null && name.EndsWith("(Clone)"))
                return name.Substring(0, name.Length - "(Clone)".Length).Trim();
            return name;
        }

        private static bool IsCooking(CraftingStation station, string prefab)
        {
            RuleSet rules = RuleSet.Current;
            // Precedence is: the remove list beats the add list, the add list beats the cooking
            // skill, and the skill beats the food share.
            if (rules.CookingStationsRemove.Contains(prefab)) return false;
            if (rules.CookingStationsAdd.Contains(prefab)) return Match(prefab, "json add", 0f);
            if (rules.CookingSkills.Contains(station.m_craftingSkill.ToString()))
                return Match(prefab, "skill " + station.m_craftingSkill, 0f);
            float share = FoodShare(prefab);
            // The comparison is inclusive. For example, 3 food recipes out of 4 give 0.75, which
            // passes a threshold of 0.75.
            return share >= rules.CookingThreshold && Match(prefab, "food share", share);
        }

        // Share of the recipes whose station is this one and that produce a food.
        private static float FoodShare(string prefab)
        {
            if (ObjectDB.instance == null || ObjectDB.instance.m_recipes == null) return 0f;
            int total = 0;
            int food = 0;
            foreach (Recipe r in ObjectDB.instance.m_recipes)
            {
                if (r == null || !r.m_enabled || r.m_item == null || r.m_craftingStation == null) continue;
                if (PrefabName(r.m_craftingStation.gameObject.name) != prefab) continue;
                total++;
                if (FoodSorter.IsFood(r)) food++;
            }
            // A station with no enabled recipes gets 0, so it passes only if the threshold is 0 or
            // less.
            return total == 0 ? 0f : (float)food / total;
        }

        // A station matching neither skill nor threshold nor JSON is not Cooking.
        // The reason of the match is logged; it always returns true, so the result stays the
        // comparison.
        private static bool Match(string prefab, string reason, float value)
        {
            // A value of 0 leaves the number out, which is what the rule-based reasons pass.
            ModLog.Info("Station " + prefab + " is cooking (" + reason + (value > 0f ? " " + value.ToString("0.00") : "") + ")");
            return true;
        }
    }
}
