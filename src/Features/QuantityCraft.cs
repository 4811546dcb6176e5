using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Lang;
using Brimevel.TabSecret.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.Features
{
    /// <summary>
    /// Crafts the amount typed into the quantity field in one timed batch: the
    /// amount replaces vanilla's multi-craft amount for one press, the duration is
    /// scaled by <see cref="BatchFactor"/>, and the amount is clamped to what the
    /// player has materials and inventory space for.
    /// </summary>
    internal static class QuantityCraft
    {
        /// <summary>
        /// Example: a 2 s craft times 5 items times 0.9 gives a 9 s batch instead of 10 s.
        /// </summary>
        private const float BatchFactor = 0.9f;   // batch time per item relative to a single craft

        private static bool _active;
        private static Recipe _lastRecipe;
        /// <summary>
        /// Set only when this press changed vanilla's values; the After handler acts only when it
        /// is set.
        /// </summary>
        private static bool _pending;
        /// <summary>
        /// 0 means not yet captured; CaptureVanilla fills it only once.
        /// </summary>
        private static int _origAmount;
        private static float _origDuration;
        private static bool _override;
        private static bool _shiftHeld;
        /// <summary>
        /// The typed value kept aside while AltPlace shows vanilla's amount.
        /// </summary>
        private static int _savedValue = 1;

        /// <summary>
        /// Before the craft button is handled: sets vanilla's multi-craft amount and
        /// duration to the clamped quantity, and tells the player when it was clamped.
        /// </summary>
        public static void BeforeCraftPressed(InventoryGui gui)
        {
            _pending = false;
            // Must come before the override below, so the captured values are vanilla's rather
            // than this mod's.
            CaptureVanilla(gui);
            Restore(gui);                 // a cancelled previous attempt must not stack
            if (!LayoutBuilder.Ok || !Reflect.CanSetMultiCrafting)
            {
                return;
            }
            int wanted = QuantityFieldView.Value;
            if (wanted <= 1)
            {
                return;
            }
            ItemDrop.ItemData variant;
            Recipe recipe = Reflect.SelectedRecipe(gui, out variant);
            Player player = Player.m_localPlayer;
            // Recipes with a variant (upgrade) selected are left to vanilla.
            if (recipe == null || recipe.m_item == null || variant != null || player == null)
            {
                return;
            }
            int max = ClampMax(player, recipe, wanted);
            if (max <= 0)
            {
                return;
            }
            if (max < wanted)
            {
                // The field is lowered to the amount actually used, so the message and the field
                // agree.
                QuantityFieldView.SetValue(max);
                player.Message(MessageHud.MessageType.Center,
                    string.Format(Loc.T(Tokens.MsgCraftClamped), max), 0, null);
            }
            if (max <= 1)
            {
                return;                   // a single craft is the vanilla path, untouched
            }
            gui.m_multiCraftAmount = max;
            // Example: craft duration 3 s and max 4 gives 3*4*0.9 = 10.8 s.
            gui.m_multiCraftDuration = gui.m_craftDuration * max * BatchFactor;
            _active = true;
            _pending = true;
        }

        public static void AfterCraftPressed(InventoryGui gui)
        {
            if (!_pending)
            {
                return;
            }
            _pending = false;
            ItemDrop.ItemData variant;
            Reflect.SelectedRecipe(gui, out variant);
            // A timer of 0 is read as a craft having just started; any other value means the press
            // started nothing.
            if (Reflect.CraftTimer(gui) == 0f && variant == null)
            {
                // A craft was started: run it as a multi-craft.
                Reflect.SetMultiCrafting(gui, true);
                return;
            }
            // No craft was started: put vanilla's values back.
            Restore(gui);
        }

        /// <summary>
        /// Before UpdateRecipe: while the field holds more than one (or the boost key
        /// is held), the selected recipe is shown as a multi-craft of that amount.
        /// </summary>
        public static void BeforeUpdateRecipe(InventoryGui gui)
        {
            _override = false;
            if (!LayoutBuilder.Ok || !Reflect.CanSetTouchMulti || !Reflect.CanSetMultiCrafting)
            {
                return;
            }
            CaptureVanilla(gui);
            // AltPlace and the left stick are read here only to decide whether the override path
            // below is needed.
            bool decrease = ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick");
            if (!_shiftHeld && !decrease && QuantityFieldView.Value <= 1)
            {
                return;                   // everyday path: no reflection at all
            }
            ItemDrop.ItemData variant;
            bool craftable = Reflect.SelectedRecipe(gui, out variant) != null
                             && variant == null && gui.InCraftTab();
            SyncShift(craftable);
            // A timer of 0 or above means a craft is running, so the amount is not changed
            // mid-craft.
            if (!craftable || Reflect.CraftTimer(gui) >= 0f)
            {
                return;
            }
            int wanted = QuantityFieldView.Value;
            if (wanted <= 1)
            {
                return;                   // 1 is the vanilla single press, untouched
            }
            gui.m_multiCraftAmount = wanted;
            Reflect.SetTouchMultiCrafting(gui, true);
            _override = true;
        }

        public static void AfterUpdateRecipe(InventoryGui gui)
        {
            if (!_override)
            {
                return;
            }
            _override = false;
            // Cleared straight after UpdateRecipe, so the touch multi-craft flag lives for that
            // one call only.
            Reflect.SetTouchMultiCrafting(gui, false);
            // With no craft running, vanilla's multi-craft amount is put back.
            if (Reflect.CraftTimer(gui) < 0f && _origAmount > 0)
            {
                gui.m_multiCraftAmount = _origAmount;
            }
            // The craft button keeps its plain vanilla label.
            TMP_Text label = gui.m_craftButton != null
                ? gui.m_craftButton.GetComponentInChildren<TMP_Text>() : null;
            if (label != null)
            {
                label.text = Localization.instance.Localize("$inventory_craftbutton");
            }
        }

        /// <summary>
        /// While AltPlace (or the left stick) is held on a craftable recipe, the field
        /// shows vanilla's multi-craft amount; releasing restores the typed value.
        /// </summary>
        private static void SyncShift(bool craftable)
        {
            bool shift = craftable && (ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick"));
            // While the field has focus the AltPlace swap is skipped, so a held key never
            // overwrites text being typed.
            if (QuantityFieldView.IsFocused)
            {
                return;    // typing owns the display
            }
            if (shift && !_shiftHeld)
            {
                _savedValue = QuantityFieldView.Value;
                QuantityFieldView.SetValue(_origAmount);
                _shiftHeld = true;
            }
            else if (!shift && _shiftHeld)
            {
                QuantityFieldView.SetValue(_savedValue);
                _shiftHeld = false;
            }
        }

        private static void CaptureVanilla(InventoryGui gui)
        {
            // Captured once, so later calls never record this mod's own amount as the original.
            if (_origAmount == 0)
            {
                _origAmount = gui.m_multiCraftAmount;
                _origDuration = gui.m_multiCraftDuration;
            }
        }

        /// <summary>
        /// Selecting a different recipe resets the quantity field.
        /// </summary>
        public static void OnRecipeSelected(InventoryGui gui)
        {
            ItemDrop.ItemData variant;
            Recipe recipe = Reflect.SelectedRecipe(gui, out variant);
            // Reference compare: reselecting the same recipe keeps the typed quantity.
            if (recipe == _lastRecipe)
            {
                return;
            }
            _lastRecipe = recipe;
            QuantityFieldView.Reset();
        }

        public static void OnMenuToggled()
        {
            _lastRecipe = null;
            _shiftHeld = false;
            QuantityFieldView.Reset();
        }

        public static void Restore(InventoryGui gui)
        {
            // Does nothing unless this mod changed the values and originals were captured.
            if (!_active || gui == null || _origAmount == 0)
            {
                return;
            }
            gui.m_multiCraftAmount = _origAmount;
            gui.m_multiCraftDuration = _origDuration;
            _active = false;
        }

        /// <summary>
        /// Largest amount up to wanted that the player has the materials and the
        /// inventory space for; 0 when not even one can be crafted.
        /// </summary>
        public static int ClampMax(Player player, Recipe recipe, int wanted)
        {
            if (!CanCraft(player, recipe, 1))
            {
                return 0;
            }
            // Binary search for the largest affordable n, assuming CanCraft holds for every n up
            // to some limit and fails above it. Example: wanted 10 with enough for 6 tries 6, 8, 7
            // and returns 6.
            int lo = 1, hi = wanted;
            while (lo < hi)
            {
                // Rounding the midpoint up keeps lo = mid from looping forever when hi = lo + 1.
                int mid = (lo + hi + 1) / 2;
                if (CanCraft(player, recipe, mid))
                {
                    lo = mid;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return lo;
        }

        private static bool CanCraft(Player player, Recipe recipe, int n)
        {
            // The cheat or the no-craft-cost world key skips the material check; inventory space
            // is still checked.
            if (!player.NoCostCheat() && !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost)
                && !player.HaveRequirements(recipe, false, 1, n))
            {
                return false;
            }
            int unused;
            ItemDrop.ItemData unusedItem;
            // The output count for n crafts, so space is checked for the whole batch.
            int amount = recipe.GetAmount(1, out unused, out unusedItem, n);
            return player.GetInventory().CanAddItem(recipe.m_item.gameObject, amount);
        }
    }
}
