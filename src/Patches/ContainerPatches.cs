/*
 * After a container's open response arrives and the open was granted, passes the container to
 * ChestLearning.OnContainerOpened. Any failure is logged once under a fixed key, so an exception
 * does not leave the patch.
 */
using HarmonyLib;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Features;
using System;

namespace Brimevel.TabSecret.Patches
{
    internal static class ContainerPatches
    {
        public const bool Active = true;

        [HarmonyPatch(typeof(Container), "RPC_OpenResponse")]
        private static class OpenResponsePatch
        {
            private static void Postfix(Container __instance, bool __1)
            {
                // __1 is RPC_OpenResponse's second argument, bound by position; when it is false,
                // nothing is learned.
                if (!__1)
                    return;
                try
                {
                    ChestLearning.OnContainerOpened(__instance);
                }
                catch (Exception ex)
                {
                    ModLog.ErrorOnce("patch-chest-open", "ChestLearning open failed: " + ex);
                }
            }
        }
    }
}
