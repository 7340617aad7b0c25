// Stand-in for BepInEx's configuration (BepInEx.Configuration): a cfg file of [Section] and "Key = Value"
// lines. Bind takes the saved value as it stands (no clamping) or writes the default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        /// <summary>
        /// An empty list is accepted here, unlike BepInEx, which throws ArgumentException for it.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;
        public T[] AcceptableValues { get; }
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            // No check that the minimum is below the maximum, unlike BepInEx, which throws
            // ArgumentException otherwise.
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }
        public override string ToDescriptionString() => string.Format(CultureInfo.InvariantCulture, "# Acceptable value range: From {0} to {1}", MinValue, MaxValue);
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            // The tags are dropped here, unlike BepInEx, which keeps them in a Tags property.
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, ConfigDescription description, object defaultValue)
        {
            ConfigFile = file;
            Definition = definition;
            Description = description;
            DefaultValue = defaultValue;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        public abstract Type SettingType { get; }
        internal abstract object Boxed { get; set; }

        internal static string Serialize(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? ""
        };

        internal bool TryDeserialize(string text, out object value)
        {
            try
            {
                value = SettingType.IsEnum ? Enum.Parse(SettingType, text, true)
                    : Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
            {
                value = null;
                return false;
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, ConfigDescription description, T defaultValue)
            : base(file, definition, description, defaultValue) => _value = defaultValue;

        public event EventHandler SettingChanged;
        public override Type SettingType => typeof(T);
        internal override object Boxed { get => _value; set => _value = (T)value; }

        // Setting a new value raises SettingChanged and saves the file.
        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                // Saves on every change even when SaveOnConfigSet is false, unlike BepInEx, which
                // then saves only when it is true.
                ConfigFile.Save();
            }
        }
    }

    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> _saved = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Read();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var existing = _entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
            if (existing != null)
            {
                return existing;
            }
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), configDescription, defaultValue);
            if (_saved.TryGetValue((section, key), out string text) && entry.TryDeserialize(text, out object value))
            {
                entry.Boxed = value;
            }
            _entries.Add(entry);
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        // Rereads the file; entries take the saved values without raising SettingChanged.
        public void Reload()
        {
            // Unlike BepInEx, where Reload raises SettingChanged for each entry whose value
            // changes and then ConfigReloaded, neither event fires here.
            Read();
            foreach (var entry in _entries)
            {
                if (_saved.TryGetValue((entry.Definition.Section, entry.Definition.Key), out string text) && entry.TryDeserialize(text, out object value))
                {
                    entry.Boxed = value;
                }
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            foreach (var entry in _entries)
            {
                _saved[(entry.Definition.Section, entry.Definition.Key)] = ConfigEntryBase.Serialize(entry.Boxed);
            }
            // The file starts straight with the first section, without the header naming the
            // plugin that BepInEx writes when the file belongs to a plugin.
            var text = new StringBuilder();
            foreach (var section in _saved.Keys.Select(k => k.Item1).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                text.Append('[').Append(section).AppendLine("]").AppendLine();
                foreach (var ((_, key), value) in _saved.Where(p => p.Key.Item1 == section))
                {
                    var entry = _entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
                    if (entry != null)
                    {
                        text.Append("## ").AppendLine(entry.Description?.Description);
                        text.Append("# Setting type: ").AppendLine(entry.SettingType.Name);
                        text.Append("# Default value: ").AppendLine(ConfigEntryBase.Serialize(entry.DefaultValue));
                        if (entry.Description?.AcceptableValues != null)
                        {
                            text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                        }
                    }
                    text.Append(key).Append(" = ").AppendLine(value).AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private void Read()
        {
            _saved.Clear();
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    _saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }
    }
}
