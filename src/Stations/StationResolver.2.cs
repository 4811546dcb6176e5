using System.Collections.Generic;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Core;
using UnityEngine;

namespace Brimevel.TabSecret.Stations
{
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
        static readonly Dictionary<string, StationInfo> _cache = new Dictionary<string, StationInfo>();
        /// <summary>
        /// Starting at -1 forces a clear on the first call, even when there are no recipes.
        /// </summary>
        static int _recipeCount = -1;

        public static StationInfo Resolve(CraftingStation station)
        {
            if (station == null) return null;

            var recipeCount = ObjectDB.instance != null && ObjectDB.instance.m_recipes != null
                ? ObjectDB.instance.m_recipes.Count
                : 0;

            // A change in recipe count throws away every cached classification.
            if (recipeCount != _recipeCount)
            {
                _cache.Clear();
                _recipeCount = recipeCount;
            }

            // Keyed by prefab name, so all instances of a station share one entry.
            var prefab = PrefabName(station.gameObject.name);
            if (_cache.TryGetValue(prefab, out var hit))
            {
                return hit;
            }

            // Cooking is checked before vanilla, so a vanilla station can still be classified as
            // cooking.
            var kind = IsCooking(station, prefab)
                ? StationKind.Cooking
                : VanillaSnapshot.IsVanillaStation(prefab) ? StationKind.Vanilla : StationKind.Modded;

            if (kind == StationKind.Modded)
            {
                ModLog.Info("Station " + prefab + " is modded (not in vanilla snapshot)");
            }

            var info = new StationInfo(prefab, station.m_name, kind);
            _cache[prefab] = info;
            return info;
        }

        // Esvazia o cache de classificação para que as estações sejam reavaliadas.
        public static void ClearCache()
        {
            _cache.Clear();
            _recipeCount = -1;
        }

        // Nome do prefab sem o "(Clone)" que o jogo acrescenta nas instâncias.
        static string PrefabName(string name)
        {
            if (name == null || !name.EndsWith("(Clone)")) return name;
            // Trim removes the space the game puts before "(Clone)".
            return name.Substring(0, name.Length - "(Clone)".Length).Trim();
        }

        // Estação de cozinha: a lista de remoção tem prioridade, depois a de adição,
        // depois a skill da estação e, por fim, a fração de receitas de comida.
        static bool IsCooking(CraftingStation station, string prefab)
        {
            var rules = RuleSet.Current;

            if (rules.CookingStationsRemove.Contains(prefab)) return false;
            if (rules.CookingStationsAdd.Contains(prefab)) return Log(prefab, "json add", 0f);
            if (rules.CookingSkills.Contains(station.m_craftingSkill.ToString())) return Log(prefab, "skill " + station.m_craftingSkill, 0f);

            var share = FoodShare(prefab);
            // Log runs only when the threshold is met. It always returns true, so the result stays
            // the comparison.
            return share >= rules.CookingThreshold && Log(prefab, "food share", share);
        }

        // Fração das receitas da estação que são comida: mede o conteúdo, não o nome da estação.
        static float FoodShare(string prefab)
        {
            if (ObjectDB.instance == null || ObjectDB.instance.m_recipes == null) return 0f;

            int total = 0;
            int food = 0;

            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                // Disabled recipes and recipes without an item or station are not counted.
                if (recipe == null || !recipe.m_enabled) continue;
                if (recipe.m_item == null || recipe.m_craftingStation == null) continue;
                if (PrefabName(recipe.m_craftingStation.gameObject.name) != prefab) continue;

                total++;
                if (FoodSorter.IsFood(recipe)) food++;
            }

            // A station with no counted recipes gets 0.
            return total == 0 ? 0f : (float)food / total;
        }

        static bool Log(string prefab, string reason, float value)
        {
            // A value of 0 leaves the number out, which is what the rule-based reasons pass.
            ModLog.Info("Station " + prefab + " is cooking (" + reason + (value > 0f ? " " + value.ToString("0.00") : "") + ")");
            return true;
        }
    }
}
