/*
 * Before ObjectDB.CopyOtherDB runs, records the source database's items as the vanilla baseline,
 * but only while VanillaSnapshot.ItemsCaptured is false. After every copy, clears the station,
 * classification, mod source and chest caches.
 */
using HarmonyLib;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Features;
using Brimevel.TabSecret.Stations;
using System;

namespace Brimevel.TabSecret.Patches
{
    // снимок родной ObjectDB до CopyOtherDB — чистый baseline ванильных предметов
    internal static class ObjectDbPatches
    {
        public const bool Active = true;

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class CopyOtherDbPatch
        {
            /// <summary>
            /// Priority.First places this prefix ahead of other Harmony prefixes on CopyOtherDB.
            /// </summary>
            [HarmonyPriority(Priority.First)]
            private static void Prefix(ObjectDB other)
            {
                try
                {
                    if (VanillaSnapshot.ItemsCaptured)
                        return;
                    VanillaSnapshot.CaptureItems(other);
                    ModLog.Info("Vanilla item snapshot captured: " + VanillaSnapshot.VanillaItemCount + " items");
                }
                catch (Exception ex)
                {
                    ModLog.Error("CopyOtherDB prefix: " + ex.Message);
                }
            }

            /// <summary>
            /// Runs after every copy, even when the snapshot was taken earlier, and has no try
            /// block.
            /// </summary>
            private static void Postfix()
            {
                StationResolver.ClearCache();
                ClassificationCache.Clear();
                ModSourceResolver.ClearCache();
                ChestLearning.ClearCache();
            }
        }
    }
}
