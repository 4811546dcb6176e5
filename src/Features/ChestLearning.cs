using Jotunn.Managers;
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.UI;
using System;
using System.Collections.Generic;

namespace Brimevel.TabSecret.Features
{
    /// <summary>
    /// Opening a storage box counts its materials as "known" in the NEW tab, so
    /// something brought from another player's base stops being flagged.
    /// </summary>
    /// <remarks>
    /// The opened container's inventory is watched until the next open or
    /// <see cref="Stop"/>, so items moved in later are learned as well.
    /// </remarks>
    internal static class ChestLearning
    {
        /// <summary>
        /// Reused across scans to skip repeated stacks of the same item within one pass.
        /// </summary>
        private static readonly HashSet<string> _names = new HashSet<string>();
        private static Inventory _watched;

        public static void OnContainerOpened(Container container)
        {
            // The previous inventory is always unhooked first, so at most one inventory is watched
            // at a time, even when this open is rejected.
            Stop();
            if (container == null || !TabSecretSettings.ChestLearning.Value)
            {
                return;
            }
            Inventory inventory = container.GetInventory();
            if (inventory == null)
            {
                return;
            }
            _watched = inventory;
            // The handler stays attached until Stop or the next open; without Stop it keeps
            // running after the chest is closed.
            _watched.m_onChanged += OnChanged;
            Scan(inventory);
        }

        public static void Stop()
        {
            if (_watched != null)
            {
                _watched.m_onChanged -= OnChanged;
            }
            _watched = null;
        }

        public static void ClearCache()
        {
            // The item database changed: names from the previous one are dropped.
            _names.Clear();
        }

        private static void OnChanged()
        {
            try
            {
                // The setting is checked again on every change, so turning it off stops learning
                // without an unhook.
                if (_watched != null && TabSecretSettings.ChestLearning.Value)
                {
                    Scan(_watched);
                }
            }
            catch (Exception ex)
            {
                // Logged once under a fixed key, so a repeating failure does not flood the log on
                // each inventory change.
                ModLog.ErrorOnce("chest-scan", "ChestLearning scan failed: " + ex);
            }
        }

        private static void Scan(Inventory inventory)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            bool changed = false;
            _names.Clear();
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item == null || item.m_shared == null)
                {
                    continue;
                }
                string name = item.m_shared.m_name;
                // Keyed by the shared display name, so several stacks of one material cost only
                // one known-material check.
                if (!_names.Add(name))
                {
                    continue;
                }
                if (!player.IsKnownMaterial(name))
                {
                    player.AddKnownItem(item);
                    changed = true;
                }
            }
            // A rebuild is requested only when a new material was added, not on every inventory
            // change.
            if (changed)
            {
                CraftMenuController.RequestRebuild();
            }
        }
    }
}
