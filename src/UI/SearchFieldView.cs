/*
 * Clones the vanilla search field at a top-left position and forwards every typed change to
 * CraftMenuController.SetSearch, while text written through SetText goes in silently and does not
 * reach it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Util = UnityEngine.Object;

namespace Brimevel.TabSecret.UI
{
    // Campo de busca da aba de construção, clonado do campo vanilla, ancorado
    // pelo canto superior esquerdo na posição dada.
    internal static class SearchFieldView
    {
        static GameObject _root;
        static TMP_InputField _input;

        public static bool IsFocused => _input != null && _input.isFocused;

        public static void Build(Transform parent, Vector2 position, Vector2 size)
        {
            var search = UiTemplates.SearchField;
            if (search == null) return;

            var go = Util.Instantiate<GameObject>(search.gameObject, parent);
            go.name = "TabSecret_SearchField";
            UiUtil.DestroyChild(go.transform, "SearchBarHint");
            go.SetActive(true);
            UiUtil.PlaceTopLeft(go.transform as RectTransform, position, size);

            _input = go.GetComponent<TMP_InputField>();
            // A fresh event drops listeners copied from the vanilla field, leaving OnChanged as
            // the only handler.
            _input.onValueChanged = new TMP_InputField.OnChangeEvent();
            _input.onValueChanged.AddListener(OnChanged);
            _input.characterLimit = 64;
            // Starts empty and silent, so building pushes no search.
            _input.SetTextWithoutNotify("");

            _root = go;
            UiUtil.NoNavigation(go);
            SfxCopier.Copy(UiTemplates.TabButton, go);
            RefreshTexts();
        }

        public static void RefreshTexts()
        {
            // Nothing to localise before Build or when the template was missing.
            if (_input == null) return;
            if (_input.placeholder is TMP_Text ph)
                ph.text = Lang.Loc.T(Lang.Tokens.UiSearchPlaceholder);
        }

        public static void SetText(string text)
        {
            // Null becomes empty; no notification, so CraftMenuController is not told of the
            // change.
            if (_input != null) _input.SetTextWithoutNotify(text ?? "");
        }

        public static void Deselect()
        {
            // Clears the EventSystem's whole selection, so whatever held focus loses it, not only
            // this field.
            if (EventSystem.current)
                EventSystem.current.SetSelectedGameObject(null);
        }

        public static void SetVisible(bool visible)
        {
            if (_root != null) _root.SetActive(visible);
        }

        static void OnChanged(string text)
        {
            CraftMenuController.SetSearch(text);
        }
    }
}
