/*
 * Before ZNetScene.Awake runs, at first Harmony priority, records the scene's prefab list as the
 * vanilla station baseline, but only while VanillaSnapshot.StationsCaptured is false. Failures log
 * only the message, and vanilla Awake still runs.
 */
using HarmonyLib;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Stations;
using System;

namespace Brimevel.TabSecret.Patches
{
    internal static class ZNetScenePatches
    {
        public const bool Active = true;

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class AwakePatch
        {
            [HarmonyPriority(Priority.First)]
            private static void Prefix(ZNetScene __instance)
            {
                try
                {
                    if (VanillaSnapshot.StationsCaptured)
                        return;
                    // The snapshot is taken once; later Awake calls return early above.
                    VanillaSnapshot.CaptureStations(__instance.m_prefabs);
                    ModLog.Info("Vanilla station snapshot captured: " + VanillaSnapshot.VanillaStationCount + " stations");
                }
                catch (Exception ex)
                {
                    ModLog.Error("ZNetScene.Awake prefix: " + ex.Message);
                }
            }
        }
    }
}
