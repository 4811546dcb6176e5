/*
 * Reaches private members of the game's InventoryGui through Harmony's AccessTools. Resolve looks
 * them up once and caches the FieldInfo and MethodInfo results in static fields. Resolve must run
 * before the other methods; until then, or when a member is missing, each accessor falls back to
 * null, -1, the caller's fallback or doing nothing. Ready reports only whether
 * UpdateCraftingPanel, m_recipeListBaseSize and m_craftTimer were found. Members of the
 * recipe-pair objects are found by name, cached in _memberCache, or by GameObject type, which is
 * not cached.
 */
namespace Brimevel.TabSecret.Core;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using TMPro;

/// <summary>
/// Вся рефлексия по приватным полям/методам vanilla InventoryGui.
/// Если обязательные члены не найдены — Ready = false.
/// Кэшируем MethodInfo/FieldInfo — рефлексия вызывается каждый кадр с прогресс-баром.
/// </summary>
internal static class Reflect
{
        /// <summary>
        /// Each field stays null when its member is not found, and every accessor that uses one
        /// checks it first.
        /// </summary>
        private static MethodInfo _updateCraftingPanel;
        private static FieldInfo _recipeListSpace;
        private static FieldInfo _recipeListBaseSize;
        private static FieldInfo _craftTimer;
        private static FieldInfo _selectedRecipe;
        private static FieldInfo _multiCrafting;
        private static FieldInfo _craftProgressPanel;
        private static FieldInfo _craftProgressBar;
        private static FieldInfo _availableRecipes;
        private static MethodInfo _updateRecipe;
        private static FieldInfo _touchMultiCrafting;

        /// <summary>true, если все нужные члены InventoryGui резолвнулись.</summary>
        public static bool Ready { get; private set; }

        /// <summary>
        /// Can be called again: each call re-resolves all members and recomputes Ready from
        /// scratch.
        /// </summary>
        public static void Resolve()
        {
            _updateCraftingPanel = AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel");
            _recipeListSpace = AccessTools.Field(typeof(InventoryGui), "m_recipeListSpace");
            _recipeListBaseSize = AccessTools.Field(typeof(InventoryGui), "m_recipeListBaseSize");
            _craftTimer = AccessTools.Field(typeof(InventoryGui), "m_craftTimer");
            _selectedRecipe = AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
            _multiCrafting = AccessTools.Field(typeof(InventoryGui), "m_multiCrafting");
            _craftProgressPanel = AccessTools.Field(typeof(InventoryGui), "m_craftProgressPanel");
            _craftProgressBar = AccessTools.Field(typeof(InventoryGui), "m_craftProgressBar");
            _availableRecipes = AccessTools.Field(typeof(InventoryGui), "m_availableRecipes");
            _updateRecipe = AccessTools.Method(typeof(InventoryGui), "UpdateRecipe");
            _touchMultiCrafting = AccessTools.Field(typeof(InventoryGui), "m_touchMultiCrafting");

            // Missing optional members only log, a warning for the touch counter and an error for
            // the craft-N pair, and neither lowers Ready.
            if (_touchMultiCrafting == null)
                ModLog.Warn("InventoryGui.m_touchMultiCrafting not found: live amount preview is disabled");

            if (_selectedRecipe == null || _multiCrafting == null)
                ModLog.Error("InventoryGui.m_selectedRecipe / m_multiCrafting not found: craft N is disabled");
            // Ready ignores m_recipeListSpace and the other optional members. A missing
            // m_recipeListSpace makes GetFloat return the caller's fallback.
            Ready = _updateCraftingPanel != null && _recipeListBaseSize != null && _craftTimer != null;
            if (_updateCraftingPanel == null) ModLog.Error("InventoryGui.UpdateCraftingPanel not found");
            if (_recipeListBaseSize == null) ModLog.Error("InventoryGui.m_recipeListBaseSize not found");
            if (_craftTimer == null) ModLog.Error("InventoryGui.m_craftTimer not found");
            if (_recipeListSpace == null) ModLog.Warn("InventoryGui.m_recipeListSpace not found, using default");
        }

        /// <summary>Силовой ребилд vanilla списка (используется после наших правок стейта).</summary>
        public static void UpdateCraftingPanel(InventoryGui gui)
        {
            if (gui == null || _updateCraftingPanel == null) return;
            // Passes false as the only argument, so this works only while UpdateCraftingPanel
            // takes one parameter; Invoke throws on a parameter count mismatch.
            _updateCraftingPanel.Invoke(gui, new object[] { false });
        }

        /// <summary>Таймер крафта vanilla. >= 0 — идёт крафт.</summary>
        public static float CraftTimer(InventoryGui gui)
        {
            // Returning -1 when unresolved makes callers that test for zero or more treat the
            // timer as idle.
            if (gui == null || _craftTimer == null) return -1f;
            return (float)_craftTimer.GetValue(gui);
        }

        /// <summary>Выбранный в списке рецепт (пара рецепт + upgradeItem) — для крафта N.
        /// upgradeItem — улучшаемый предмет, если он выбран вместе с рецептом.</summary>
        public static Recipe SelectedRecipe(InventoryGui gui, out ItemDrop.ItemData upgradeItem)
        {
            upgradeItem = null;
            if (gui == null || _selectedRecipe == null) return null;
            object pair = _selectedRecipe.GetValue(gui);
            // With no selection, both the recipe and upgradeItem come back null.
            if (pair == null) return null;
            // The pair's members are read by the names ItemData and Recipe, as a property if one
            // exists and otherwise as a field.
            upgradeItem = MemberValue(pair, "ItemData") as ItemDrop.ItemData;
            return MemberValue(pair, "Recipe") as Recipe;
        }

        /// <summary>Доступна ли запись multi-крафта (vanilla m_multiCrafting).</summary>
        public static bool CanSetMultiCrafting => _multiCrafting != null;

        public static void SetMultiCrafting(InventoryGui gui, bool value)
        {
            if (gui != null && _multiCrafting != null) _multiCrafting.SetValue(gui, value);
        }

        /// <summary>Панель прогресса крафта (m_craftProgressPanel) — компонент или GameObject.</summary>
        public static RectTransform CraftProgressPanel(InventoryGui gui)
        {
            if (gui == null || _craftProgressPanel == null) return null;
            object o = _craftProgressPanel.GetValue(gui);
            // Accepts either a component or a GameObject value. Unity's overloaded null check also
            // rejects destroyed objects, and a plain Transform gives null through the as cast.
            if (o is Component c && c != null) return c.transform as RectTransform;
            if (o is GameObject go && go != null) return go.transform as RectTransform;
            return null;
        }

        /// <summary>Прогресс-бар крафта (m_craftProgressBar).</summary>
        public static RectTransform CraftProgressBar(InventoryGui gui)
        {
            if (gui == null || _craftProgressBar == null) return null;
            object o = _craftProgressBar.GetValue(gui);
            // Only a component is accepted here, so a GameObject value returns null.
            if (o is Component c && c != null) return c.transform as RectTransform;
            return null;
        }

        /// <summary>Последний рецепт в списке m_availableRecipes + его GameObject.</summary>
        public static bool LastRecipeElement(InventoryGui gui, out Recipe recipe, out GameObject element)
        {
            recipe = null; element = null;
            if (gui == null || _availableRecipes == null) return false;
            // The list is read through the non-generic IList, so its element type need not be
            // known. A null or empty list returns false.
            IList list = _availableRecipes.GetValue(gui) as IList;
            if (list == null || list.Count == 0) return false;
            // Takes the final entry. The result is true only when both its recipe and its
            // GameObject are found.
            object pair = list[list.Count - 1];
            if (pair == null) return false;
            recipe = MemberValue(pair, "Recipe") as Recipe;
            element = ElementOf(pair);
            return recipe != null && element != null;
        }

        /// <summary>Текущий выбранный GameObject в списке — для навигации стрелками.</summary>
        public static GameObject SelectedElement(InventoryGui gui)
        {
            if (gui == null || _selectedRecipe == null) return null;
            object pair = _selectedRecipe.GetValue(gui);
            return pair != null ? ElementOf(pair) : null;
        }

        /// <summary>GameObject из пары рецепта: первое непустое поле/свойство типа GameObject.</summary>
        private static GameObject ElementOf(object pair)
        {
            // Fields are searched before properties, public and non-public alike, and the first
            // non-null GameObject wins. A pair with two GameObject fields gives whichever
            // GetFields lists first.
            System.Type t = pair.GetType();
            foreach (FieldInfo fi in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                if (fi.FieldType == typeof(GameObject) && fi.GetValue(pair) is GameObject g && g != null) return g;
            // Indexed properties are skipped, because GetValue with no index arguments would fail
            // on them.
            foreach (PropertyInfo pi in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                if (pi.PropertyType == typeof(GameObject) && pi.CanRead && pi.GetIndexParameters().Length == 0
                    && pi.GetValue(pair, null) is GameObject g && g != null) return g;
            return null;
        }

        /// <summary>UpdateRecipe(Player, float) — пересчитать состояние выбранного рецепта.</summary>
        public static void RefreshRecipe(InventoryGui gui)
        {
            Player p = Player.m_localPlayer;
            if (gui == null || p == null || _updateRecipe == null) return;
            // Skipped while a craft is running, that is while the timer is zero or more. With an
            // unresolved timer, the -1 lets the refresh go ahead.
            if (CraftTimer(gui) >= 0f) return; // во время крафта не трогаем
            // Picks between two signatures by parameter count: with two parameters the player and
            // 0f are passed, otherwise the player alone.
            ParameterInfo[] ps = _updateRecipe.GetParameters();
            if (ps.Length == 2) _updateRecipe.Invoke(gui, new object[] { p, 0f });
            else _updateRecipe.Invoke(gui, new object[] { p });
        }

        /// <summary>Доступна ли запись touch-режима счётчика vanilla (m_touchMultiCrafting).</summary>
        public static bool CanSetTouchMulti => _touchMultiCrafting != null;

        public static void SetTouchMultiCrafting(InventoryGui gui, bool value)
        {
            if (gui != null && _touchMultiCrafting != null) _touchMultiCrafting.SetValue(gui, value);
        }

        /// <summary>Кэш для MemberValue: ключ — полное имя типа + имя члена.</summary>
        private static readonly Dictionary<string, MemberInfo> _memberCache = new Dictionary<string, MemberInfo>();

        /// <summary>Поле/свойство объекта по имени (в т.ч. приватное), кэшированно.</summary>
        private static object MemberValue(object target, string name)
        {
            System.Type t = target.GetType();
            string key = t.FullName + "." + name;
            if (!_memberCache.TryGetValue(key, out MemberInfo m))
            {
                // A property is tried before a field. A name that resolves to neither caches null,
                // so the lookup is not repeated and the value returned is null.
                m = (MemberInfo)AccessTools.Property(t, name) ?? AccessTools.Field(t, name);
                _memberCache[key] = m;
            }
            if (m is PropertyInfo pi) return pi.GetValue(target, null);
            if (m is FieldInfo fi) return fi.GetValue(target);
            return null;
        }

        /// <summary>Поле InventoryGui по имени (m_recipeListSpace, m_recipeListBaseSize) — float, кэшированно.</summary>
        public static float GetFloat(InventoryGui gui, string fieldName, float fallback)
        {
            // Only the two names FieldByName knows will resolve; any other name returns the
            // fallback, and SetFloat ignores it.
            FieldInfo fi = FieldByName(fieldName);
            return (gui != null && fi != null) ? (float)fi.GetValue(gui) : fallback;
        }

        public static void SetFloat(InventoryGui gui, string fieldName, float value)
        {
            FieldInfo fi = FieldByName(fieldName);
            if (gui != null && fi != null) fi.SetValue(gui, value);
        }

        /// <summary>TMP_InputField поиска vanilla: Hud.instance → m_buildUi → m_searchField.
        /// Резолв при каждом вызове. null — поле не найдено.</summary>
        public static TMPro.TMP_InputField GetBuildSearchField()
        {
            // Nothing is cached: the field chain is resolved through the runtime types on every
            // call, and any missing link returns null.
            Hud hud = Hud.instance;
            if (hud == null) return null;
            FieldInfo fBuildUi = AccessTools.Field(hud.GetType(), "m_buildUi");
            object bu = fBuildUi != null ? fBuildUi.GetValue(hud) : null;
            if (bu == null) return null;
            FieldInfo fSearch = AccessTools.Field(bu.GetType(), "m_searchField");
            return fSearch != null ? fSearch.GetValue(bu) as TMPro.TMP_InputField : null;
        }

        /// <summary>
        /// Maps names to the fields cached by Resolve instead of looking the members up again.
        /// </summary>
        private static FieldInfo FieldByName(string name)
        {
            if (name == "m_recipeListSpace") return _recipeListSpace;
            if (name == "m_recipeListBaseSize") return _recipeListBaseSize;
            return null;
        }
}
