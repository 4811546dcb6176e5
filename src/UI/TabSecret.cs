using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Features;
using Brimevel.TabSecret.UI;
using System;
using System.Collections.Generic;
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
        internal static readonly Vector2 Size = new Vector2(32f, 26f);
        internal const int PlayerGridRows = 4;

        private static GameObject _player;
        private static GameObject _container;
        private static System.Reflection.FieldInfo _currentContainer;

        /// <summary>Crée les boutons de tri (une seule fois).</summary>
        public static void Build(InventoryGui gui)
        {
            // Built once, since a non-null _player stops a second build. With the setting off
            // nothing is built.
            if (_player != null || gui == null || !TabSecretSettings.SortButton.Value)
            {
                return;
            }

            var template = gui.m_stackAllButton != null ? gui.m_stackAllButton : gui.m_takeAllButton;
            if (template == null || gui.m_infoPanel == null || gui.m_armor == null || gui.m_weight == null)
            {
                return;
            }

            // This stays null if the container branch below does not run.
            _container = null;

            // l'écart entre l'armure et le poids sert d'unité pour placer les boutons
            float spacing = Mathf.Abs(gui.m_armor.transform.position.y - gui.m_weight.transform.position.y);

            var playerPosition = BelowSign(gui.m_weight, spacing);

            _player = Make(template, gui.m_infoPanel, playerPosition, "TabSecret_SortPlayer",
                SortPlayer, "$brimevel_tabsecret_ui_sort");

            if (gui.m_container != null && gui.m_containerWeight != null)
            {
                var containerPosition = BelowSign(gui.m_containerWeight, spacing);
                _container = Make(template, gui.m_container, containerPosition, "TabSecret_SortContainer",
                    () => SortContainer(gui), "$brimevel_tabsecret_ui_sort");
            }
        }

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
                // The panel is used only when it is small next to the armor-to-weight spacing.
                // With spacing 40 it must be under 36 high and under 52 wide, so a larger
                // background panel is not taken for the sign.
                if (distance > 0f && h < distance * 0.9f && w < distance * 1.3f && h > 0f)
                {
                    var scale = panel.transform.lossyScale;
                    // The button goes under the panel's bottom-left corner. It is shifted by half
                    // the button size so its edge lines up, and it drops one more scaled unit as a
                    // gap.
                    return new Vector3(corners[0].x + Size.x * scale.x * 0.5f,
                        corners[0].y - Size.y * scale.y * 0.5f - scale.y, corners[0].z);
                }
            }

            // Without a fitting panel the position is a fraction of the spacing. With spacing 40
            // that is 3.4 to the left and 12.4 below the label centre.
            return new Vector3(center.x - 0.085f * distance, center.y - 0.31f * distance, center.z);
        }

        internal static GameObject Make(Button template, Transform parent, Vector3 worldPosition, string name,
            UnityEngine.Events.UnityAction onClick, string tooltipToken)
        {
            var go = UnityEngine.Object.Instantiate(template.gameObject, parent, false);
            go.name = name;

            // la couleur des barres se prend dans le libellé du bouton original, avant de l'enlever
            var original = go.GetComponentInChildren<TMP_Text>(true);
            var barColor = original != null ? original.color : new Color(1f, 0.85f, 0.4f, 1f);

            for (int i = go.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(go.transform.GetChild(i).gameObject);
            }

            foreach (var behaviour in go.GetComponents<MonoBehaviour>())
            {
                var typeName = behaviour.GetType().Name;
                // Behaviours are matched by type name.
                if (typeName == "UIGamePad" || typeName == "ButtonTextColor")
                {
                    UnityEngine.Object.Destroy(behaviour);
                }
            }

            var button = go.GetComponent<Button>();

            // A fresh event drops the listeners cloned from the template, so the copy does not
            // also run the original button's action.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(onClick);

            UiUtil.NoNavigation(go);
            AttachTooltip(go, tooltipToken);

            var rect = (RectTransform)go.transform;
            // The size is set before the world position so the centred pivot lands on
            // worldPosition.
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Size;
            rect.position = worldPosition;
            go.SetActive(true);

            // Three bars, 16 by 2.5, at y -6, 0 and +6. They ignore raycasts so clicks reach the
            // button.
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
            AttachTooltipText(go, global::Brimevel.TabSecret.Lang.Loc.T(token));
        }

        internal static void AttachTooltipText(GameObject go, string text)
        {
            var prefab = FindTooltipPrefab();
            // _tooltipField is only filled inside FindTooltipPrefab, so the prefab lookup has to
            // run before this check.
            if (prefab == null || _tooltipField == null)
            {
                return;
            }

            // An existing tooltip is reused rather than stacked.
            var tooltip = go.GetComponent<UITooltip>() ?? go.AddComponent<UITooltip>();
            tooltip.m_topic = string.Empty; // sinon le jeu va chercher une clé dans ses localisations
            tooltip.m_text = text;          // déjà localisé par l'appelant

            _tooltipField.SetValue(tooltip, prefab);
        }

        public static void RefreshLanguage()
        {
            foreach (var root in new[] { _player, _container })
            {
                var tip = root != null ? root.GetComponent<UITooltip>() : null;
                if (tip != null)
                {
                    tip.m_text = global::Brimevel.TabSecret.Lang.Loc.T("$brimevel_tabsecret_ui_sort");
                }
            }
        }

        private static GameObject _tooltipPrefabCache;
        private static System.Reflection.FieldInfo _tooltipField;

        private static GameObject FindTooltipPrefab()
        {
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

            // FindObjectsOfTypeAll also sees inactive objects. The first tooltip with a prefab set
            // is cached.
            foreach (var tip in Resources.FindObjectsOfTypeAll<UITooltip>())
            {
                if (_tooltipField.GetValue(tip) is GameObject prefab && prefab != null)
                {
                    _tooltipPrefabCache = prefab;
                    return prefab;
                }
            }

            // Nothing is cached on failure, so every later call searches again and warns again.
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
                    // With ProtectHotbar on, one row is skipped. Sorting covers the 4 player rows.
                    Sorting.InventorySorter.Sort(player.GetInventory(),
                        TabSecretSettings.ProtectHotbar.Value ? 1 : 0, PlayerGridRows);
                }
            }
            catch (Exception ex)
            {
                ModLog.ErrorOnce("sort-player", "Sorting the inventory failed: " + ex);
            }
        }

        private static void SortContainer(InventoryGui gui)
        {
            try
            {
                // The field is looked up once and then reused.
                if (_currentContainer == null)
                {
                    _currentContainer = AccessTools.Field(typeof(InventoryGui), "m_currentContainer");
                }
                var container = _currentContainer?.GetValue(gui) as Container;
                // Only a container this client owns is sorted. Without a current container nothing
                // happens.
                if (container == null || !container.IsOwner())
                {
                    return;
                }

                // No protected rows and no row limit for containers.
                Sorting.InventorySorter.Sort(container.GetInventory(), 0, int.MaxValue);
            }
            catch (Exception ex)
            {
                ModLog.ErrorOnce("sort-container", "Sorting the container failed: " + ex);
            }
        }
    }

    /// <summary>
    /// L'icône de corbeille qui suit le pointeur tant que la touche de suppression rapide est maintenue.
    /// </summary>
    internal static class TrashCursor
    {
        private const float Size = 14f;
        private const float OffsetY = 22f;  // décalage sous le pointeur

        private static GameObject _go;
        private static Image _image;

        public static void Tick(InventoryGui gui)
        {
            bool active = gui != null
                && TabSecretSettings.AltTrash.Value
                && InventoryGui.IsVisible() && !InputGuard.IsTyping
                && AltTrash.IsAltHeld();

            if (!active)
            {
                // Every frame while inactive, the icon is hidden without being destroyed.
                if (_go != null && _go.activeSelf)
                {
                    _go.SetActive(false);
                }
                return;
            }

            // le jeu reconstruit l'interface : on reconstruit l'icône avec
            if (_go == null || _go.transform.parent != gui.transform)
            {
                Build(gui);
            }
            if (_go == null)
            {
                return;
            }

            if (!_go.activeSelf)
            {
                _go.SetActive(true);
            }
            if (_image.sprite == null)
            {
                _image.sprite = TrashIcons.Get();
            }

            // toujours le dernier enfant, pour être dessiné par-dessus le reste
            var canvas = _go.transform.parent;
            // The icon is moved only when needed, so the hierarchy is not changed every frame.
            if (_go.transform.GetSiblingIndex() != canvas.childCount - 1)
            {
                _go.transform.SetAsLastSibling();
            }

            // centré horizontalement, juste sous le pointeur
            float scale = _go.transform.lossyScale.x;
            var pointer = ZInput.pointerPosition;
            _go.transform.position = new Vector3(pointer.x, pointer.y - OffsetY * scale, 0f);
        }

        private static void Build(InventoryGui gui)
        {
            if (_go != null)
            {
                UnityEngine.Object.Destroy(_go);
            }

            _go = new GameObject("TabSecret_TrashCursor", typeof(RectTransform), typeof(Image));
            _go.transform.SetParent(gui.transform, false);

            var rect = (RectTransform)_go.transform;
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 1f);   // l'ancre est le haut de l'icône, qu'on place sous le pointeur
            rect.sizeDelta = new Vector2(Size, Size);

            _image = _go.GetComponent<Image>();
            _image.preserveAspect = true;
            _image.raycastTarget = false;
            _image.sprite = TrashIcons.Get();

            // It starts hidden. Tick shows it on the same pass.
            _go.SetActive(false);
        }
    }

    internal static class TrashIcons
    {
        private static Sprite _icon;

        public static Sprite Get()
        {
            // The result is cached even when it is the fallback, so resources are searched only
            // once.
            return _icon ?? (_icon = Load("trash.png", new Color(0.93f, 0.85f, 0.7f)));
        }

        private static Sprite Load(string suffix, Color fallbackColor)
        {
            try
            {
                var assembly = typeof(TrashIcons).Assembly;
                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    // Matched by suffix, since manifest names carry a namespace prefix. The first
                    // matching resource that decodes is used.
                    if (!resource.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    using (var stream = assembly.GetManifestResourceStream(resource))
                    using (var memory = new System.IO.MemoryStream())
                    {
                        stream.CopyTo(memory);
                        // The 2x2 size is only a placeholder, because LoadImage replaces the
                        // texture size.
                        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (LoadPng(texture, memory.ToArray()))
                        {
                            texture.filterMode = FilterMode.Bilinear;
                            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                                new Vector2(0.5f, 0.5f), 100f);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // une ressource manquante n'est pas grave : on dessine l'icône de secours
            }

            return Fallback(fallbackColor);
        }

        /// <summary>ImageConversionModule n'est pas référencé : appel par réflexion.</summary>
        private static bool LoadPng(Texture2D texture, byte[] bytes)
        {
            // If the module type or method cannot be found, this returns false and the caller
            // falls back to the drawn icon.
            var imageConversion = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
            var loadImage = imageConversion?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
            return loadImage != null && (bool)loadImage.Invoke(null, new object[] { texture, bytes });
        }

        /// <summary>Icône 32x32 de secours pour quand le PNG manque.</summary>
        private static Sprite Fallback(Color color)
        {
            var px = new Color32[32 * 32];
            var c = (Color32)color;

            for (int x = 0; x < 32; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    bool handle = x >= 23 && x <= 25 && y >= 5 && y <= 26;
                    bool clamp = x >= 26 && x <= 28 && y >= 12 && y <= 19;
                    // The head widens as x grows. At x=3 it spans y 8..23, and at x=22 dome is
                    // 2.28, so it spans about y 6..25.
                    float dome = (x - 3) * 0.12f;
                    bool head = x >= 3 && x <= 22 && y >= 8f - dome && y <= 23f + dome;
                    // Rows y=13 and y=18 are cut out of the head between x 6 and 19, which leaves
                    // two empty lines across it.
                    bool notch = head && (y == 13 || y == 18) && x >= 6 && x <= 19;
                    if ((handle || clamp || head) && !notch)
                    {
                        // SetPixels32 reads the array row by row from the bottom, so index x*32+y
                        // puts the loop's x on the vertical axis and y on the horizontal one.
                        // Pixels never set keep the default Color32, which is fully transparent.
                        px[x * 32 + y] = c;
                    }
                }
            }

            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            texture.SetPixels32(px);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    /// <summary>
    /// Zone cliquable invisible posée sur l'icône du poids, pour trier l'inventaire par poids.
    /// L'overlay est enfant de m_infoPanel et placé en dernier dans le panel.
    /// </summary>
    internal static class WeightIconView
    {
        private static GameObject _overlay;

        public static void Build(InventoryGui gui)
        {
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
            if (icon != null)
            {
                var corners = new Vector3[4];
                ((RectTransform)icon.transform).GetWorldCorners(corners);
                // Corners 0 and 2 are bottom-left and top-right, so their midpoint is the icon
                // centre.
                center = (corners[0] + corners[2]) * 0.5f;
                iconSize = new Vector2(corners[2].x - corners[0].x, corners[2].y - corners[0].y);
            }
            else
            {
                // Without a found icon, the area is guessed from the spacing. With spacing 40 it
                // sits 8.8 above the label and measures 8 by 8.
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
            // The icon's world size is turned into local units by dividing by the panel scale,
            // then cut to 70%. A 20-wide icon at scale 0.5 gives 40 local, then 28.
            rect.sizeDelta = new Vector2(iconSize.x / scale.x, iconSize.y / scale.y) * 0.7f;

            rect.position = center;
            // As the last child it sits over the icon and receives the clicks first.
            go.transform.SetAsLastSibling();

            var button = go.GetComponent<WeightIconButton>();
            button.OnClick = SortByWeight;
            var root = gui.m_infoPanel.GetComponentInParent<Canvas>();
            root = root != null ? root.rootCanvas : null;
            // Camera stays null for an overlay canvas, where screen points need no camera. Other
            // render modes use the root canvas camera.
            button.Camera = root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
            button.Pieces = new System.Collections.Generic.List<Transform>();
            if (icon != null)
            {
                button.Pieces.Add(icon.transform);
            }
            button.Gui = gui;
            button.MaxWidth = spacing * 0.8f; 
            _overlay = go;

            SortButtonView.AttachTooltip(go, "$brimevel_tabsecret_ui_sort_weight");

            // le son de l'autre bouton, pour que le clic s'entende
            var pattern = gui.m_stackAllButton != null ? gui.m_stackAllButton : gui.m_takeAllButton;
            if (pattern != null)
            {
                SfxCopier.Copy(pattern.gameObject, go);
            }
        }

        public static void RefreshLanguage()
        {
            var tip = _overlay != null ? _overlay.GetComponent<UITooltip>() : null;
            if (tip != null)
            {
                tip.m_text = global::Brimevel.TabSecret.Lang.Loc.T("$brimevel_tabsecret_ui_sort_weight");
            }
        }

        /// <summary>
        /// L'icône vanille du poids d'encombrement.
        /// </summary>
        private static Image FindIcon(InventoryGui gui)
        {
            var weightCenter = gui.m_weight.transform.position;
            float spacing = Mathf.Abs(gui.m_armor.transform.position.y - weightCenter.y);

            var corners = new Vector3[4];
            Image best = null;
            // The first candidate that passes always wins the first comparison. The result is null
            // when nothing passes.
            int bestScore = int.MinValue;
            float bestDistance = float.MaxValue;

            foreach (var image in gui.m_infoPanel.GetComponentsInChildren<Image>(true))
            {
                // Images named with the TabSecret prefix are excluded so the mod's own objects are
                // never chosen.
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
                var distance = Mathf.Abs(center.x - weightCenter.x) + (center.y - weightCenter.y);

                bool skip = false;
                // Decorative layers and the armor icon are dropped even when they lie inside the
                // band.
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

                // A name containing "weight" outranks any distance. Distance only breaks ties
                // between equal scores.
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
        /// The dirty calls do nothing and the mesh is empty. The rect still takes raycasts, so
        /// clicks land without anything being drawn.
        /// </summary>
        public override void SetMaterialDirty()
        {
        }
        public override void SetVerticesDirty()
        {
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
