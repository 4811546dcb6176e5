/*
 * Defines the string keys that identify tabs and the TabDefinition record that RuleSet and
 * TabSetBuilder fill in. TokenFor gets a key's localization token from Tokens.ForTab.
 */
using Brimevel.TabSecret.Lang;
using System.Collections.Generic;

namespace Brimevel.TabSecret.Classification
{
    // ключи вкладок
    internal static class TabKeys
    {
        public const string All = "all";
        public const string New = "new";
        public const string Weapons = "weapons";
        public const string Ammo = "ammo";
        public const string Shields = "shields";
        public const string Armor = "armor";
        public const string Capes = "capes";
        public const string Tools = "tools";
        public const string Accessories = "accessories";
        public const string Materials = "materials";
        public const string Consumables = "consumables";
        public const string Other = "other";
        public const string Health = "health";
        public const string Stamina = "stamina";
        public const string Eitr = "eitr";
        public const string Mods = "mods";

        /// <summary>
        /// A key with this prefix becomes a dynamic per-mod tab, and the text after the prefix is
        /// used as its title.
        /// </summary>
        public const string ModPrefix = "mod:";

        public static string TokenFor(string key)
        {
            return Tokens.ForTab(key);
        }
    }

    // описание вкладки; динамические — "mod:X", заполняются при сборке списка
    internal sealed class TabDefinition
    {
        public string Key;
        /// <summary>
        /// Empty for dynamic tabs. Otherwise it comes from TabKeys.TokenFor(Key).
        /// </summary>
        public string Token;
        /// <summary>
        /// Lower values sort earlier in RuleSet; TabSetBuilder uses -1 for "new", 0 for "all" and
        /// int.MaxValue for tabs that are not configured.
        /// </summary>
        public int Order;
        /// <summary>
        /// TabSetBuilder sets this to true only for "mod:" keys.
        /// </summary>
        public bool IsDynamic;
        public string Title;
        public List<string> ItemTypes = new List<string>();
    }
}
