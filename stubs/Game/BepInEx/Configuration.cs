// Stand-in for BepInEx 5's configuration entries, written for this project: definitions,
// descriptions, acceptable values and typed entries. The file itself is in ConfigFile.cs.

using System;
using System.Collections.Generic;
using System.Globalization;

namespace BepInEx.Configuration
{
    /// <summary>A setting's place: its [Section] and Key. Equal when both are equal.</summary>
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }

        public string Key { get; }

        public override bool Equals(object obj)
        {
            return obj is ConfigDefinition other && Section == other.Section && Key == other.Key;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Section, Key);
        }
    }

    /// <summary>A setting's description (written as a "## " line) and its acceptable values.</summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }

        public AcceptableValueBase AcceptableValues { get; }
    }

    /// <summary>What values a setting may take.</summary>
    public abstract class AcceptableValueBase
    {
        /// <summary>The nearest acceptable value.</summary>
        public abstract object Clamp(object value);
    }

    /// <summary>Values from minValue to maxValue, both included; others are clamped to the nearer end.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        public override object Clamp(object value)
        {
            if (_min.CompareTo(value) > 0)
            {
                return _min;
            }
            return _max.CompareTo(value) < 0 ? _max : value;
        }
    }

    /// <summary>Only the listed values; another value becomes the first of the list.</summary>
    public class AcceptableValueList<T> : AcceptableValueBase
    {
        private readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues)
        {
            _values = acceptableValues;
        }

        public override object Clamp(object value)
        {
            return Array.IndexOf(_values, value) >= 0 ? value : _values[0];
        }
    }

    /// <summary>A bound setting of a ConfigFile, whatever its type.</summary>
    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }

        public ConfigDefinition Definition { get; }

        /// <summary>Null when the setting was bound without one.</summary>
        public ConfigDescription Description { get; }

        public abstract object BoxedValue { get; }

        /// <summary>The value as written in the file: true/false, numbers in the invariant culture, strings as they are.</summary>
        public string GetSerializedValue()
        {
            return BoxedValue is bool flag ? (flag ? "true" : "false") : Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A bound setting of type T. Setting Value to a new value fires SettingChanged and saves the file.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T value, ConfigDescription description)
            : base(configFile, definition, description)
        {
            _value = Clamp(value);
        }

        /// <summary>Fired after Value changed; the sender is this entry.</summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                T clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(_value, clamped))
                {
                    return;
                }
                _value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get { return _value; }
        }

        // The value made acceptable by the description's AcceptableValues, if any.
        private T Clamp(T value)
        {
            return Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
    }
}
