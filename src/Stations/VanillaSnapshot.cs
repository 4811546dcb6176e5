using Jotunn.Managers;
using Brimevel.TabSecret.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brimevel.TabSecret.Stations
{
    /// <summary>
    /// Prefab names of items and crafting stations captured before mods add
    /// theirs. Until a list is captured, every name counts as vanilla.
    /// </summary>
    internal static class VanillaSnapshot
    {
        /// <summary>
        /// Filled by the Capture methods; a later capture replaces the earlier list instead of
        /// merging with it.
        /// </summary>
        private static readonly HashSet<string> _vanillaItems = new HashSet<string>();
        private static readonly HashSet<string> _vanillaStations = new HashSet<string>();

        public static bool ItemsCaptured { get; private set; }
        public static bool StationsCaptured { get; private set; }
        public static int VanillaItemCount => _vanillaItems.Count;
        public static int VanillaStationCount => _vanillaStations.Count;

        public static void CaptureItems(ObjectDB other)
        {
            // A null database or item list keeps the previous capture and its flag unchanged.
            if (other == null || other.m_items == null)
            {
                return;
            }
            _vanillaItems.Clear();
            foreach (GameObject go in other.m_items)
            {
                if (go != null)
                {
                    _vanillaItems.Add(go.name);
                }
            }
            // Set only after the list is complete, so a name is never judged non-vanilla against a
            // half-filled set.
            ItemsCaptured = true;
        }

        /// <summary>
        /// Every prefab in the list that carries a <see cref="CraftingStation"/>.
        /// </summary>
        public static void CaptureStations(List<GameObject> prefabs)
        {
            // A null list leaves the previous capture and flag as they were.
            if (prefabs == null)
            {
                return;
            }
            // Prefabs without a CraftingStation component are skipped, so pieces and other prefabs
            // in the same list are not counted as stations.
            _vanillaStations.Clear();
            foreach (GameObject go in prefabs)
            {
                if (go != null && go.GetComponent<CraftingStation>() != null)
                {
                    _vanillaStations.Add(go.name);
                }
            }
            StationsCaptured = true;
        }

        // Vanilla = prefab présent dans le snapshot.
        // Sans snapshot, tout item est Vanilla.
        public static bool IsVanillaItem(string prefabName)
        {
            // Before capture every name answers true, so nothing is treated as modded on too
            // little information.
            return !ItemsCaptured || _vanillaItems.Contains(prefabName);
        }

        public static bool IsVanillaStation(string prefabName)
        {
            return !StationsCaptured || _vanillaStations.Contains(prefabName);
        }
    }
}
