// Stand-in for the BepInEx mod loader (written for this project's host, not the real loader):
// .cfg files of typed settings, read and written as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>A setting's place: its [Section] and Key.</summary>
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            if (section == null || section.IndexOfAny(new[] { '[', ']', '\n', '\r' }) >= 0)
                throw new ArgumentException("Bad section name: " + section, nameof(section));
            if (string.IsNullOrEmpty(key) || key.IndexOfAny(new[] { '=', '\n', '\r' }) >= 0 || key.Trim() != key)
                throw new ArgumentException("Bad key name: " + key, nameof(key));
            // A section name with spaces at either end is trimmed here, where BepInEx's
            // ConfigDefinition throws ArgumentException for such a name.
            Section = section.Trim();
            Key = key;
        }

        public bool Equals(ConfigDefinition other) =>
            other is object && string.Equals(Section, other.Section) && string.Equals(Key, other.Key);
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section.GetHashCode() * 397) ^ Key.GetHashCode();
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }

    /// <summary>A setting's description and the values it accepts.</summary>
    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            // A null description becomes an empty one here; BepInEx's ConfigDescription throws
            // ArgumentNullException for it.
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }
    }

    /// <summary>A rule for the values a setting accepts.</summary>
    public abstract class AcceptableValueBase
    {
        public Type ValueType { get; }
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }

        public abstract object Clamp(object value);
        /// <summary>The comment line written above the setting.</summary>
        public abstract string ToDescriptionString();
    }

    /// <summary>Accepts values from MinValue to MaxValue; others are clamped into the range.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue == null || maxValue == null || minValue.CompareTo(maxValue) > 0)
                throw new ArgumentException("The range's minimum must not be above its maximum.");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString() => "# Acceptable value range: From " +
            ConfigFile.Serialize(MinValue, typeof(T)) + " to " + ConfigFile.Serialize(MaxValue, typeof(T));
    }

    /// <summary>One bound setting, untyped.</summary>
    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        internal ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue,
            ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            Description = description ?? new ConfigDescription("");
            if (Description.AcceptableValues != null && Description.AcceptableValues.ValueType != type)
                throw new ArgumentException("The acceptable values are not of the setting's type " + type.Name + ".");
            DefaultValue = ClampValue(defaultValue);
        }

        internal object ClampValue(object value) =>
            Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        internal string GetSerializedValue() => ConfigFile.Serialize(BoxedValue, SettingType);

        /// <summary>Sets the value (clamped, not saved) from the file's text; false when it doesn't parse.</summary>
        internal bool SetSerializedValue(string text)
        {
            try { SetWithoutSave(ClampValue(ConfigFile.Deserialize(text, SettingType))); return true; }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            { return false; }
        }

        internal abstract void SetWithoutSave(object value);

        internal void WriteTo(StringBuilder text)
        {
            if (Description.Description.Length > 0)
                foreach (string line in Description.Description.Replace("\r", "").Split('\n')) text.AppendLine("## " + line);
            text.AppendLine("# Setting type: " + SettingType.Name);
            text.AppendLine("# Default value: " + ConfigFile.Serialize(DefaultValue, SettingType));
            // For an enum setting with no acceptable-values rule, this stub writes no list of the
            // enum's names, which BepInEx adds as an "# Acceptable values:" line.
            if (Description.AcceptableValues != null) text.AppendLine(Description.AcceptableValues.ToDescriptionString());
            text.AppendLine(Definition.Key + " = " + GetSerializedValue());
        }
    }

    /// <summary>One bound setting of type T.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            _value = (T)DefaultValue;
        }

        /// <summary>Setting clamps the value and, when the file's SaveOnConfigSet is on, saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                T clamped = (T)ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(clamped, _value)) return;
                _value = clamped;
                // Nothing is raised on a change here, while BepInEx's ConfigEntry fires its
                // SettingChanged event, and the file's, when the value changes.
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        internal override void SetWithoutSave(object value) { _value = (T)value; }
    }

    /// <summary>
    /// A .cfg file of settings: <c>[Section]</c> headers, <c>Key = Value</c> lines and <c>#</c>
    /// comments. Values read from the file win over the defaults; those not bound yet are kept
    /// (and saved back) until bound.
    /// </summary>
    public class ConfigFile
    {
        private readonly object _gate = new object();
        private readonly BepInPlugin _owner;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // Read from the file but not bound yet, in file order.
        private readonly List<KeyValuePair<ConfigDefinition, string>> _orphans = new List<KeyValuePair<ConfigDefinition, string>>();

        public string ConfigFilePath { get; }
        /// <summary>Whether setting a value (and binding a new setting) saves the file. On by default.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Reads the file if it exists; with saveOnInit, a missing file is written at once.</summary>
        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        /// <summary>
        /// Internal in this stub; in BepInEx this constructor, taking the owner's BepInPlugin, is
        /// public.
        /// </summary>
        internal ConfigFile(string configPath, bool saveOnInit, BepInPlugin owner)
        {
            ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
            _owner = owner;
            if (File.Exists(ConfigFilePath)) Read();
            else if (saveOnInit) Save();
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int equals = line.IndexOf('=');
                if (equals <= 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                _orphans.RemoveAll(o => o.Key == definition);
                _orphans.Add(new KeyValuePair<ConfigDefinition, string>(definition, line.Substring(equals + 1).Trim()));
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        /// <summary>
        /// The setting's entry: the one bound before, or a new one holding the file's value when it
        /// has one and the default otherwise.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!IsSupported(typeof(T))) throw new ArgumentException("Settings of type " + typeof(T).Name + " are not supported.");
            ConfigEntry<T> entry;
            lock (_gate)
            {
                var bound = _entries.FirstOrDefault(e => e.Definition == configDefinition);
                if (bound != null)
                    return bound as ConfigEntry<T> ?? throw new InvalidOperationException(
                        configDefinition + " is already bound as " + bound.SettingType.Name + ".");
                entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                int orphan = _orphans.FindIndex(o => o.Key == configDefinition);
                if (orphan >= 0)
                {
                    if (!entry.SetSerializedValue(_orphans[orphan].Value))
                        Bootstrap.Chainloader.Log.LogWarning("Couldn't read " + configDefinition + " = " + _orphans[orphan].Value +
                            " in " + ConfigFilePath + " as " + typeof(T).Name + ", so the default is used.");
                    _orphans.RemoveAt(orphan);
                }
                _entries.Add(entry);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            lock (_gate) entry = _entries.FirstOrDefault(e => e.Definition == configDefinition) as ConfigEntry<T>;
            return entry != null;
        }

        /// <summary>Writes every bound setting, then those read but not bound yet, section by section.</summary>
        public void Save()
        {
            lock (_gate)
            {
                var text = new StringBuilder();
                if (_owner != null)
                {
                    text.AppendLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version);
                    text.AppendLine("## Plugin GUID: " + _owner.GUID);
                    text.AppendLine();
                }
                // Sections come out in the order they were first bound, then first read, where
                // BepInEx's ConfigFile writes them sorted by name.
                var sections = _entries.Select(e => e.Definition.Section).Concat(_orphans.Select(o => o.Key.Section)).Distinct();
                foreach (string section in sections)
                {
                    text.AppendLine("[" + section + "]");
                    text.AppendLine();
                    foreach (var entry in _entries.Where(e => e.Definition.Section == section))
                    {
                        entry.WriteTo(text);
                        text.AppendLine();
                    }
                    foreach (var orphan in _orphans.Where(o => o.Key.Section == section))
                    {
                        text.AppendLine(orphan.Key.Key + " = " + orphan.Value);
                        text.AppendLine();
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                File.WriteAllText(ConfigFilePath, text.ToString());
            }
        }

        /// <summary>
        /// Only enums, strings, bools and ints can be bound in this stub, so Bind throws for float,
        /// double or long, which BepInEx's type converters accept.
        /// </summary>
        private static bool IsSupported(Type type) =>
            type.IsEnum || type == typeof(string) || type == typeof(bool) || type == typeof(int);

        internal static string Serialize(object value, Type type)
        {
            if (type == typeof(string)) return Escape((string)value ?? "");
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object Deserialize(string text, Type type)
        {
            if (type == typeof(string)) return Unescape(text);
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }

        // Strings keep to one line: backslashes, line breaks and tabs are written as \\, \n, \r, \t.
        private static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

        private static string Unescape(string s)
        {
            var result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char next = i + 1 < s.Length ? s[i + 1] : '\0';
                if (s[i] != '\\' || next == '\0' || "\\nrt".IndexOf(next) < 0) { result.Append(s[i]); continue; }
                result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : '\\');
                i++;
            }
            return result.ToString();
        }
    }
}
