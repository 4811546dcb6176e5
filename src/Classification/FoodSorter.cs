/*
 * Chooses a Cooking sub-tab key for a recipe from the food stats of its output item. Anything that
 * is not food goes to Other, and any eitr value wins first. Otherwise the strictly largest of
 * health and stamina decides.
 */
namespace Brimevel.TabSecret.Classification;

/// <summary>
/// Sub-группы для vanilla таба Cooking по food-полям предмета-результата.
/// </summary>
internal static class FoodSorter
{
        /// <summary>Sub-tab для recipe: eitr, health, stamina, other.</summary>
        public static string Sort(Recipe recipe)
        {
            if (!IsFood(recipe))
            {
                return TabKeys.Other;
            }

            ItemDrop.ItemData.SharedData shared = recipe.m_item.m_itemData.m_shared;

            float health = shared.m_food;
            float stamina = shared.m_foodStamina;
            float eitr = shared.m_foodEitr;

            // Eitr is checked before the comparisons, so a dish with health 40, stamina 10 and
            // eitr 5 still lands in Eitr.
            if (eitr > 0f)
            {
                return TabKeys.Eitr;
            }

            if (health > stamina && health > eitr)
            {
                return TabKeys.Health;
            }

            if (stamina > health && stamina > eitr)
            {
                return TabKeys.Stamina;
            }

            // Ties end up here: health 20 and stamina 20 with no eitr fail both strict comparisons
            // and return Other.
            return TabKeys.Other;
        }

        /// <summary>Предмет-результат — еда: тип Consumable + хоть одно из трёх food-полей.</summary>
        public static bool IsFood(Recipe recipe)
        {
            if (recipe == null || recipe.m_item == null)
            {
                return false;
            }

            ItemDrop.ItemData.SharedData shared = recipe.m_item.m_itemData.m_shared;
            return shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable &&
                   (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f);
        }
}
