using UnityEngine;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// Whether a text field has the input focus, so shortcuts can step aside while typing into
    /// search or quantity.
    /// </summary>
    internal static class InputGuard
    {
        /// <summary>True while the player is typing into a text field.</summary>
        public static bool IsTyping
        {
            // Evaluated on every read; this class keeps no state of its own.
            get { return SearchFieldView.IsFocused || QuantityFieldView.IsFocused; }
        }
    }
}
