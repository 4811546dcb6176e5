namespace Brimevel.TabSecret.Classification;

using System.Collections.Generic;
using Persistence;

/// <summary>Новые рецепты: рецепт нов, если SeenRecipeStore считает его предмет новым.</summary>
internal static class NewTabProvider
{
        /// <summary>Рецепт с предметом, которого нет среди просмотренных, и не рецепт только для улучшения.</summary>
        public static bool IsNew(Recipe recipe)
        {
            return recipe != null
                && recipe.m_item != null
                && !recipe.m_noCraftOnlyUpgrade
                && SeenRecipeStore.IsNew(recipe.m_item.gameObject.name);
        }

        /// <summary>Есть ли среди `available` хоть один новый рецепт. O(n).</summary>
        public static bool Any(List<Recipe> available)
        {
            // An empty seen-store means nothing has been recorded yet, and treating every recipe
            // as new then would flag the whole list.
            if (SeenRecipeStore.Count == 0)
            {
                return false; // first enable every recipe would look new
            }

            foreach (Recipe r in available)
            {
                if (IsNew(r))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Новые рецепты из `available` в исходном порядке. O(n).</summary>
        public static List<Recipe> GetNewRecipes(List<Recipe> available)
        {
            List<Recipe> result = new List<Recipe>();
            foreach (Recipe r in available)
            {
                if (IsNew(r))
                {
                    result.Add(r);
                }
            }

            return result;
        }
}
