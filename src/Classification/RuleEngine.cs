/*
 * Maps a recipe and station kind to a tab key through a fixed chain of rules. It stores the result
 * in ClassificationCache, so each recipe is classified once per kind until that cache is cleared.
 */
namespace Brimevel.TabSecret.Classification;

using Stations;

/// <summary>
/// Сортировка рецепта по вкладкам: кухня > mod-source > prefab override > skill > тип ItemDrop.ItemType > fallback tab.
/// Результат кешируется (ClassificationCache).
/// </summary>
internal static class RuleEngine
{
        public static string Classify(Recipe recipe, StationKind kind)
        {
            RuleSet rules = RuleSet.Current;

            if (recipe == null || recipe.m_item == null)
            {
                // A missing recipe or item returns the fallback tab without caching it.
                return rules.FallbackTab;
            }

            if (ClassificationCache.TryGet(recipe, kind, out string cachedKey))
            {
                return cachedKey;
            }

            // Mod sources are looked up only at vanilla stations. Cooking takes its key from
            // FoodSorter even when the item is modded.
            string modName = kind == StationKind.Vanilla ? ModSourceResolver.GetModName(recipe.m_item) : null;

            string tabKey;
            if (kind == StationKind.Cooking)
            {
                // рецепты кухни делятся по food-полям через FoodSorter
                tabKey = FoodSorter.Sort(recipe);
            }
            else if (modName != null)
            {
                // An empty name, meaning a mod item whose mod is unknown, goes to the shared mods
                // tab. A known name gets its own key after ModPrefix.
                tabKey = modName.Length == 0 ? TabKeys.Mods : TabKeys.ModPrefix + modName;
            }
            else
            {
                string objectName = recipe.m_item.gameObject.name;
                tabKey = rules.MatchOverride(objectName);
                string itemType = recipe.m_item.m_itemData.m_shared.m_itemType.ToString();
                if (tabKey == null)
                {
                    tabKey = rules.MatchSkill(recipe.m_item.m_itemData.m_shared.m_skillType.ToString(), itemType);
                }

                if (tabKey == null)
                {
                    // Modded stations use their own item-type table, and every other kind that
                    // reaches here uses the vanilla one.
                    if (!(kind == StationKind.Modded ? rules.ModdedTypeToTab : rules.VanillaTypeToTab).TryGetValue(itemType, out tabKey))
                    {
                        tabKey = rules.FallbackTab;
                    }
                }
            }

            ClassificationCache.Set(recipe, kind, tabKey);
            return tabKey;
        }
}
