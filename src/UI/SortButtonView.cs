/*
 * Builds two sort buttons cloned from the inventory window's stack-all or take-all button. One
 * goes under the player's weight readout and, when the container panel exists, another goes under
 * the container weight. Build places each with BelowSign and Make, which strips the clone and
 * draws three bars on it. Clicks go to SortPlayer or SortContainer, which hand the inventory to
 * the sorter and log any exception once per key. The tooltip helpers find the game's tooltip
 * prefab by reflection and cache it, and WeightIconView reuses them; RefreshLanguage rewrites the
 * tooltip text on both buttons.
 */
using HarmonyLib;
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Lang;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// Les boutons de tri placés sous le poids de l'inventaire du joueur et sous celui du conteneur.
    /// </summary>
    internal static class SortButtonView
    {
        /// <summary>
        /// Button size in local units; BelowSign also uses it, scaled, to offset the button from a
        /// panel corner.
        /// </summary>
        internal static readonly Vector2 Size = new Vector2(32f, 26f);
        /// <summary>
        /// Grid height handed to the sorter for the player inventory; WeightIconView passes the
        /// same value.
        /// </summary>
        internal const int PlayerGridRows = 4;

        private static GameObject _player;
        private static GameObject _container;
        /// <summary>
        /// Reflection handle for InventoryGui's m_currentContainer, looked up on the first
        /// container sort and reused after that.
        /// </summary>
        private static System.Reflection.FieldInfo _currentContainer;

        /// <summary>Crée les boutons de tri (une seule fois).</summary>
        public static void Build(InventoryGui gui)
        {
            // _player doubles as the built flag, so later calls return at once; with SortButton
            // off nothing is built.
            if (_player != null || gui == null || !TabSecretSettings.SortButton.Value)
            {
                return;
            }

            // Stack-all is preferred as the template and take-all is the fallback; without either,
            // or without any element used for placement, no button is made.
            var template = gui.m_stackAllButton != null ? gui.m_stackAllButton : gui.m_takeAllButton;
            if (template == null || gui.m_infoPanel == null || gui.m_armor == null || gui.m_weight == null)
            {
                return;
            }

            // Cleared so that a container button is only kept when the container panel checked
            // below exists.
            _container = null;

            // l'écart entre l'armure et le poids sert d'unité pour placer les boutons
            float spacing = Mathf.Abs(gui.m_armor.transform.position.y - gui.m_weight.transform.position.y);

            var playerPosition = BelowSign(gui.m_weight, spacing);

            _player = Make(template, gui.m_infoPanel, playerPosition, "TabSecret_SortPlayer",
                SortPlayer, "$brimevel_tabsecret_ui_sort");

            // The container button is optional; the player button has already been made either
            // way.
            if (gui.m_container != null && gui.m_containerWeight != null)
            {
                var containerPosition = BelowSign(gui.m_containerWeight, spacing);
                _container = Make(template, gui.m_container, containerPosition, "TabSecret_SortContainer",
                    () => SortContainer(gui), "$brimevel_tabsecret_ui_sort");
            }
        }

        /// <summary>
        /// Returns a world position for a button under the label: inside a small enclosing panel it
        /// hugs that panel's bottom-left corner, otherwise it offsets from the label's centre by
        /// fractions of distance.
        /// </summary>
        private static Vector3 BelowSign(TMP_Text label, float distance)
        {
            var center = label.transform.position;
            var panel = label.GetComponentInParent<Image>();
            if (panel != null)
            {
                var corners = new Vector3[4];
                ((RectTransform)panel.transform).GetWorldCorners(corners);
                float w = corners[2].x - corners[0].x;
                float h = corners[2].y - corners[0].y;
                // Only a panel shorter than 0.9 and narrower than 1.3 times distance counts as the
                // label's own box; with distance 40, a panel 30 high and 50 wide passes (30 < 36,
                // 50 < 52), while a larger one falls through to the fallback.
                if (distance > 0f && h < distance * 0.9f && w < distance * 1.3f && h > 0f)
                {
                    var scale = panel.transform.lossyScale;
                    // GetWorldCorners gives bottom-left first and top-right third, so the button's
                    // centre lands half its scaled width right of the left edge and half its
                    // scaled height plus one scaled unit below the bottom.
                    return new Vector3(corners[0].x + Size.x * scale.x * 0.5f,
                        corners[0].y - Size.y * scale.y * 0.5f - scale.y, corners[0].z);
                }
            }

            // Fallback: with distance 40 the centre goes 3.4 left of and 12.4 below the label's
            // centre.
            return new Vector3(center.x - 0.085f * distance, center.y - 0.31f * distance, center.z);
        }

        internal static GameObject Make(Button template, Transform parent, Vector3 worldPosition, string name,
            UnityEngine.Events.UnityAction onClick, string tooltipToken)
        {
            // Passing false keeps the template's local layout under the new parent; the world
            // position is set further down.
            var go = UnityEngine.Object.Instantiate(template.gameObject, parent, false);
            go.name = name;

            // la couleur des barres se prend dans le libellé du bouton original, avant de l'enlever
            var original = go.GetComponentInChildren<TMP_Text>(true);
            // The label colour is read before the children are destroyed, and a fixed colour is
            // used when the template has no text.
            var barColor = original != null ? original.color : new Color(1f, 0.85f, 0.4f, 1f);

            // Every child goes, the original label included, so only the bars added below remain.
            for (int i = go.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(go.transform.GetChild(i).gameObject);
            }

            foreach (var behaviour in go.GetComponents<MonoBehaviour>())
            {
                var typeName = behaviour.GetType().Name;
                // These two components are matched by type name and removed from the clone.
                if (typeName == "UIGamePad" || typeName == "ButtonTextColor")
                {
                    UnityEngine.Object.Destroy(behaviour);
                }
            }

            var button = go.GetComponent<Button>();

            // A fresh event drops the template's own stack-all or take-all action.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(onClick);

            UiUtil.NoNavigation(go);
            AttachTooltip(go, tooltipToken);

            var rect = (RectTransform)go.transform;
            // Centre anchors and pivot make sizeDelta the real size and put the given world
            // position at the button's centre.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Size;
            rect.position = worldPosition;
            go.SetActive(true);

            // Three bars at -6, 0 and +6 on y; raycastTarget is off so clicks reach the button
            // itself.
            for (int bar = -1; bar <= 1; bar++)
            {
                var barObj = new GameObject("Bar", typeof(RectTransform), typeof(Image));
                barObj.transform.SetParent(go.transform, false);
                var barRect = (RectTransform)barObj.transform;
                barRect.anchorMin = new Vector2(0.5f, 0.5f);
                barRect.anchorMax = new Vector2(0.5f, 0.5f);
                barRect.pivot = new Vector2(0.5f, 0.5f);
                barRect.sizeDelta = new Vector2(16f, 2.5f);
                barRect.anchoredPosition = new Vector2(0f, bar * 6f);
                var graphic = barObj.GetComponent<Image>();
                graphic.color = barColor;
                graphic.raycastTarget = false;
            }

            return go;
        }

        // ---- tooltip --------------------------------------------------------

        internal static void AttachTooltip(GameObject go, string token)
        {
            AttachTooltipText(go, Loc.T(token));
        }

        internal static void AttachTooltipText(GameObject go, string text)
        {
            var prefab = FindTooltipPrefab();
            // Without the prefab or the field nothing is attached, and the object simply has no
            // tooltip.
            if (prefab == null || _tooltipField == null)
            {
                return;
            }

            // An existing tooltip is reused, so a second call only replaces its text.
            var tooltip = go.GetComponent<UITooltip>() ?? go.AddComponent<UITooltip>();
            tooltip.m_topic = string.Empty; // sinon le jeu va chercher une clé dans ses localisations
            tooltip.m_text = text;          // déjà localisé par l'appelant

            // The prefab field is private to UITooltip, so it is set by reflection.
            _tooltipField.SetValue(tooltip, prefab);
        }

        public static void RefreshLanguage()
        {
            // Either button may not exist; a null root is skipped.
            foreach (var root in new[] { _player, _container })
            {
                var tip = root != null ? root.GetComponent<UITooltip>() : null;
                if (tip != null)
                {
                    tip.m_text = Loc.T("$brimevel_tabsecret_ui_sort");
                }
            }
        }

        private static GameObject _tooltipPrefabCache;
        private static System.Reflection.FieldInfo _tooltipField;

        private static GameObject FindTooltipPrefab()
        {
            // Only a found prefab is cached; after a failed search, both the scan and the warning
            // repeat on the next call.
            if (_tooltipPrefabCache != null)
            {
                return _tooltipPrefabCache;
            }

            if (_tooltipField == null)
            {
                _tooltipField = AccessTools.Field(typeof(UITooltip), "m_tooltipPrefab");
            }
            if (_tooltipField == null)
            {
                return null;
            }

            // FindObjectsOfTypeAll also returns inactive objects, so any loaded tooltip holding a
            // prefab can supply it; the first one found wins.
            foreach (var tip in Resources.FindObjectsOfTypeAll<UITooltip>())
            {
                if (_tooltipField.GetValue(tip) is GameObject prefab && prefab != null)
                {
                    _tooltipPrefabCache = prefab;
                    return prefab;
                }
            }

            ModLog.Warn("UITooltip prefab not found: mod tooltips will not be shown");
            return null;
        }

        private static void SortPlayer()
        {
            try
            {
                var player = Player.m_localPlayer;
                if (player != null)
                {
                    // Passes 1 instead of 0 when ProtectHotbar is on, together with the player
                    // grid's four rows.
                    Sorting.InventorySorter.Sort(player.GetInventory(),
                        TabSecretSettings.ProtectHotbar.Value ? 1 : 0, PlayerGridRows);
                }
            }
            catch (Exception ex)
            {
                // ErrorOnce keys this message, so a repeated failure is logged only the first
                // time.
                ModLog.ErrorOnce("sort-player", "Sorting the inventory failed: " + ex);
            }
        }

        private static void SortContainer(InventoryGui gui)
        {
            try
            {
                if (_currentContainer == null)
                {
                    _currentContainer = AccessTools.Field(typeof(InventoryGui), "m_currentContainer");
                }
                var container = _currentContainer?.GetValue(gui) as Container;
                // Nothing happens without an open container, or when IsOwner is false for the
                // local client.
                if (container == null || !container.IsOwner())
                {
                    return;
                }

                // Containers get 0 and int.MaxValue in place of the hotbar setting and the
                // player's row count.
                Sorting.InventorySorter.Sort(container.GetInventory(), 0, int.MaxValue);
            }
            catch (Exception ex)
            {
                ModLog.ErrorOnce("sort-container", "Sorting the container failed: " + ex);
            }
        }
    }
}
