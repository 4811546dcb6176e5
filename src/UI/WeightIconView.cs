/*
 * Puts an invisible click area over the weight icon in the player's info panel, so that a click
 * sorts the inventory by weight. Build runs once and locates the icon with FindIcon, or else
 * estimates a spot from the armor-to-weight spacing. It then hands a WeightIconButton its click
 * action, camera, icon transform, window and width limit. It also borrows SortButtonView's tooltip
 * helper and copies the stack-all or take-all button's sound. NonDrawingGraphic gives the area a
 * raycast target that draws nothing.
 */
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Lang;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// Zone cliquable invisible posée sur l'icône du poids, pour trier l'inventaire par poids.
    /// L'overlay est enfant de m_infoPanel et placé en dernier dans le panel.
    /// </summary>
    internal static class WeightIconView
    {
        private static GameObject _overlay;

        public static void Build(InventoryGui gui)
        {
            // The overlay doubles as the built flag, and this feature shares the SortButton
            // setting.
            if (_overlay != null || gui == null || !TabSecretSettings.SortButton.Value)
            {
                return;
            }
            if (gui.m_infoPanel == null || gui.m_armor == null || gui.m_weight == null)
            {
                return;
            }

            var weightCenter = gui.m_weight.transform.position;
            float spacing = Mathf.Abs(gui.m_armor.transform.position.y - weightCenter.y);
            var icon = FindIcon(gui);

            Vector3 center;
            Vector2 iconSize;
            // A found icon gives its world centre and size directly from its corners.
            if (icon != null)
            {
                var corners = new Vector3[4];
                ((RectTransform)icon.transform).GetWorldCorners(corners);
                center = (corners[0] + corners[2]) * 0.5f;
                iconSize = new Vector2(corners[2].x - corners[0].x, corners[2].y - corners[0].y);
            }
            else
            {
                // Without an icon the area is estimated: with spacing 50 it is 10 by 10 world
                // units, centred 11 above the weight label.
                center = new Vector3(weightCenter.x, weightCenter.y + 0.22f * spacing, weightCenter.z);
                iconSize = new Vector2(0.2f * spacing, 0.2f * spacing);
            }

            var go = new GameObject("TabSecret_WeightSort",
                typeof(RectTransform), typeof(NonDrawingGraphic), typeof(WeightIconButton));
            go.transform.SetParent(gui.m_infoPanel, false);

            var scale = gui.m_infoPanel.lossyScale;
            var rect = (RectTransform)go.transform;
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // sizeDelta is local, so the world size is divided by the panel's scale and then cut
            // to 70%: a 20-unit-wide icon at scale 0.5 gives 40, then 28.
            rect.sizeDelta = new Vector2(iconSize.x / scale.x, iconSize.y / scale.y) * 0.7f;

            rect.position = center;
            // As the last sibling, the area sits on top of the panel's other graphics for
            // raycasts.
            go.transform.SetAsLastSibling();

            var button = go.GetComponent<WeightIconButton>();
            button.OnClick = SortByWeight;
            var root = gui.m_infoPanel.GetComponentInParent<Canvas>();
            root = root != null ? root.rootCanvas : null;
            // Overlay canvases take a null camera; any other render mode passes the root canvas's
            // world camera.
            button.Camera = root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
            button.Pieces = new System.Collections.Generic.List<Transform>();
            if (icon != null)
            {
                // Pieces stays empty when no icon was found.
                button.Pieces.Add(icon.transform);
            }
            button.Gui = gui;
            // The button gets 0.8 times the spacing as MaxWidth.
            button.MaxWidth = spacing * 0.8f; 
            _overlay = go;

            SortButtonView.AttachTooltip(go, "$brimevel_tabsecret_ui_sort_weight");

            // le son de l'autre bouton, pour que le clic s'entende
            var pattern = gui.m_stackAllButton != null ? gui.m_stackAllButton : gui.m_takeAllButton;
            if (pattern != null)
            {
                // Without either template button, no sound is copied.
                SfxCopier.Copy(pattern.gameObject, go);
            }
        }

        public static void RefreshLanguage()
        {
            var tip = _overlay != null ? _overlay.GetComponent<UITooltip>() : null;
            if (tip != null)
            {
                tip.m_text = Loc.T("$brimevel_tabsecret_ui_sort_weight");
            }
        }

        /// <summary>
        /// L'icône vanille du poids d'encombrement.
        /// </summary>
        private static Image FindIcon(InventoryGui gui)
        {
            // The same spacing measure as in Build, recomputed here.
            var weightCenter = gui.m_weight.transform.position;
            float spacing = Mathf.Abs(gui.m_armor.transform.position.y - weightCenter.y);

            var corners = new Vector3[4];
            Image best = null;
            int bestScore = int.MinValue;
            float bestDistance = float.MaxValue;

            foreach (var image in gui.m_infoPanel.GetComponentsInChildren<Image>(true))
            {
                // This mod's own objects, whose names start with TabSecret, and images without a
                // sprite are ignored.
                if (image == null || image.sprite == null || image.name.StartsWith("TabSecret"))
                {
                    continue;
                }

                ((RectTransform)image.transform).GetWorldCorners(corners);
                var center = (corners[0] + corners[2]) * 0.5f;

                // l'icône est au-dessus du libellé du poids, à moins d'un écart de distance
                if (center.y <= weightCenter.y || center.y - weightCenter.y > spacing * 0.8f)
                {
                    continue;
                }

                var names = (image.name + "|" + image.sprite.name).ToLowerInvariant();
                // Horizontal offset plus height above the label; the vertical part is positive
                // after the check above.
                var distance = Mathf.Abs(center.x - weightCenter.x) + (center.y - weightCenter.y);

                bool skip = false;
                // Any skip word found as a substring of the lowercased image and sprite names
                // excludes the image.
                foreach (var word in _skip)
                {
                    if (names.Contains(word))
                    {
                        skip = true;
                    }
                }
                if (skip)
                {
                    continue;
                }

                // A name containing weight always beats one without it, and within a score the
                // closest image wins; null comes back only when no image passed the filters.
                int score = names.Contains("weight") ? 100 : 0;

                if (score > bestScore || score == bestScore && distance < bestDistance)
                {
                    bestScore = score;
                    bestDistance = distance;
                    best = image;
                }
            }

            return best;
        }

        /// <summary>
        /// Matched as substrings of the lowercased image name and sprite name, joined by a bar.
        /// </summary>
        private static readonly string[] _skip =
            { "outline", "frame", "border", "glow", "shadow", "bkg", "background", "darken", "button", "panel",
              "highlight", "selected", "armor", "shield" };

        private static void SortByWeight()
        {
            try
            {
                var player = Player.m_localPlayer;
                if (player != null)
                {
                    // Same hotbar setting and row count as the sort button's player sort.
                    Sorting.InventorySorter.SortByWeight(player.GetInventory(),
                        TabSecretSettings.ProtectHotbar.Value ? 1 : 0, SortButtonView.PlayerGridRows);
                }
            }
            catch (Exception ex)
            {
                ModLog.ErrorOnce("sort-weight", "Sorting by weight failed: " + ex);
            }
        }
    }

    /// <summary>
    /// Graphic qui ne dessine rien : la zone reçoit les clics sans rien afficher.
    /// </summary>
    internal sealed class NonDrawingGraphic : Graphic
    {
        /// <summary>
        /// Both dirty hooks are emptied so the graphic never schedules a material or mesh rebuild.
        /// </summary>
        public override void SetMaterialDirty()
        {
        }
        public override void SetVerticesDirty()
        {
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // No vertices are produced, while the Graphic still takes raycasts over its rect.
            vh.Clear();
        }
    }
}
