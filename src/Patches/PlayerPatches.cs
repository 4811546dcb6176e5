/*
 * Loads the seen-recipe store when the local player spawns, and records recipes and pieces as new
 * when AddKnownRecipe or AddKnownPiece makes them known. Each prefix stores in __state whether to
 * skip: the input is null, the item is already known, or the store is not ready for that player.
 * The postfix marks and saves only when __state is false and the item is known after the vanilla
 * call.
 */
using HarmonyLib;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Persistence;
using System;

namespace Brimevel.TabSecret.Patches
{
    // персистентность базы "видел" и детекция новых рецептов на выучке
    internal static class PlayerPatches
    {
        public const bool Active = true;

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        private static class OnSpawnedPatch
        {
            private static void Postfix(Player __instance)
            {
                try
                {
                    // Other Player instances also spawn; only the local player's store is loaded.
                    if (__instance == Player.m_localPlayer)
                        SeenRecipeStore.Load(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-onspawned", "OnSpawned postfix failed: " + ex);
                }
            }
        }

        // рецепт, который до вызова не был известен, после выучки помечается новым
        [HarmonyPatch(typeof(Player), "AddKnownRecipe")]
        private static class AddKnownRecipePatch
        {
            private static void Prefix(Player __instance, Recipe __0, out bool __state)
            {
                // Defaults to true so that, if the prefix throws, the postfix does nothing.
                __state = true;
                try
                {
                    string token = Token(__0);
                    // Example: a recipe the player already knows gives true and is never marked.
                    // An unknown recipe, once the store is ready, gives false and goes on to the
                    // postfix.
                    __state = token == null || __instance.IsRecipeKnown(token) || !SeenRecipeStore.IsReadyFor(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-addknown-pre", "AddKnownRecipe prefix failed: " + ex);
                }
            }

            private static void Postfix(Player __instance, Recipe __0, bool __state)
            {
                if (__state)
                    return;
                try
                {
                    string token = Token(__0);
                    // Checked again after vanilla runs, so a recipe is marked only if the call
                    // actually made it known.
                    if (token == null || !__instance.IsRecipeKnown(token))
                        return;
                    // Knowledge is checked by the shared name token, but the store keys new
                    // entries by prefab name.
                    SeenRecipeStore.MarkNew(__0.m_item.gameObject.name);
                    SeenRecipeStore.Save(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-addknown-post", "AddKnownRecipe postfix failed: " + ex);
                }
            }

            /// <summary>
            /// Returns the item's shared name, which is the value IsRecipeKnown is queried with;
            /// null when the recipe or its item is missing.
            /// </summary>
            private static string Token(Recipe recipe)
            {
                if (recipe == null || recipe.m_item == null)
                    return null;
                return recipe.m_item.m_itemData.m_shared.m_name;
            }
        }

        [HarmonyPatch(typeof(Player), "AddKnownPiece")]
        private static class AddKnownPiecePatch
        {
            private static void Prefix(Player __instance, Piece __0, out bool __state)
            {
                __state = true;
                try
                {
                    // Pieces are checked with IsRecipeKnown using Piece.m_name.
                    __state = __0 == null || __instance.IsRecipeKnown(__0.m_name) || !SeenRecipeStore.IsReadyFor(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-addpiece-pre", "AddKnownPiece prefix failed: " + ex);
                }
            }

            private static void Postfix(Player __instance, Piece __0, bool __state)
            {
                if (__state)
                    return;
                try
                {
                    // __0 cannot be null here, because a null piece sets __state to true in the
                    // prefix.
                    if (!__instance.IsRecipeKnown(__0.m_name))
                        return;
                    SeenRecipeStore.MarkNewPiece(__0.m_name);
                    SeenRecipeStore.Save(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-addpiece-post", "AddKnownPiece postfix failed: " + ex);
                }
            }
        }
    }
}
