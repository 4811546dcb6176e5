/*
 * Connects tab and search handling, quantity crafting, repair-all, Alt-click deletion and
 * new-recipe badges to InventoryGui's crafting menu. Three bool prefixes can skip vanilla: Update
 * while the search field has focus and no craft is running, RepairOneItem while RepairAll has
 * handled the press, and OnSelectedItem when AltTrash deleted the stack. QuantityCraft.Restore
 * runs after DoCrafting, after a craft cancel and after Hide. Most hooks catch and log each
 * failure once, but the Update, DoCrafting, cancel, Hide and RepairOneItem hooks and the repair
 * postfix have no try block.
 */
using HarmonyLib;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Features;
using Brimevel.TabSecret.Patches;
using Brimevel.TabSecret.Persistence;
using Brimevel.TabSecret.UI;
using System;

namespace Brimevel.TabSecret.Patches
{
    // крафт-меню: список рецептов, крафт/ремонт/сворачивание (Hide/DoCrafting/
    // OnCraftCancelPressed/SetupCrafting), квантити-крафт, бейджи новых рецептов
    internal static class InventoryGuiPatches
    {
        [HarmonyPatch(typeof(InventoryGui), "SetupCrafting")]
        private static class SetupCraftingPatch
        {
            /// <summary>
            /// If one of these three calls throws, the calls after it are skipped for this open,
            /// but vanilla SetupCrafting still runs.
            /// </summary>
            private static void Prefix(InventoryGui __instance)
            {
                try
                {
                    CraftMenuController.OnOpen(__instance);
                    QuantityCraft.OnMenuToggled();
                    ChestLearning.Stop();
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-setupcrafting", "SetupCrafting prefix failed: " + ex);
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
        private static class UpdateRecipeListPatch
        {
            /// <summary>
            /// Receives the same List instance that vanilla goes on to use, before vanilla reads
            /// it.
            /// </summary>
            private static void Prefix(InventoryGui __instance, System.Collections.Generic.List<Recipe> recipes)
            {
                try
                {
                    CraftMenuController.OnRecipeListBuilding(__instance, recipes);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-updaterecipelist", "UpdateRecipeList prefix failed: " + ex);
                }
            }
        }

        // пока фокус в поиске, vanilla Update пропускается, ввод обрабатывает OnTypingFrame
        [HarmonyPatch(typeof(InventoryGui), "Update")]
        private static class UpdatePatch
        {
            /// <summary>
            /// Returning false skips vanilla Update for this frame, and true lets it run.
            /// </summary>
            private static bool Prefix(InventoryGui __instance)
            {
                if (!InputGuard.IsTyping)
                    return true;
                // идёт крафт — vanilla Update работает как обычно
                if (Core.Reflect.CraftTimer(__instance) >= 0f)
                    return true;
                CraftMenuController.OnTypingFrame();
                return false;
            }
        }

        // квантити-крафт: до и после нажатия кнопки крафта
        [HarmonyPatch(typeof(InventoryGui), "OnCraftPressed")]
        private static class CraftPressedPatch
        {
            private static void Prefix(InventoryGui __instance)
            {
                try
                {
                    // BeforeCraftPressed and AfterCraftPressed run around vanilla OnCraftPressed
                    // in separate try blocks, so one failing does not stop the other.
                    QuantityCraft.BeforeCraftPressed(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-craftpressed-pre", "OnCraftPressed prefix failed: " + ex);
                }
            }

            private static void Postfix(InventoryGui __instance)
            {
                try
                {
                    QuantityCraft.AfterCraftPressed(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-craftpressed-post", "OnCraftPressed postfix failed: " + ex);
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class DoCraftingPatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                // This postfix and the next two all call Restore, so it runs when crafting
                // finishes, when a craft is cancelled and when the menu hides.
                QuantityCraft.Restore(__instance);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "OnCraftCancelPressed")]
        private static class CraftCancelPatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                QuantityCraft.Restore(__instance);
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "Hide")]
        private static class HidePatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                QuantityCraft.Restore(__instance);
                // OnMenuToggled is also called from the SetupCrafting prefix, so it runs both when
                // the menu opens and when it closes.
                QuantityCraft.OnMenuToggled();
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "SetRecipe")]
        private static class SetRecipePatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                try
                {
                    QuantityCraft.OnRecipeSelected(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-setrecipe", "SetRecipe postfix failed: " + ex);
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
        private static class UpdateRecipePatch
        {
            private static void Prefix(InventoryGui __instance)
            {
                try
                {
                    // BeforeUpdateRecipe and AfterUpdateRecipe run around each vanilla
                    // UpdateRecipe call.
                    QuantityCraft.BeforeUpdateRecipe(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-updaterecipe-pre", "UpdateRecipe prefix failed: " + ex);
                }
            }

            private static void Postfix(InventoryGui __instance)
            {
                try
                {
                    QuantityCraft.AfterUpdateRecipe(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-updaterecipe-post", "UpdateRecipe postfix failed: " + ex);
                }
            }
        }

        // Repair all: prefix чинит всё разом и через Handled глушит RepairOneItem;
        // postfix сбрасывает флаг
        [HarmonyPatch(typeof(InventoryGui), "OnRepairPressed")]
        private static class RepairPressedPatch
        {
            private static void Prefix(InventoryGui __instance)
            {
                try
                {
                    // Handled records whether TryRepairAll took over. The RepairOneItem prefix
                    // reads it during vanilla OnRepairPressed, and the postfix clears it. After an
                    // exception the flag stays false, so vanilla repairs one item as usual.
                    RepairAll.Handled = RepairAll.TryRepairAll(__instance);
                }
                catch (Exception ex)
                {
                    RepairAll.Handled = false;
                    ModLog.ErrorOnce("patch-repair", "RepairAll failed, vanilla repair runs: " + ex);
                }
            }

            private static void Postfix()
            {
                // Without this reset, a stale true would make the RepairOneItem prefix skip every
                // later RepairOneItem call.
                RepairAll.Handled = false;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "RepairOneItem")]
        private static class RepairOneItemPatch
        {
            private static bool Prefix()
            {
                // Returning false skips vanilla RepairOneItem.
                return !RepairAll.Handled;
            }
        }

        // быстрое удаление: LeftAlt + клик по стаку убирает его вместо vanilla-обработки
        [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        private static class SelectedItemPatch
        {
            private static bool Prefix(InventoryGrid grid, ItemDrop.ItemData item)
            {
                try
                {
                    // Vanilla OnSelectedItem is skipped only when TryDelete returns true. An
                    // exception lets vanilla handle the click.
                    return !AltTrash.TryDelete(grid, item);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-alttrash", "OnSelectedItem prefix failed: " + ex);
                    return true;
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "AddRecipeToList")]
        private static class AddRecipeToListPatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                try
                {
                    // An empty store means there is nothing to badge, and badges appear only in
                    // the craft tab.
                    if (SeenRecipeStore.Count == 0 || !__instance.InCraftTab())
                        return;
                    Recipe recipe;
                    UnityEngine.GameObject element;
                    // Fetches the recipe and UI element that vanilla AddRecipeToList has just
                    // added; this postfix runs once for each added recipe.
                    if (!Core.Reflect.LastRecipeElement(__instance, out recipe, out element))
                        return;
                    // The prefab name is the key here, the same key PlayerPatches marks as new and
                    // OnSelectedRecipe marks as seen.
                    if (recipe.m_item != null && SeenRecipeStore.IsNew(recipe.m_item.gameObject.name))
                        NewBadgeView.Attach(element);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-addrecipe", "AddRecipeToList postfix failed: " + ex);
                }
            }
        }

        // выбор рецепта снимает с него бейдж "новое"
        [HarmonyPatch(typeof(InventoryGui), "OnSelectedRecipe")]
        private static class SelectedRecipeClickPatch
        {
            private static void Postfix(InventoryGui __instance)
            {
                try
                {
                    if (SeenRecipeStore.Count == 0 || !__instance.InCraftTab())
                        return;
                    ItemDrop.ItemData upgradeItem;
                    Recipe recipe = Core.Reflect.SelectedRecipe(__instance, out upgradeItem);
                    if (recipe == null || recipe.m_item == null)
                        return;
                    string prefab = recipe.m_item.gameObject.name;
                    // Selecting a recipe that is not new changes nothing and saves nothing.
                    if (!SeenRecipeStore.IsNew(prefab))
                        return;
                    SeenRecipeStore.MarkSeen(prefab);
                    // The store is saved right after each recipe is marked seen, before its badge
                    // is removed.
                    SeenRecipeStore.Save(Player.m_localPlayer);
                    NewBadgeView.Remove(Core.Reflect.SelectedElement(__instance));
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-selectedclick", "OnSelectedRecipe postfix failed: " + ex);
                }
            }
        }
    }
}
