/*
 * Keeps one hidden panel that sits exactly over the recipe list and fills it with one button per
 * tab. The panel, the row sizes and the button list are static, shared by every caller. Build must
 * run first: until then SetOpen and SetTabs do nothing and IsOpen is false. SetTabs destroys the
 * previous buttons and clones the tab-button template once per tab, so calling it again replaces
 * the list. A click calls CraftMenuController.SelectCategory with that tab's key.
 */
using System.Collections.Generic;
using Brimevel.TabSecret.Classification;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// The category list: a panel over the recipe list's rect, shown in its place while open,
    /// with one button per tab.
    /// </summary>
    internal static class CategoryListView
    {
        private static GameObject _panel;
        private static float _elementHeight;
        private static float _space;
        private static readonly List<GameObject> _buttons = new List<GameObject>();

        public static bool IsOpen => _panel != null && _panel.activeSelf;

        public static void Build(RectTransform recipeList, float elementHeight, float space)
        {
            _elementHeight = elementHeight;
            _space = space;
            GameObject go = new GameObject("TabSecret_CategoryList", typeof(RectTransform));
            // false keeps the local layout values, so the anchors and offsets copied below mean
            // the same thing as on the recipe list.
            go.transform.SetParent(recipeList.parent, false);
            // The same anchors and offsets as the recipe list, so the panel covers its rect.
            RectTransform rect = (RectTransform)go.transform;
            rect.anchorMin = recipeList.anchorMin;
            rect.anchorMax = recipeList.anchorMax;
            rect.pivot = recipeList.pivot;
            rect.offsetMin = recipeList.offsetMin;
            rect.offsetMax = recipeList.offsetMax;
            go.SetActive(false);
            _panel = go;
        }

        public static void SetOpen(bool open)
        {
            if (_panel != null) _panel.SetActive(open);
        }

        /// <summary>One button per tab, a row every space units, labelled with the tab's title.</summary>
        public static void SetTabs(List<TabDefinition> tabs)
        {
            if (_panel == null)
            {
                return;
            }
            foreach (GameObject old in _buttons)
            {
                if (old != null) Object.Destroy(old);
            }
            _buttons.Clear();

            // Width is read once per call, so the buttons do not follow later resizes of the
            // panel.
            float width = ((RectTransform)_panel.transform).rect.width;
            for (int i = 0; i < tabs.Count; i++)
            {
                TabDefinition tab = tabs[i];
                GameObject go = Object.Instantiate(UiTemplates.TabButton, _panel.transform);
                go.name = "TabSecret_Category_" + tab.Key;
                UiUtil.StripTabClone(go);
                go.SetActive(true);
                // Row i sits i times space below the top: with space 34, the third tab's row
                // starts at -68.
                UiUtil.PlaceTopLeft((RectTransform)go.transform, new Vector2(0f, -i * _space), new Vector2(width, _elementHeight));

                TMP_Text label = go.GetComponentInChildren<TMP_Text>(true);
                UiUtil.FitLabel(label);
                if (label != null)
                {
                    label.text = tab.Title;
                    if (tab.Key == TabKeys.New) label.color = UiUtil.NewAccent;
                }

                Button button = go.GetComponent<Button>();
                // A fresh event drops any listeners carried over from the cloned template.
                button.onClick = new Button.ButtonClickedEvent();
                // Copied per iteration so each listener keeps its own tab's key.
                string key = tab.Key;
                button.onClick.AddListener(() => CraftMenuController.SelectCategory(key));
                UiUtil.NoNavigation(go);
                SfxCopier.Copy(UiTemplates.TabButton, go);
                _buttons.Add(go);
            }
        }
    }
}
