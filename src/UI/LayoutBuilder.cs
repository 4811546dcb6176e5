using System;
using UnityEngine;
using UnityEngine.UI;
using Brimevel.TabSecret.Core;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// Orchestrates the whole UI build and the craft/coop mode switching.
    /// On any failure the vanilla menu is left untouched. In coop mode the recipe list keeps its vanilla size.
    /// </summary>
    internal static class LayoutBuilder
    {
        private static InventoryGui _gui;
        private static bool _attempted;
        private static bool _ok;

        private static RectTransform _recipeList;
        private static Vector2 _origOffsetMax;
        private static float _origBase;
        private static float _usedHeight;
        private static bool _shrunk;

        private static bool _categoryOpen;        // main button pressed - show the list
        private static bool _craftMode = true;

        /// <summary>The runner created with the UI.</summary>
        public static UiRunner Runner { get; private set; }

        /// <summary>True while the browse layout is in use.</summary>
        public static bool Ok
        {
            get { return _ok; }
        }

        /// <summary>Builds TabSecret UI once if needed and supporting stuff.</summary>
        public static void EnsureBuilt(InventoryGui gui)
        {
            if (gui == null)
            {
                return;
            }
            // The same InventoryGui gets no second build, even after a failed attempt. Only the
            // extras are checked again.
            if (_attempted && _gui == gui)
            {
                EnsureExtras(gui);
                return;
            }

            // A new InventoryGui instance gets a full rebuild. Its recipe list starts unshrunk, so
            // _shrunk is reset.
            _gui = gui;
            _attempted = true;
            _ok = false;
            _shrunk = false;

            try
            {
                Build(gui);
                _ok = true;
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce("layout-build", "TabSecret UI build failed, vanilla menu stays unchanged: " + e);
                // If Build threw after shrinking, the recipe list is restored. If it threw
                // earlier, this does nothing.
                SetShrunk(false);
            }

            EnsureExtras(gui);
        }

        /// <summary>Extra UI, doesn't need layout.</summary>
        public static void EnsureExtras(InventoryGui gui)
        {
            if (gui == null)
            {
                return;
            }

            // Each extra has its own try, so one failing does not stop the other. They run whether
            // or not the layout build succeeded.
            try
            {
                WeightIconView.Build(gui);
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce("weighticon-build", "Weight icon button build failed: " + e);
            }

            try
            {
                SortButtonView.Build(gui);
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce("sort-build", "Sort button build failed: " + e);
            }
        }

        /// <summary>Switch between TabSecret's craft layout and vanilla's coop mode layout.</summary>
        /// <param name="craft">True for craft mode, false for co-op</param>
        public static void SetCraftMode(bool craft)
        {
            // Without a successful build there is no layout to switch.
            if (!_ok)
            {
                return;
            }
            _craftMode = craft;
            SetShrunk(craft); // coop mode keeps vanilla layout defaults
            RefreshVisibility();
        }

        /// <summary>Show or hide the category listing.</summary>
        public static void SetCategoryListOpen(bool open)
        {
            if (!_ok)
            {
                return;
            }
            _categoryOpen = open;
            RefreshVisibility();
        }

        /// <summary>Builds search field and main button above the recipe list, then the category list and quantity field.</summary>
        private static void Build(InventoryGui gui)
        {
            if (!UiTemplates.Resolve(gui))
            {
                throw new InvalidOperationException("vanilla tab button not found");
            }

            var recipeList = gui.m_recipeListRoot;
            // The recipe list box is the grandparent of m_recipeListRoot.
            _recipeList = recipeList != null && recipeList.parent != null
                ? recipeList.parent.parent as RectTransform
                : null;
            if (_recipeList == null)
            {
                throw new InvalidOperationException("RecipeList not found");
            }

            float space = Reflect.GetFloat(gui, "m_recipeListSpace", 34f);
            // gap between recipe elements, used between the built elements too
            var element = gui.m_recipeElementPrefab != null
                ? gui.m_recipeElementPrefab.transform as RectTransform
                : null;
            float elementHeight = element != null ? element.rect.height : 32f;
            // With the defaults 34 and 32 the gap is 2.
            float gap = Mathf.Max(0f, space - elementHeight);
            // The original values are taken before any shrink so SetShrunk(false) can restore them
            // exactly.
            _origBase = Reflect.GetFloat(gui, "m_recipeListBaseSize", 0f);
            _origOffsetMax = _recipeList.offsetMax;

            Vector2 pos = _recipeList.anchoredPosition;
            float width = _recipeList.rect.width;
            var parent = _recipeList.parent;

            float top = pos.y;
            if (UiTemplates.SearchField != null)
            {
                SearchFieldView.Build(parent, new Vector2(pos.x, top), new Vector2(width, space));
                top -= space + gap;
            }

            CategoryMainButtonView.Build(parent, new Vector2(pos.x, top), new Vector2(width, elementHeight));
            top -= elementHeight + gap;

            // With the defaults, the search field takes 34 + 2 and the main button 32 + 2, so
            // _usedHeight is 70.
            _usedHeight = pos.y - top;
            SetShrunk(true);

            CategoryListView.Build(_recipeList, elementHeight, space);
            // A quantity field failure is only logged. The layout still counts as built.
            try
            {
                QuantityFieldView.Build(gui);
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce("quantity-build", "QuantityField build failed, vanilla Craft button stays: " + e);
            }

            var runnerGo = new GameObject("TabSecret_Runner", typeof(RectTransform));
            runnerGo.transform.SetParent(parent, false);
            Runner = runnerGo.AddComponent<UiRunner>();

            _craftMode = true;
            _categoryOpen = false;
            RefreshVisibility();
        }

        /// <summary>Shrink the recipe list box to leave space for the built UI elements above it.</summary>
        private static void SetShrunk(bool shrink)
        {
            if (_recipeList == null || shrink == _shrunk)
            {
                return;
            }

            Vector2 off = _origOffsetMax;
            // The top edge moves down by _usedHeight. For example, offsetMax.y 0 becomes -70. The
            // base size is lowered by the same amount so both stay in step.
            _recipeList.offsetMax = shrink ? new Vector2(off.x, off.y - _usedHeight) : off;
            Reflect.SetFloat(_gui, "m_recipeListBaseSize", shrink ? _origBase - _usedHeight : _origBase);
            _shrunk = shrink;
        }

        /// <summary>Show and hide UI elements based on craft mode and category listing state.</summary>
        private static void RefreshVisibility()
        {
            SearchFieldView.SetVisible(_craftMode);
            CategoryMainButtonView.SetVisible(_craftMode);

            QuantityFieldView.SetCraftMode(_craftMode);

            // two lists must not be shown at once
            bool categoriesShown = _craftMode && _categoryOpen;
            CategoryListView.SetOpen(categoriesShown);
            if (_recipeList != null)
            {
                // The recipe list is hidden while the category list takes its place.
                _recipeList.gameObject.SetActive(!categoriesShown);
            }
        }
    }
}
