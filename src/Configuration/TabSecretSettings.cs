/*
 * Holds the mod's BepInEx settings as static entries, all created in one pass by Bind. Every field
 * stays null until Bind has run, so reading an entry's Value earlier throws.
 */
namespace Brimevel.TabSecret.Configuration;

using BepInEx.Configuration;
using UnityEngine;

internal static class TabSecretSettings
{
        public static ConfigEntry<bool> RepairAll;
        public static ConfigEntry<bool> ChestLearning;
        public static ConfigEntry<float> SearchDebounce;
        public static ConfigEntry<bool> VerboseLog;
        public static ConfigEntry<bool> SortButton;
        public static ConfigEntry<bool> ProtectHotbar;
        public static ConfigEntry<bool> AltTrash;

        public static ConfigEntry<bool> DumpEnabled;
        public static ConfigEntry<KeyCode> DumpKey;

        /// <summary>
        /// The section and key strings are what BepInEx stores in the config file. Renaming one
        /// starts a new entry at its default and leaves the user's old value unused.
        /// </summary>
        public static void Bind(ConfigFile cfg)
        {
            RepairAll = cfg.Bind("General", "RepairAll", true,
                "Один клик по молотку чинит все предметы / One click on the hammer repairs all items");
            ChestLearning = cfg.Bind("General", "ChestLearning", true,
                "Изучать рецепты от предметов в открытом сундуке / Learn recipes from items in an open chest");
            // The field name differs from its key: the stored entry is Search/DebounceSeconds, a
            // value in seconds that defaults to 0.12.
            SearchDebounce = cfg.Bind("Search", "DebounceSeconds", 0.12f,
                "Задержка пересборки списка при вводе в поиск / Delay before the list is rebuilt while typing");
            VerboseLog = cfg.Bind("Debug", "VerboseLog", false, "Подробный лог / Verbose log");
            SortButton = cfg.Bind("Inventory", "SortButton", true,
                "Кнопки сортировки инвентаря и сундука / Sort buttons for the inventory and the chest");
            ProtectHotbar = cfg.Bind("Inventory", "ProtectHotbar", true,
                "Сортировка не трогает верхний ряд (хотбар) / Sorting leaves the top row (hotbar) alone");
            AltTrash = cfg.Bind("Inventory", "AltTrash", true,
                "LeftAlt + клик удаляет стак / LeftAlt + click deletes a stack");

            // дамп выключен по умолчанию, клавиша по умолчанию F8
            DumpEnabled = cfg.Bind("Debug", "DumpEnabled", false,
                "Диагностика: дамп по горячей клавише (по умолчанию выключен) / Diagnostics: dump hotkey (off by default)");
            // The key is stored by its KeyCode name in the config file and is F8 unless the user
            // changes it.
            DumpKey = cfg.Bind("Debug", "DumpKey", KeyCode.F8, "TEMP: клавиша дампа / TEMP: dump hotkey");
        }
}
