/*
 * Adds two postfixes to the build menu's piece button: after Setup, NewPieceBadges.Refresh updates
 * the button's badge, and after a pointer enter, NewPieceBadges.OnHover handles the hover. Each
 * catches its own exceptions and logs them once under its own key, so a badge error does not
 * escape either patch.
 */
using HarmonyLib;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Features;
using System;

namespace Brimevel.TabSecret.Patches
{
    // бейджи "новое" в build-меню
    internal static class HudPatches
    {
        public const bool Active = true;

        [HarmonyPatch(typeof(BuildUiPieceButton), "Setup")]
        private static class SetupPatch
        {
            private static void Postfix(BuildUiPieceButton __instance)
            {
                try
                {
                    NewPieceBadges.Refresh(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-piecebutton-setup", "BuildUiPieceButton.Setup postfix failed: " + ex);
                }
            }
        }

        [HarmonyPatch(typeof(BuildUiPieceButton), "OnPointerEnter")]
        private static class PointerEnterPatch
        {
            private static void Postfix(BuildUiPieceButton __instance)
            {
                try
                {
                    // Runs after the vanilla hover handling for the button has finished.
                    NewPieceBadges.OnHover(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-piecebutton-hover", "BuildUiPieceButton.OnPointerEnter postfix failed: " + ex);
                }
            }
        }
    }
}
