using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// The category button above the recipe list: shows the chosen tab's title and opens or
    /// closes the category list.
    /// </summary>
    internal static class CategoryMainButtonView
    {
        private static GameObject _root;
        private static TMP_Text _label;
        private static Color _normal = Color.white;

        public static void Build(Transform parent, Vector2 position, Vector2 size)
        {
            GameObject go = Object.Instantiate(UiTemplates.TabButton, parent);
            go.name = "TabSecret_CategoryButton";
            UiUtil.StripTabClone(go);
            go.SetActive(true);
            UiUtil.PlaceTopLeft((RectTransform)go.transform, position, size);
            _label = go.GetComponentInChildren<TMP_Text>(true);
            UiUtil.FitLabel(_label);

            Button button = go.GetComponent<Button>();
            // A fresh event drops the template tab's own action.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(Toggle);
            if (button.targetGraphic != null)
            {
                _normal = button.targetGraphic.color;
            }

            UiUtil.NoNavigation(go);
            SfxCopier.Copy(UiTemplates.TabButton, go);
            _root = go;
        }

        public static void SetVisible(bool visible)
        {
            if (_root != null) _root.SetActive(visible);
        }

        /// <summary>The chosen tab's title, in the accent colour while new recipes exist.</summary>
        public static void SetTitle(string title, bool accent)
        {
            if (_label != null) _label.text = title;
            UiUtil.SetAccent(_root, accent, _normal);
        }

        private static void Toggle()
        {
            LayoutBuilder.SetCategoryListOpen(!CategoryListView.IsOpen);
        }
    }
}
