using System.Collections.Generic;
using UnityEngine;

namespace Brimevel.TabSecret.Stations
{
    /// <summary>
    /// Prefab names recorded at capture time. Until a capture succeeds, every name counts as
    /// vanilla.
    /// </summary>
    internal static class VanillaSnapshot
    {
        private static readonly HashSet<string> _vanillaItems = new HashSet<string>();
        private static readonly HashSet<string> _vanillaStations = new HashSet<string>();

        public static int VanillaItemCount { get { return _vanillaItems.Count; } }
        public static int VanillaStationCount { get { return _vanillaStations.Count; } }
        public static bool ItemsCaptured { get; private set; }
        public static bool StationsCaptured { get; private set; }

        public static void CaptureItems(ObjectDB other)
        {
            if (other == null || other.m_items == null) return;
            // Clearing happens only after the null check, so a null argument keeps the previous
            // snapshot and its flag.
            _vanillaItems.Clear();
            foreach (GameObject go in other.m_items)
                if (go != null) _vanillaItems.Add(go.name);
            ItemsCaptured = true;
        }

        public static void CaptureStations(List<GameObject> prefabs)
        {
            if (prefabs == null) return;
            _vanillaStations.Clear();
            foreach (GameObject go in prefabs)
                if (go != null && go.GetComponent<CraftingStation>() != null) _vanillaStations.Add(go.name);
            StationsCaptured = true;
        }

        // Ref. ADR J6 : Vanilla = prefab présent dans le snapshot.
        // Sans snapshot, tout item est Vanilla.
        public static bool IsVanillaItem(string prefabName)
        {
            return !ItemsCaptured || _vanillaItems.Contains(prefabName);
        }

        public static bool IsVanillaStation(string prefabName)
        {
            return !StationsCaptured || _vanillaStations.Contains(prefabName);
        }
    }
}
