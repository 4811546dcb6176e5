using Jotunn.Managers;
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Lang;
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;

namespace Brimevel.TabSecret.Features
{
    /// <summary>
    /// Repairs every worn item the current station can fix, in one go, when the
    /// extra Repair button is pressed: one skill raise for the total repaired
    /// amount, the station's repair effect and one message.
    /// </summary>
    internal static class RepairAll
    {
        /// <summary>
        /// Set by the OnRepairPressed patch while its press repaired everything, so vanilla's
        /// RepairOneItem is skipped.
        /// </summary>
        public static bool Handled;

        private static readonly List<ItemDrop.ItemData> _worn = new List<ItemDrop.ItemData>();
        private static readonly List<ItemDrop.ItemData> _repairable = new List<ItemDrop.ItemData>();

        /// <summary>
        /// True only when something was repaired here; false hands control back.
        /// </summary>
        public static bool TryRepairAll(InventoryGui gui)
        {
            if (!TabSecretSettings.RepairAll.Value)
            {
                return false;
            }
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return false;
            }
            CraftingStation station = player.GetCurrentCraftingStation();
            // With no station, repair is allowed only under the no-cost cheat; a station must also
            // be usable from here.
            if (station == null && !player.NoCostCheat()
                || station != null && !station.CheckUsable(player, false))
            {
                return false;
            }
            // Binds vanilla's private CanRepair to this gui, so the same rules decide which items
            // the station may fix.
            var canRepair = AccessTools.MethodDelegate<Func<ItemDrop.ItemData, bool>>(
                AccessTools.Method(typeof(InventoryGui), "CanRepair"), gui);

            _worn.Clear();
            _repairable.Clear();
            // The results are copied out before durability changes, so repairing never changes the
            // list being walked.
            player.GetInventory().GetWornItems(_worn);
            foreach (ItemDrop.ItemData item in _worn)
            {
                if (canRepair(item))
                {
                    _repairable.Add(item);
                }
            }
            if (_repairable.Count == 0)
            {
                return false;                   // nothing to do
            }

            float skillTotal = 0f;
            foreach (ItemDrop.ItemData item in _repairable)
            {
                // Each item adds its missing share of durability, e.g. 30 of 100 adds 0.7; three
                // such items raise Crafting by 2.1 in one call.
                skillTotal += 1f - item.m_durability / item.GetMaxDurability();
                item.m_durability = item.GetMaxDurability();
            }
            player.RaiseSkill(Skills.SkillType.Crafting, skillTotal);
            if (station != null)
            {
                station.m_repairItemDoneEffects.Create(station.transform.position, Quaternion.identity);
            }
            // A single item uses vanilla's own message; more items use the mod's count message.
            string message = _repairable.Count == 1
                ? Localization.instance.Localize("$msg_repaired", _repairable[0].m_shared.m_name)
                : string.Format(Loc.T(Tokens.MsgRepairedN), _repairable.Count);
            player.Message(MessageHud.MessageType.Center, message);
            return true;
        }
    }
}
