/*
 * Puts a small NEW label on build-menu piece buttons whose piece name is in the store's
 * unseen-piece set, and clears that mark when the button is hovered. Refresh finds the badge as a
 * child by a fixed name, creating it only when it is needed and otherwise just toggling it.
 * OnHover updates and saves the store, then hides the badge at once. Badges are cloned from the
 * HUD's build-selection text, which is looked up once by reflection and cached.
 */
using HarmonyLib;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Lang;
using Brimevel.TabSecret.Persistence;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.Features
{
    /// <summary>
    /// NEW marks on build-menu pieces that are still unseen, and the clearing of
    /// a mark when its piece button is hovered.
    /// </summary>
    internal static class NewPieceBadges
    {
        /// <summary>
        /// Used both to name a new badge and to find it again, so repeated Refresh calls reuse one
        /// child instead of stacking copies.
        /// </summary>
        private const string BadgeName = "TabSecret_NewBadge";
        /// <summary>
        /// Set after the first lookup so a missing field is warned about only once; a null
        /// _buildSelection then keeps badges off for the session.
        /// </summary>
        private static bool _resolved;
        private static FieldInfo _buildSelection;

        /// <summary>
        /// Shows or hides the badge to match the piece's current state.
        /// </summary>
        public static void Refresh(BuildUiPieceButton button)
        {
            if (button == null)
            {
                return;
            }
            Piece piece = button.Piece;
            // An empty piece set hides every badge without a lookup.
            bool show = piece != null
                        && SeenRecipeStore.PieceCount > 0
                        && SeenRecipeStore.IsNewPiece(piece.m_name);
            Transform badge = button.transform.Find(BadgeName);
            if (show)
            {
                if (badge == null)
                {
                    // Creation returns null when the HUD label is unavailable, and then nothing is
                    // shown.
                    badge = CreateBadge(button.gameObject);
                }
                if (badge != null)
                {
                    badge.gameObject.SetActive(true);
                }
            }
            else if (badge != null)
            {
                badge.gameObject.SetActive(false);
            }
        }

        public static void OnHover(BuildUiPieceButton button)
        {
            if (button == null || button.Piece == null || SeenRecipeStore.PieceCount == 0)
            {
                return;
            }
            if (!SeenRecipeStore.IsNewPiece(button.Piece.m_name))
            {
                return;
            }
            SeenRecipeStore.MarkPieceSeen(button.Piece.m_name);
            // Saved straight away; Save writes only when the store was loaded for this same player
            // object.
            SeenRecipeStore.Save(Player.m_localPlayer);
            Transform badge = button.transform.Find(BadgeName);
            if (badge != null)
            {
                badge.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A copy of the HUD's build-selection label, restyled as a small badge in
        /// the button's top-right corner.
        /// </summary>
        private static Transform CreateBadge(GameObject button)
        {
            if (!_resolved)
            {
                _resolved = true;
                _buildSelection = AccessTools.Field(typeof(Hud), "m_buildSelection");
                if (_buildSelection == null)
                {
                    ModLog.Warn("Hud.m_buildSelection not found: new labels in the build menu are disabled");
                }
            }
            if (_buildSelection == null || Hud.instance == null)
            {
                return null;
            }
            TMP_Text source = _buildSelection.GetValue(Hud.instance) as TMP_Text;
            if (source == null)
            {
                return null;
            }
            // Parented without keeping world position, so the anchors set below place it relative
            // to the button.
            GameObject copy = UnityEngine.Object.Instantiate(source.gameObject, button.transform, false);
            copy.name = BadgeName;
            // Children of the copied label are not wanted on the badge.
            for (int i = copy.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(copy.transform.GetChild(i).gameObject);
            }
            TMP_Text label = copy.GetComponent<TMP_Text>();
            label.text = Loc.T(Tokens.UiNewBadge);
            // One fixed size instead of the source's auto-sizing.
            label.enableAutoSizing = false;
            label.fontSize = 10f;
            label.fontStyle = FontStyles.Bold;
            label.color = Color.white;
            label.alignment = TextAlignmentOptions.TopRight;
            label.raycastTarget = false;
            label.overflowMode = TextOverflowModes.Overflow;
            RectTransform rect = label.rectTransform;
            // Anchors and pivot sit at the top-right corner, so (-2, -2) leaves a 2-unit inset
            // from both edges and the 60 by 14 box extends left and down from there.
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            rect.sizeDelta = new Vector2(60f, 14f);
            rect.anchoredPosition = new Vector2(-2f, -2f);
            return copy.transform;
        }
    }
}
