// Stand-in for BepInEx's configuration: a ConfigFile that binds one entry per section and key (bool, int, float,
// string and enum values), raises SettingChanged on a change, saves "[Section]" / "Key = value" lines and reads what
// was saved before. Values found in the file for keys not bound yet are kept and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, string description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }

        /// <summary>
        /// SetSerializedValue below throws FormatException on unreadable text, unlike BepInEx,
        /// which logs a warning and keeps the old value.
        /// </summary>
        public string GetSerializedValue() => Serialize(BoxedValue);
        /// <summary>Throws FormatException when the text is not a value of the setting's type.</summary>
        public void SetSerializedValue(string value) => BoxedValue = Deserialize(value, SettingType);

        internal static string Serialize(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f when !(value is Enum) => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? string.Empty
        };

        internal static object Deserialize(string text, Type type)
        {
            text = text.Trim();
            try
            {
                if (type == typeof(string)) return text;
                if (type.IsEnum) return Enum.Parse(type, text, true);
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (!(e is FormatException))
            {
                throw new FormatException($"'{text}' is not a {type.Name}", e);
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, string description)
            : base(file, definition, typeof(T), defaultValue, description) { _value = defaultValue; }

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
        internal void SetQuietly(object value) => _value = (T)value;
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntryBase this[ConfigDefinition key] => _entries[key];
        public bool ContainsKey(ConfigDefinition key) => _entries.ContainsKey(key);

        /// <summary>Returns the entry already bound to this section and key, if any; a value saved in the file wins
        /// over the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // This Bind accepts any T, unlike BepInEx, which throws ArgumentException for a type
            // its converter cannot handle.
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
            if (_orphans.Remove(definition, out string saved))
            {
                try { entry.SetQuietly(ConfigEntryBase.Deserialize(saved, typeof(T))); }
                catch (FormatException e) { System.Console.WriteLine($"[Warning:BepInEx] {definition}: {e.Message}; using the default."); }
            }
            _entries[definition] = entry;
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet) Save();
        }

        public void Save()
        {
            var text = new StringBuilder();
            var sections = _entries.Keys.Concat(_orphans.Keys).Select(d => d.Section).Distinct().OrderBy(s => s, StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase entry in _entries.Values.Where(e => e.Definition.Section == section))
                {
                    if (!string.IsNullOrEmpty(entry.Description)) text.Append("## ").Append(entry.Description).Append('\n');
                    text.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(ConfigEntryBase.Serialize(entry.DefaultValue)).Append('\n');
                    text.Append(entry.Definition.Key).Append(" = ").Append(entry.GetSerializedValue()).Append("\n\n");
                }
                foreach (var orphan in _orphans.Where(o => o.Key.Section == section))
                    text.Append(orphan.Key.Key).Append(" = ").Append(orphan.Value).Append("\n\n");
            }
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private void Reload()
        {
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq > 0) _orphans[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }
    }
}
