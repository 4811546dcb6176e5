// Stand-in for BepInEx's configuration: a .cfg file of [Section] and "Key = Value" lines, read and written for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>One setting: its key, default and current value.</summary>
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        public abstract Type SettingType { get; }
        public abstract object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        internal static string Write(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object Read(Type type, string text)
        {
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A typed setting; setting Value saves the file.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private readonly T _default;
        private T _value;

        internal ConfigEntry(ConfigFile file, T defaultValue)
        {
            _file = file;
            _default = defaultValue;
            _value = defaultValue;
        }

        public override Type SettingType => typeof(T);
        public override object DefaultValue => _default;
        public override object BoxedValue { get => _value; set => Value = (T)value; }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                _file.Save();
            }
        }

        internal void Load(T value) { _value = value; }
    }

    /// <summary>A settings file: Bind reads a value from it, or writes the default.</summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> _stored = new Dictionary<string, string>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Each Bind here makes a new entry, so binding the same section and key twice lists it
            // twice in the file; BepInEx hands back the entry already bound.
            var entry = new ConfigEntry<T>(this, defaultValue) { Section = section, Key = key, Description = description };
            if (_stored.TryGetValue(section + "\n" + key, out string text))
            {
                try
                {
                    entry.Load((T)ConfigEntryBase.Read(typeof(T), text));
                }
                catch (Exception)
                {
                    // an unreadable value keeps the default, as BepInEx does
                }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            // Only the stored text is refreshed here; BepInEx also updates the entries already
            // bound.
            _stored.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0) _stored[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public void Save()
        {
            // With SaveOnConfigSet off, even an explicit Save writes nothing here once the file
            // exists; in BepInEx the flag only stops automatic saves.
            if (!SaveOnConfigSet && File.Exists(ConfigFilePath)) return;
            var sb = new StringBuilder();
            string section = null;
            var sorted = new List<ConfigEntryBase>(_entries);
            sorted.Sort((a, b) => string.CompareOrdinal(a.Section, b.Section));
            // Only bound entries are written, so stored values that no entry binds are lost;
            // BepInEx keeps them.
            foreach (ConfigEntryBase e in sorted)
            {
                if (e.Section != section)
                {
                    section = e.Section;
                    sb.Append('[').Append(section).Append("]\n\n");
                }
                sb.Append("## ").Append(e.Description).Append('\n');
                sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                sb.Append("# Default value: ").Append(ConfigEntryBase.Write(e.DefaultValue)).Append('\n');
                sb.Append(e.Key).Append(" = ").Append(ConfigEntryBase.Write(e.BoxedValue)).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }
}
