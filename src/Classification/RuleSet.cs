/*
 * Loads the tab classification rules from JSON and publishes them through the static Current
 * instance. A classification.json in the TabSecret folder under the BepInEx config path takes
 * precedence over the copy embedded in the assembly. Load reads the text, and Parse builds a
 * completely new RuleSet that replaces Current only after parsing succeeds, so a failure leaves
 * the previous rules in place. Parse produces tab lists sorted by Order, type-to-tab maps in which
 * the first listing tab wins, and flat lists of prefab and skill overrides. MatchOverride and
 * MatchSkill scan those override lists in file order and return the first hit.
 */
using BepInEx;
using Brimevel.TabSecret.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Brimevel.TabSecret.Classification
{
    // Данные classification.json. Если в папке конфига лежит classification.json —
    // он побеждает встроенный; до загрузки действуют значения полей ниже
    internal sealed class RuleSet
    {
        /// <summary>
        /// Shared by every reader. It starts as a default instance with Loaded false and all lists
        /// empty, and Load replaces it as a whole instead of editing it in place.
        /// </summary>
        public static RuleSet Current = new RuleSet();

        /// <summary>
        /// Set to true only as the last step of Parse, so it is false only on the default instance.
        /// </summary>
        public bool Loaded;

        /// <summary>
        /// Parse falls back to this same 0.6 when the JSON has no cookingThreshold key.
        /// </summary>
        public float CookingThreshold = 0.6f;
        public string FallbackTab = TabKeys.Other;

        public readonly List<TabDefinition> VanillaTabs = new List<TabDefinition>();
        public readonly List<TabDefinition> ModdedStationTabs = new List<TabDefinition>();
        public readonly List<TabDefinition> CookingTabs = new List<TabDefinition>();
        public readonly List<string> CookingSkills = new List<string>();
        public readonly List<string> CookingStationsAdd = new List<string>();
        public readonly List<string> CookingStationsRemove = new List<string>();
        /// <summary>
        /// Kept as an ordered list of pairs instead of a dictionary, so duplicate patterns and file
        /// order both survive, and MatchOverride returns the first match in that order.
        /// </summary>
        public readonly List<KeyValuePair<string, string>> ItemOverrides = new List<KeyValuePair<string, string>>();
        public readonly List<SkillOverride> SkillOverrides = new List<SkillOverride>();
        /// <summary>
        /// Maps an item type to the key of the first tab, in file order, that lists it;
        /// ModdedTypeToTab does the same for modded station tabs, while cooking tabs fill no map.
        /// </summary>
        public readonly Dictionary<string, string> VanillaTypeToTab = new Dictionary<string, string>();
        public readonly Dictionary<string, string> ModdedTypeToTab = new Dictionary<string, string>();

        /// <summary>
        /// Parse creates one instance per skill name. An empty ItemTypes list matches any item
        /// type.
        /// </summary>
        public sealed class SkillOverride
        {
            public string Skill;
            public string Tab;
            public readonly List<string> ItemTypes = new List<string>();
        }

        // оверрайд скилла для предмета этой категории, либо null
        public string MatchSkill(string skill, string itemType)
        {
            // Skill names are compared case-insensitively, but ItemTypes.Contains compares types
            // case-sensitively. Example: given rules {Cooking, [Consumable], health} and {cooking,
            // [], other}, the call MatchSkill("COOKING", "Material") fails the first rule on type
            // and returns "other" from the second.
            foreach (SkillOverride rule in SkillOverrides)
            {
                if (!string.Equals(rule.Skill, skill, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (rule.ItemTypes.Count == 0 || rule.ItemTypes.Contains(itemType))
                    return rule.Tab;
            }
            return null;
        }

        // оверрайд по префабу; '*' в конце префикса, иначе точное совпадение
        public string MatchOverride(string prefab)
        {
            // A null or empty prefab never matches anything, not even a bare "*" key.
            if (string.IsNullOrEmpty(prefab))
                return null;
            foreach (KeyValuePair<string, string> pair in ItemOverrides)
            {
                string key = pair.Key;
                // A key ending in '*' is a case-insensitive prefix test on the rest of the key, so
                // "Sword*" matches "SwordIron" and "swordbronze", and a bare "*" has an empty
                // prefix and matches any prefab. Every other key needs an exact case-insensitive
                // match.
                bool hit = key.EndsWith("*")
                    ? prefab.StartsWith(key.Substring(0, key.Length - 1), StringComparison.OrdinalIgnoreCase)
                    : string.Equals(prefab, key, StringComparison.OrdinalIgnoreCase);
                if (hit)
                    return pair.Value;
            }
            return null;
        }

        public static bool Load()
        {
            try
            {
                // Used only in the log line that reports which source was loaded.
                string source = "override";
                string json = ReadOverride();
                // The embedded resource is read only when no override file exists. An override
                // file that exists but fails to parse throws into the catch and returns false,
                // without falling back to the embedded copy.
                if (json == null)
                {
                    source = "embedded";
                    json = ReadEmbedded();
                }
                if (json == null)
                {
                    ModLog.Error("classification.json not found");
                    return false;
                }

                RuleSet rules = Parse(json);
                // Assigned only after Parse has returned, so an exception during parsing leaves
                // the earlier Current untouched.
                Current = rules;
                ModLog.Info("Classification rules loaded (" + source + "): " +
                    rules.VanillaTabs.Count + " tabs, " + rules.ModdedStationTabs.Count + " modded-station tabs");
                return true;
            }
            catch (Exception ex)
            {
                // Catches both read failures and parse failures, and logs only the exception
                // message.
                ModLog.Error("classification.json failed to load: " + ex.Message);
                return false;
            }
        }

        public static RuleSet Parse(string json)
        {
            // The cast yields null for any root that is not a JSON object, such as an array or a
            // scalar, and that case is rejected here.
            Dictionary<string, object> root = JsonLite.Parse(json) as Dictionary<string, object>;
            if (root == null)
                throw new FormatException("Root must be an object");

            RuleSet rules = new RuleSet();
            // The number is read with a double default of 0.6 and narrowed to float.
            rules.CookingThreshold = (float)JsonLite.GetNumber(root, "cookingThreshold", 0.6);
            rules.FallbackTab = JsonLite.GetString(root, "fallbackTab", TabKeys.Other);

            ReadTabs(JsonLite.GetList(root, "vanillaTabs"), rules.VanillaTabs, rules.VanillaTypeToTab);
            ReadTabs(JsonLite.GetList(root, "moddedStationTabs"), rules.ModdedStationTabs, rules.ModdedTypeToTab);
            // Passing a null map means cooking tabs never take part in the item-type-to-tab
            // lookup.
            ReadTabs(JsonLite.GetList(root, "cookingTabs"), rules.CookingTabs, null);
            ReadStrings(JsonLite.GetList(root, "cookingSkills"), rules.CookingSkills);

            Dictionary<string, object> stations = JsonLite.GetObject(root, "cookingStations");
            ReadStrings(JsonLite.GetList(stations, "add"), rules.CookingStationsAdd);
            ReadStrings(JsonLite.GetList(stations, "remove"), rules.CookingStationsRemove);

            List<object> overrides = JsonLite.GetList(root, "itemOverrides");
            if (overrides != null)
                foreach (object rule in overrides)
                {
                    Dictionary<string, object> o = rule as Dictionary<string, object>;
                    if (o == null)
                        continue;
                    // The prefabs are read before the tab is checked, but an entry with a missing
                    // or empty tab is then skipped completely.
                    string tab = JsonLite.GetString(o, "tab", null);
                    List<string> prefabs = new List<string>();
                    ReadStrings(JsonLite.GetList(o, "prefabs"), prefabs);
                    if (string.IsNullOrEmpty(tab))
                        continue;
                    // Each prefab becomes its own pair. Example:
                    // {"tab":"tools","prefabs":["Hammer","Pick*"]} adds (Hammer, tools) and
                    // (Pick*, tools).
                    foreach (string prefab in prefabs)
                        rules.ItemOverrides.Add(new KeyValuePair<string, string>(prefab, tab));
                }

            List<object> skills = JsonLite.GetList(root, "skillOverrides");
            if (skills != null)
                foreach (object rule in skills)
                {
                    Dictionary<string, object> o = rule as Dictionary<string, object>;
                    if (o == null)
                        continue;
                    string tab = JsonLite.GetString(o, "tab", null);
                    List<string> names = new List<string>();
                    List<string> types = new List<string>();
                    ReadStrings(JsonLite.GetList(o, "skills"), names);
                    ReadStrings(JsonLite.GetList(o, "itemTypes"), types);
                    if (string.IsNullOrEmpty(tab))
                        continue;
                    // Each skill name gets its own SkillOverride with a copy of the shared types.
                    // Example: skills [Cooking, Farming] with itemTypes [Consumable] yields two
                    // rules that both point to the same tab.
                    foreach (string skillName in names)
                    {
                        SkillOverride so = new SkillOverride { Skill = skillName, Tab = tab };
                        so.ItemTypes.AddRange(types);
                        rules.SkillOverrides.Add(so);
                    }
                }

            rules.Loaded = true;
            return rules;
        }

        private static void ReadTabs(List<object> list, List<TabDefinition> tabs, Dictionary<string, string> typeToTab)
        {
            if (list == null)
                return;
            foreach (object raw in list)
            {
                Dictionary<string, object> r = raw as Dictionary<string, object>;
                if (r == null)
                    continue;
                string key = JsonLite.GetString(r, "key", null);
                // Tabs without a key are dropped, because the key is what the maps and
                // TabSetBuilder match against.
                if (string.IsNullOrEmpty(key))
                    continue;

                TabDefinition tab = new TabDefinition();
                tab.Key = key;
                tab.Token = TabKeys.TokenFor(key);
                // A tab with no order value gets 1000.
                tab.Order = (int)JsonLite.GetNumber(r, "order", 1000);
                ReadStrings(JsonLite.GetList(r, "itemTypes"), tab.ItemTypes);
                tabs.Add(tab);

                // The map is filled before the sort below, so file position, not Order, decides
                // which tab owns a type. Example: if "weapons" comes before "tools" in the file
                // and both list Axe, Axe maps to "weapons".
                if (typeToTab != null)
                    foreach (string itemType in tab.ItemTypes)
                        if (!typeToTab.ContainsKey(itemType))
                            typeToTab[itemType] = key;
            }
            // List.Sort is not stable, so tabs that share the same Order may come out in any
            // relative order.
            tabs.Sort(delegate(TabDefinition a, TabDefinition b) { return a.Order.CompareTo(b.Order); });
        }

        private static void ReadStrings(List<object> list, List<string> target)
        {
            if (list == null)
                return;
            foreach (object raw in list)
            {
                // Entries that are not strings, such as numbers or objects, are skipped without
                // any error.
                string s = raw as string;
                if (s != null)
                    target.Add(s);
            }
        }

        private static string ReadOverride()
        {
            // Resolves to <BepInEx config>/TabSecret/classification.json.
            string path = Path.Combine(Path.Combine(Paths.ConfigPath, "TabSecret"), "classification.json");
            if (!File.Exists(path))
                return null;
            return File.ReadAllText(path, Encoding.UTF8);
        }

        private static string ReadEmbedded()
        {
            Assembly assembly = typeof(RuleSet).Assembly;
            // The name must match the resource's logical name in the assembly. A missing resource
            // gives a null stream, which Load reports as not found.
            using (Stream stream = assembly.GetManifestResourceStream("Brimevel.TabSecret.Data.classification.json"))
            {
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
