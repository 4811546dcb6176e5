/*
 * Holds translation tables per language, loaded from embedded JSON resources or replaced at
 * runtime, and resolves tokens against the game's selected language. T strips a leading '$', tries
 * the selected language, then English, and finally returns the token unchanged; F formats that
 * result. Until Init has run every table is missing and T returns tokens as given.
 */
using Brimevel.TabSecret.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Brimevel.TabSecret.Lang
{
    /// <summary>
    /// These names build the resource paths and key the tables, while lookups use the name the
    /// game's Localization reports, so a name must match it to be found.
    /// </summary>
    internal static class LanguageIds
    {
        public static readonly string[] All = new string[]
        {
            "English", "French", "German", "Spanish", "Russian", "Chinese",
            "Turkish", "Japanese", "Portuguese_Brazilian", "Ukrainian", "Italian",
            "Korean", "Polish"
        };

        /// <summary>
        /// Table tried when the selected language has no table or lacks the key.
        /// </summary>
        public const string Fallback = "English";
    }

    /// <summary>
    /// Own, explicit language files: one lookup, synchronous, with English as the
    /// fallback for any missing key.
    /// </summary>
    internal static class Loc
    {
        private static readonly Dictionary<string, Dictionary<string, string>> _byLanguage =
            new Dictionary<string, Dictionary<string, string>>();

        public static void Init()
        {
            // A repeated Init therefore also drops tables supplied through LoadLanguage.
            _byLanguage.Clear();
            Assembly asm = typeof(Loc).Assembly;
            foreach (string lang in LanguageIds.All)
            {
                // For example "French" gives "Brimevel.TabSecret.Translations.French.French.json".
                string resource = "Brimevel.TabSecret.Translations." + lang + "." + lang + ".json";
                Dictionary<string, string> map = ReadMap(asm, resource);
                if (map != null)
                {
                    _byLanguage[lang] = map;
                }
            }
            ModLog.Info("Translations loaded: " + _byLanguage.Count + " of " + LanguageIds.All.Length + " files");
        }

        /// <summary>
        /// Replaces a language's table with one supplied at runtime; the English
        /// table stays the fallback for any key it misses.
        /// </summary>
        public static void LoadLanguage(string languageId, string json)
        {
            Dictionary<string, string> map = ParseMap(json);
            if (map != null)
            {
                // JSON that does not parse to an object leaves the existing table in place.
                _byLanguage[languageId] = map;
            }
        }

        /// <summary>
        /// Explicit lang-token lookup, for the window's own strings.
        /// </summary>
        public static string T(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return "";
            }
            // Vanilla-style "$key" and separately namespaced lookup keys both hit
            // the same table.
            string key = token[0] == '$' ? token.Substring(1) : token;
            if (TryGet(CurrentLanguage(), key, out string value))
            {
                return value;
            }
            if (TryGet(LanguageIds.Fallback, key, out string fallback))
            {
                return fallback;
            }
            // The original token, '$' included, is returned so a missing string stays visible.
            return token;
        }

        public static string F(string token, params object[] args)
        {
            // Placeholders such as {0} in the translated text take the args; text without
            // placeholders ignores them.
            return string.Format(T(token), args);
        }

        private static string CurrentLanguage()
        {
            Localization instance = Localization.instance;
            // Before the game's Localization exists, English is used.
            return instance == null ? LanguageIds.Fallback : instance.GetSelectedLanguage();
        }

        private static bool TryGet(string language, string key, out string value)
        {
            // A language with no loaded table reports a miss, which sends T on to the fallback.
            if (_byLanguage.TryGetValue(language, out Dictionary<string, string> map))
            {
                return map.TryGetValue(key, out value);
            }
            value = null;
            return false;
        }

        private static Dictionary<string, string> ReadMap(Assembly asm, string resource)
        {
            try
            {
                using (Stream stream = asm.GetManifestResourceStream(resource))
                {
                    // An unknown resource name gives a null stream; that is logged as a warning,
                    // not an error.
                    if (stream == null)
                    {
                        ModLog.Warn("Missing translation resource: " + resource);
                        return null;
                    }
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return ParseMap(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                ModLog.Error("Translation load failed (" + resource + "): " + ex.Message);
                return null;
            }
        }

        private static Dictionary<string, string> ParseMap(string json)
        {
            // Anything but a JSON object at the top level yields null, so the caller skips that
            // language.
            if (!(JsonLite.Parse(json) is Dictionary<string, object> raw))
            {
                return null;
            }
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> kv in raw)
            {
                if (kv.Value is string value)
                {
                    map[kv.Key] = value;
                }
            }
            return map;
        }
    }
}
