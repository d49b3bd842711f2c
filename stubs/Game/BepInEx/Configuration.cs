// Stand-in for BepInEx 5's configuration entries, written for this project: definitions,
// descriptions, acceptable values and typed entries. The file itself is in ConfigFile.cs.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>A setting's place: its [Section] and Key. Equal when both are equal.</summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            Check(section, "section", '[', ']');
            Check(key, "key", '=', '[');
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }

        private static void Check(string text, string what, char bad1, char bad2)
        {
            if (text == null)
            {
                throw new ArgumentNullException(what);
            }
            if (text.Trim() != text || text.IndexOfAny(new[] { '\n', '\r', '\t', bad1, bad2 }) >= 0)
            {
                throw new ArgumentException("Invalid " + what + " for a setting: '" + text + "'.", what);
            }
        }

        public bool Equals(ConfigDefinition other)
        {
            return !ReferenceEquals(other, null) && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigDefinition);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(Section) * 31 + StringComparer.Ordinal.GetHashCode(Key);
        }

        public static bool operator ==(ConfigDefinition left, ConfigDefinition right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ConfigDefinition left, ConfigDefinition right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Section + "." + Key;
        }
    }

    /// <summary>A setting's description (written as "## " lines) and its acceptable values.</summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }

        public object[] Tags { get; }

        public static ConfigDescription Empty { get; } = new ConfigDescription(string.Empty);
    }

    /// <summary>What values a setting may take.</summary>
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }

        /// <summary>The nearest acceptable value.</summary>
        public abstract object Clamp(object value);

        public abstract bool IsValid(object value);

        /// <summary>The "# Acceptable ..." line written above the setting.</summary>
        public abstract string ToDescriptionString();
    }

    /// <summary>Values from MinValue to MaxValue, both included; others are clamped to the nearer end.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue == null || maxValue == null)
            {
                throw new ArgumentNullException(minValue == null ? nameof(minValue) : nameof(maxValue));
            }
            if (minValue.CompareTo(maxValue) > 0)
            {
                throw new ArgumentException("minValue must not be greater than maxValue.");
            }
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }

        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            if (MaxValue.CompareTo(value) < 0)
            {
                return MaxValue;
            }
            return value;
        }

        public override bool IsValid(object value)
        {
            return value is T && MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable value range: From " + ConfigValues.ToText(MinValue, typeof(T))
                + " to " + ConfigValues.ToText(MaxValue, typeof(T));
        }
    }

    /// <summary>Only the listed values; another value becomes the first of the list.</summary>
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null || acceptableValues.Length == 0)
            {
                throw new ArgumentException("At least one acceptable value is needed.", nameof(acceptableValues));
            }
            AcceptableValues = acceptableValues;
        }

        public virtual T[] AcceptableValues { get; }

        public override object Clamp(object value)
        {
            return IsValid(value) ? value : AcceptableValues[0];
        }

        public override bool IsValid(object value)
        {
            return value is T typed && AcceptableValues.Any(accepted => accepted.Equals(typed));
        }

        public override string ToDescriptionString()
        {
            return "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(value => ConfigValues.ToText(value, typeof(T))));
        }
    }

    /// <summary>A bound setting of a ConfigFile, whatever its type.</summary>
    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile ?? throw new ArgumentNullException(nameof(configFile));
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            SettingType = settingType ?? throw new ArgumentNullException(nameof(settingType));
            if (!ConfigValues.Supports(settingType))
            {
                throw new ArgumentException("Settings of type " + settingType.Name + " are not supported.", nameof(settingType));
            }
            Description = configDescription ?? ConfigDescription.Empty;
            if (Description.AcceptableValues != null && !Description.AcceptableValues.ValueType.IsAssignableFrom(settingType))
            {
                throw new ArgumentException("The acceptable values are of type " + Description.AcceptableValues.ValueType.Name
                    + ", the setting is of type " + settingType.Name + ".");
            }
            DefaultValue = defaultValue;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        public ConfigDescription Description { get; }

        public Type SettingType { get; }

        public object DefaultValue { get; }

        public abstract object BoxedValue { get; set; }

        /// <summary>The value as written in the file.</summary>
        public string GetSerializedValue()
        {
            return ConfigValues.ToText(BoxedValue, SettingType);
        }

        /// <summary>Sets the value from its text in the file; text that does not parse leaves the value as it is.</summary>
        public void SetSerializedValue(string value)
        {
            object parsed;
            if (ConfigValues.TryParse(value, SettingType, out parsed))
            {
                BoxedValue = parsed;
            }
        }

        /// <summary>The value made acceptable by the description's AcceptableValues, if any.</summary>
        protected object ClampValue(object value)
        {
            return Description.AcceptableValues == null ? value : Description.AcceptableValues.Clamp(value);
        }

        /// <summary>Writes the entry's lines: description, type, default, acceptable values, "Key = value".</summary>
        internal void WriteTo(StringBuilder text)
        {
            if (!string.IsNullOrEmpty(Description.Description))
            {
                foreach (string line in Description.Description.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
                {
                    text.Append("## ").Append(line).Append('\n');
                }
            }
            text.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            text.Append("# Default value: ").Append(ConfigValues.ToText(DefaultValue, SettingType)).Append('\n');
            if (Description.AcceptableValues != null)
            {
                text.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
            }
            text.Append(Definition.Key).Append(" = ").Append(GetSerializedValue()).Append('\n');
        }
    }

    /// <summary>A bound setting of type T. Setting Value to a new value fires SettingChanged and saves the file.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            _value = (T)ClampValue(defaultValue);
        }

        /// <summary>Fired after Value changed; the sender is this entry.</summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                T clamped = (T)ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(_value, clamped))
                {
                    return;
                }
                _value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (ConfigFile.SaveOnConfigSet)
                {
                    ConfigFile.Save();
                }
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    /// <summary>Text of the supported setting types: bool, int, float, string and enums.</summary>
    internal static class ConfigValues
    {
        internal static bool Supports(Type type)
        {
            return type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(string) || type.IsEnum;
        }

        internal static string ToText(object value, Type type)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (type == typeof(bool))
            {
                return (bool)value ? "true" : "false";
            }
            if (type == typeof(int))
            {
                return ((int)value).ToString(CultureInfo.InvariantCulture);
            }
            if (type == typeof(float))
            {
                return ((float)value).ToString(CultureInfo.InvariantCulture);
            }
            if (type == typeof(string))
            {
                return Escape((string)value);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            if (text == null)
            {
                return false;
            }
            string trimmed = text.Trim();
            if (type == typeof(bool))
            {
                bool flag;
                if (bool.TryParse(trimmed, out flag))
                {
                    value = flag;
                    return true;
                }
                return false;
            }
            if (type == typeof(int))
            {
                int number;
                if (int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    value = number;
                    return true;
                }
                return false;
            }
            if (type == typeof(float))
            {
                float number;
                if (float.TryParse(trimmed, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
                {
                    value = number;
                    return true;
                }
                return false;
            }
            if (type == typeof(string))
            {
                value = Unescape(trimmed);
                return true;
            }
            if (type.IsEnum)
            {
                object parsed;
                if (trimmed.Length > 0 && Enum.TryParse(type, trimmed, true, out parsed))
                {
                    value = parsed;
                    return true;
                }
                return false;
            }
            return false;
        }

        // A string value stays on its line: backslashes, line breaks and tabs are written as \\, \n, \r, \t.
        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        private static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0)
            {
                return text;
            }
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    result.Append(c);
                    continue;
                }
                char next = text[++i];
                switch (next)
                {
                    case 'n':
                        result.Append('\n');
                        break;
                    case 'r':
                        result.Append('\r');
                        break;
                    case 't':
                        result.Append('\t');
                        break;
                    case '\\':
                        result.Append('\\');
                        break;
                    default:
                        result.Append('\\').Append(next);
                        break;
                }
            }
            return result.ToString();
        }
    }
}
