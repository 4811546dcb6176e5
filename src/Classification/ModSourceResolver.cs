/*
 * Works out which mod an item comes from and caches the answer per prefab name. GetModName strips
 * the clone suffix and treats anything in the vanilla snapshot as non-mod, or everything while
 * that snapshot is not captured. It then tries mods.json prefixes, the Jotunn map and finally the
 * assemblies of the prefab's components. Null means not a mod item, and an empty string means a
 * mod item whose mod was not found. ClearCache drops the per-item answers and the Jotunn map, but
 * the loaded mods.json entries and the per-assembly lookups stay.
 */
namespace Brimevel.TabSecret.Classification;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using Core;
using Stations;
using UnityEngine;

/// <summary>
/// Определяет, к какому моду относится предмет. Источники по порядку: префиксы из mods.json,
/// Jotunn (каждый CustomItem/CustomPrefab знает свой SourceMod) и сборка компонентов prefab'а.
/// </summary>
internal static class ModSourceResolver
{
        /// <summary>Предмет не vanilla, но его мод не определён — валидный кешированный результат.</summary>
        public const string Unknown = "";

        private static Dictionary<string, string> _overrides;
        /// <summary>
        /// Maps a prefab name to its resolved mod name, Unknown results included. It is keyed by
        /// the stripped name, so clones and the prefab share one entry.
        /// </summary>
        private static readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        /// <summary>null — не мод (или снимок vanilla не готов), "" — мод, но неизвестен.</summary>
        public static string GetModName(ItemDrop item)
        {
            if (item == null)
            {
                return null;
            }

            // Example: Foo (Clone) loses the suffix and then the trailing space, giving Foo.
            string name = PrefabName(item.gameObject.name);

            // снимок vanilla ещё не готов — ничего не считаем модовым
            if (!VanillaSnapshot.ItemsCaptured || VanillaSnapshot.IsVanillaItem(name))
            {
                return null;
            }

            if (_cache.TryGetValue(name, out string cached))
            {
                return cached;
            }

            // The first non-null source wins, so a mods.json prefix takes priority over what
            // Jotunn reports. Component assemblies are inspected only when both give nothing.
            string mod = FromOverrides(name) ?? JotunnBridge.GetModName(name) ?? FromAssembly(item);
            if (mod == null)
            {
                // кешируем Unknown — иначе каждый рецепт того же предмета даёт лог заново
                mod = Unknown;
                ModLog.Info($"Mod item without a known mod: {name} (add a prefix to config/TabSecret/mods.json)");
            }

            _cache[name] = mod;
            return mod;
        }

        /// <summary>Сбросить кеш имён модов и карту Jotunn.</summary>
        public static void ClearCache()
        {
            _cache.Clear();
            JotunnBridge.Reset();
        }

        private static string PrefabName(string name)
        {
            if (name != null && name.EndsWith("(Clone)"))
            {
                return name.Substring(0, name.Length - "(Clone)".Length).Trim();
            }

            return name;
        }

        private static string FromOverrides(string prefab)
        {
            if (_overrides == null)
            {
                LoadOverrides();
            }

            // The longest matching prefix wins, compared ignoring case. With keys Foo and FooBar,
            // prefab FooBarSword takes the FooBar value. Of two keys of equal length, the one
            // enumerated first is kept because the comparison is strict.
            string best = null;
            int bestLen = -1;
            foreach (KeyValuePair<string, string> entry in _overrides)
            {
                if (entry.Key.Length > bestLen && prefab.StartsWith(entry.Key, StringComparison.OrdinalIgnoreCase))
                {
                    best = entry.Value;
                    bestLen = entry.Key.Length;
                }
            }

            return best;
        }

        private static void LoadOverrides()
        {
            // Assigned before reading, so a missing or unreadable file leaves an empty map that
            // FromOverrides never reloads.
            _overrides = new Dictionary<string, string>();
            try
            {
                string dir = Path.Combine(Paths.ConfigPath, "TabSecret");
                string path = Path.Combine(dir, "mods.json");
                if (!File.Exists(path))
                {
                    // A missing file is created as an empty JSON object for the user to fill, and
                    // resolution continues with no prefixes.
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(path, "{\n}\n");
                    return;
                }

                string text = File.ReadAllText(path);

                // flat {"prefix": "mod", ...} — без зависимости от JSON-библиотеки
                MatchCollection matches = Regex.Matches(text, "\"((?:[^\"\\\\]|\\\\.)*)\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                // Each quoted key followed by a colon and a quoted value becomes an entry. Pairs
                // with an empty side are skipped, and a repeated key keeps its last value.
                foreach (Match match in matches)
                {
                    string key = match.Groups[1].Value;
                    string value = match.Groups[2].Value;
                    if (key.Length > 0 && value.Length > 0)
                    {
                        _overrides[key] = value;
                    }
                }

                ModLog.Info($"mods.json: {_overrides.Count} entries");
            }
            catch (Exception e)
            {
                ModLog.Warn($"mods.json: {e.Message}");
            }
        }

        /// <summary>
        /// Ищет среди компонентов prefab'а компонент из не-игровой сборки и возвращает имя
        /// BepInEx-плагина, объявленного в этой сборке.
        /// </summary>
        private static string FromAssembly(ItemDrop item)
        {
            try
            {
                // Components are checked in the order GetComponents returns them, and the first
                // whose assembly maps to a loaded plugin supplies the name.
                foreach (MonoBehaviour behaviour in item.GetComponents<MonoBehaviour>())
                {
                    if (behaviour == null)
                    {
                        continue;
                    }

                    Assembly asm = behaviour.GetType().Assembly;
                    string asmName = asm.GetName().Name;
                    // Components from assemblies whose names start with these prefixes, or from
                    // Jotunn itself, are not used to identify a mod.
                    if (asmName.StartsWith("assembly_") || asmName.StartsWith("UnityEngine") || asmName.StartsWith("Unity.") || asmName == "Jotunn")
                    {
                        continue;
                    }

                    // кешируем по имени сборки: поиск по PluginInfos — один раз на сборку
                    if (!_assemblyNames.TryGetValue(asmName, out string modName))
                    {
                        modName = null;
                        foreach (PluginInfo plugin in Chainloader.PluginInfos.Values)
                        {
                            if (plugin.Instance != null && plugin.Instance.GetType().Assembly == asm)
                            {
                                modName = plugin.Metadata.Name;
                                break;
                            }
                        }
                        // A null result is cached too, so an assembly without a plugin is checked
                        // against the plugin list only once.
                        _assemblyNames[asmName] = modName;
                    }

                    if (modName != null)
                    {
                        return modName;
                    }
                }
            }
            catch (Exception e)
            {
                ModLog.Warn($"FromAssembly: {e.Message}");
            }

            return null;
        }

        private static readonly Dictionary<string, string> _assemblyNames = new Dictionary<string, string>();
}
