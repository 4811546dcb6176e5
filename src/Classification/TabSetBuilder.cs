/*
 * Builds the ordered tab list for one station window from that station's recipes. The list is an
 * optional "new" tab, then "all", then the configured tabs for the station kind that have at least
 * one recipe (in their sorted order), then other keys the recipes produced, then "mod:" tabs
 * sorted case-insensitively, with "mods" last. Every entry is a fresh TabDefinition from MakeTab,
 * so callers never receive the RuleSet's own objects.
 */
using Brimevel.TabSecret.Lang;
using Brimevel.TabSecret.Stations;
using System;
using System.Collections.Generic;

namespace Brimevel.TabSecret.Classification
{
    // список вкладок окна станции: служебные, встроенные placed, потом моддовые
    // в алфавитном порядке
    internal static class TabSetBuilder
    {
        public static List<TabDefinition> Build(List<Recipe> recipes, StationKind kind, bool includeNew)
        {
            RuleSet rules = RuleSet.Current;
            List<TabDefinition> tabs = new List<TabDefinition>();

            if (includeNew)
                tabs.Add(MakeTab(TabKeys.New, -1));
            tabs.Add(MakeTab(TabKeys.All, 0));

            // Holds the keys that at least one craftable recipe falls into. Null recipes, recipes
            // without an item and upgrade-only recipes are skipped, so they never cause a tab to
            // appear.
            HashSet<string> present = new HashSet<string>();
            foreach (Recipe recipe in recipes)
            {
                if (recipe == null || recipe.m_item == null || recipe.m_noCraftOnlyUpgrade)
                    continue;
                present.Add(RuleEngine.Classify(recipe, kind));
            }

            List<TabDefinition> placed;
            switch (kind)
            {
                case StationKind.Modded: placed = rules.ModdedStationTabs; break;
                case StationKind.Cooking: placed = rules.CookingTabs; break;
                default: placed = rules.VanillaTabs; break;
            }
            // Configured tabs that no recipe falls into are left out.
            foreach (TabDefinition t in placed)
                if (present.Contains(t.Key))
                    tabs.Add(MakeTab(t.Key, t.Order));

            List<string> modKeys = new List<string>();
            // Leftover keys that are not mod keys are appended in HashSet enumeration order.
            foreach (string key in present)
            {
                if (key.StartsWith(TabKeys.ModPrefix))
                {
                    modKeys.Add(key);
                    continue;
                }
                // The Contains check also keeps "all" and "new" from being added twice; "mods" is
                // left for the end.
                if (key != TabKeys.Mods && !Contains(tabs, key))
                    tabs.Add(MakeTab(key, int.MaxValue));
            }
            // Example: "mod:zeta" and "mod:Alpha" come out as Alpha, then zeta.
            modKeys.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string key in modKeys)
                tabs.Add(MakeTab(key, int.MaxValue));

            // "mods" comes once, after every "mod:" tab.
            if (present.Contains(TabKeys.Mods))
                tabs.Add(MakeTab(TabKeys.Mods, int.MaxValue));

            return tabs;
        }

        private static TabDefinition MakeTab(string key, int order)
        {
            TabDefinition tab = new TabDefinition();
            tab.Key = key;
            tab.Order = order;
            // For "mod:Foo" the title is "Foo" with an empty token, and no localization lookup
            // happens.
            if (key.StartsWith(TabKeys.ModPrefix))
            {
                tab.Token = string.Empty;
                tab.IsDynamic = true;
                tab.Title = key.Substring(TabKeys.ModPrefix.Length);
                return tab;
            }
            tab.Token = TabKeys.TokenFor(key);
            // Keys that are not mod keys get their title by localizing their token.
            tab.Title = Loc.T(tab.Token);
            return tab;
        }

        private static bool Contains(List<TabDefinition> tabs, string key)
        {
            foreach (TabDefinition tab in tabs)
                if (tab.Key == key)
                    return true;
            return false;
        }
    }
}
