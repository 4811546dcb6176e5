/*
 * Adds a postfix to the player controller's input check that reports no input while InputGuard
 * says a tab-menu field is being typed into, so the character does not move on those keys.
 */
using HarmonyLib;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.UI;
using System.Reflection;

namespace Brimevel.TabSecret.Patches
{
    /// <summary>
    /// Keeps the character still while a tab-menu field has focus.
    /// </summary>
    internal static class PlayerControllerPatches
    {
        public static void Apply(Harmony harmony)
        {
            MethodInfo target = AccessTools.Method(typeof(PlayerController), "TakeInput");
            // Without the method the mod keeps running, only without this gate.
            if (target == null)
            {
                ModLog.Warn("PlayerController.TakeInput not found: movement while typing is NOT blocked");
                return;
            }
            MethodInfo postfix = AccessTools.Method(typeof(PlayerControllerPatches), nameof(TakeInputPostfix));
            harmony.Patch(target, postfix: new HarmonyMethod(postfix));
            ModLog.Info("PlayerController.TakeInput patched (input gate while typing)");
        }

        private static void TakeInputPostfix(ref bool __result)
        {
            // A true result is only ever turned false; a false result is left alone.
            if (__result && InputGuard.IsTyping)
            {
                __result = false;
            }
        }
    }
}
