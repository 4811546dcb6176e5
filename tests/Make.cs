/*
 * Builds the game objects the tests need: items with chosen shared data, crafting stations,
 * recipes, an ObjectDB and inventory stacks. Item names get "$item_" and station names "$piece_"
 * in front of the lowercased prefab name, so tests can predict the tokens.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brimevel.TabSecret.Tests
{
    /// <summary>Game objects for the rule tests, built from the game stand-in's classes.</summary>
    internal static class Make
    {
        /// <summary>
        /// The defaults give a single-stack item of weight 1 with no skill and no food values;
        /// tests pass only the fields their case depends on.
        /// </summary>
        public static ItemDrop Item(string prefab, ItemDrop.ItemData.ItemType type, Skills.SkillType skill = Skills.SkillType.None,
            float food = 0f, float stamina = 0f, float eitr = 0f, int maxStack = 1, float weight = 1f)
        {
            ItemDrop drop = new GameObject(prefab).AddComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData s = drop.m_itemData.m_shared;
            s.m_name = "$item_" + prefab.ToLowerInvariant();
            s.m_itemType = type;
            s.m_skillType = skill;
            s.m_food = food;
            s.m_foodStamina = stamina;
            s.m_foodEitr = eitr;
            s.m_maxStackSize = maxStack;
            s.m_weight = weight;
            return drop;
        }

        /// <summary>
        /// Stations default to the Crafting skill unless a test asks for another.
        /// </summary>
        public static CraftingStation Station(string prefab, Skills.SkillType skill = Skills.SkillType.Crafting)
        {
            CraftingStation station = new GameObject(prefab).AddComponent<CraftingStation>();
            station.m_name = "$piece_" + prefab.ToLowerInvariant();
            station.m_craftingSkill = skill;
            return station;
        }

        /// <summary>
        /// Each (res, n) pair becomes one requirement of amount n. With no pairs the recipe gets an
        /// empty resource array rather than null, and a null station leaves m_craftingStation null.
        /// </summary>
        public static Recipe Recipe(ItemDrop item, CraftingStation station = null, params (ItemDrop res, int n)[] resources)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = item;
            recipe.m_craftingStation = station;
            var list = new List<Piece.Requirement>();
            foreach (var (res, n) in resources)
                list.Add(new Piece.Requirement { m_resItem = res, m_amount = n });
            recipe.m_resources = list.ToArray();
            return recipe;
        }

        /// <summary>A fresh ObjectDB.instance holding these recipes and their items.</summary>
        public static ObjectDB Db(params Recipe[] recipes)
        {
            // Each recipe's item GameObject is added to m_items beside the recipe, so a prefab
            // lookup finds every recipe item.
            ObjectDB db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            foreach (Recipe r in recipes)
            {
                db.m_recipes.Add(r);
                db.m_items.Add(r.m_item.gameObject);
            }
            return db;
        }

        /// <summary>An item stack at a grid cell, added straight to the inventory's list.</summary>
        public static ItemDrop.ItemData Stack(Inventory inventory, ItemDrop prefab, int x, int y, int stack = 1)
        {
            // The stack is a clone of the prefab's item data with its own count and cell, and
            // m_dropPrefab links it back so tests can read the prefab name.
            ItemDrop.ItemData item = prefab.m_itemData.Clone();
            item.m_stack = stack;
            item.m_gridPos = new Vector2i(x, y);
            item.m_dropPrefab = prefab.gameObject;
            // Adding straight to the list skips the inventory's own add logic: nothing merges and
            // no free cell is searched, so tests choose every position.
            inventory.GetAllItems().Add(item);
            return item;
        }
    }
}
