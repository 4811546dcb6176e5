using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.UI;
using UnityEngine;

namespace Brimevel.TabSecret.Features
{
    /// <summary>
    /// Quick delete: while LeftAlt is held, a click on a stack in an inventory grid removes the
    /// stack instead of picking it up.
    /// </summary>
    internal static class AltTrash
    {
        public static bool IsAltHeld()
        {
            return ZInput.GetKey(KeyCode.LeftAlt);
        }

        /// <summary>
        /// True when the clicked stack was removed, so vanilla's handling of the click is skipped.
        /// </summary>
        public static bool TryDelete(InventoryGrid grid, ItemDrop.ItemData item)
        {
            if (!TabSecretSettings.AltTrash.Value || !IsAltHeld() || InputGuard.IsTyping || grid == null || item == null)
            {
                return false;
            }
            Inventory inventory = grid.GetInventory();
            if (inventory == null)
            {
                return false;
            }
            inventory.RemoveItem(item);
            return true;
        }
    }
}
