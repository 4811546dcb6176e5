using System;
using System.Collections.Generic;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Lang;
using Brimevel.TabSecret.Stations;
using UnityEngine;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// State of the crafting window: the station kind, the chosen category and the search text.
    /// Filters the recipe list vanilla is about to render and asks for rebuilds when they change.
    /// </summary>
    internal static class CraftMenuController
    {
        private static StationKind _kind = StationKind.Vanilla;
        private static string _selectedTab = TabKeys.All;
        private static string _search = "";
        private static string _language;

        /// <summary>SetupCrafting prefix: builds the UI once and starts on "all" with an empty search.</summary>
        public static void OnOpen(InventoryGui gui)
        {
            if (!Reflect.Ready)
            {
                return;
            }
            LayoutBuilder.EnsureBuilt(gui);
            Player player = Player.m_localPlayer;
            StationInfo info = StationResolver.Resolve(player != null ? player.GetCurrentCraftingStation() : null);
            _kind = info != null ? info.Kind : StationKind.Vanilla;
            _selectedTab = TabKeys.All;
            _search = "";
            SearchFieldView.SetText("");
            LayoutBuilder.SetCategoryListOpen(false);

            // The built texts are translated again only after the game's language changed.
            string language = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : LanguageIds.Fallback;
            if (_language != null && _language != language)
            {
                SearchFieldView.RefreshTexts();
                SortButtonView.RefreshLanguage();
                WeightIconView.RefreshLanguage();
            }
            _language = language;
        }

        /// <summary>
        /// UpdateRecipeList prefix: refreshes the tabs and keeps in <paramref name="recipes"/> only
        /// what the chosen tab and the search text let through.
        /// </summary>
        public static void OnRecipeListBuilding(InventoryGui gui, List<Recipe> recipes)
        {
            if (!LayoutBuilder.Ok || recipes == null)
            {
                return;
            }
            bool craft = gui.InCraftTab();
            LayoutBuilder.SetCraftMode(craft);
            if (!craft)
            {
                return;
            }

            bool anyNew = NewTabProvider.Any(recipes);
            List<TabDefinition> tabs = TabSetBuilder.Build(recipes, _kind, anyNew);
            TabDefinition selected = tabs.Find(t => t.Key == _selectedTab);
            if (selected == null)
            {
                // the chosen tab has no recipes any more
                _selectedTab = TabKeys.All;
                selected = tabs.Find(t => t.Key == TabKeys.All);
            }
            CategoryListView.SetTabs(tabs);
            CategoryMainButtonView.SetTitle(selected.Title, anyNew);

            recipes.RemoveAll(recipe => !Passes(recipe));
        }

        /// <summary>The search field's text, on every change; the list follows after the debounce.</summary>
        public static void SetSearch(string text)
        {
            _search = (text ?? "").Trim();
            if (LayoutBuilder.Runner != null)
            {
                LayoutBuilder.Runner.ScheduleRebuild(TabSecretSettings.SearchDebounce.Value);
            }
        }

        /// <summary>Rebuilds the recipe list while the crafting window is open.</summary>
        public static void RequestRebuild()
        {
            InventoryGui gui = InventoryGui.instance;
            if (gui != null && InventoryGui.IsVisible())
            {
                Reflect.UpdateCraftingPanel(gui);
            }
        }

        /// <summary>A category button: keeps its key, closes the list and rebuilds.</summary>
        public static void SelectCategory(string key)
        {
            _selectedTab = key;
            LayoutBuilder.SetCategoryListOpen(false);
            RequestRebuild();
        }

        /// <summary>Runs instead of vanilla Update while a field has focus: Escape or Enter leaves it.</summary>
        public static void OnTypingFrame()
        {
            if (ZInput.GetKeyDown(KeyCode.Escape) || ZInput.GetKeyDown(KeyCode.Return) || ZInput.GetKeyDown(KeyCode.KeypadEnter))
            {
                SearchFieldView.Deselect();
            }
        }

        private static bool Passes(Recipe recipe)
        {
            if (_selectedTab == TabKeys.New)
            {
                if (!NewTabProvider.IsNew(recipe))
                {
                    return false;
                }
            }
            else if (_selectedTab != TabKeys.All && RuleEngine.Classify(recipe, _kind) != _selectedTab)
            {
                return false;
            }
            if (_search.Length == 0)
            {
                return true;
            }
            if (recipe == null || recipe.m_item == null || Localization.instance == null)
            {
                return false;
            }
            string name = Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name);
            return name.IndexOf(_search, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
