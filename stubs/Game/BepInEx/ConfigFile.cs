// Stand-in for BepInEx 5's ConfigFile, written for this project: a text settings file with
// [Section]s, "## " description lines and "Key = value" lines, kept across runs.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A settings file. Values read from the file are taken by Bind; keys read but not bound
    /// (orphans) are written back on Save until Remove drops them. Sections and keys are written
    /// in ordinal order.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _ownerMetadata;

        /// <summary>Reads the file if it exists; otherwise, with saveOnInit, writes it.</summary>
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            _ownerMetadata = ownerMetadata;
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

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description, null));
        }

        /// <summary>Binds a setting: it takes the value read from the file, if any, and the file is saved.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            T value = defaultValue;
            if (_orphans.Remove(definition, out string stored))
            {
                value = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
            }
            var entry = new ConfigEntry<T>(this, definition, value, configDescription);
            _entries[definition] = entry;
            Save();
            return entry;
        }

        /// <summary>Drops a setting, bound or orphan, so that the next Save leaves it out.</summary>
        public void Remove(ConfigDefinition key)
        {
            _entries.Remove(key);
            _orphans.Remove(key);
        }

        // Every "Key = value" line of the file becomes an orphan until it is bound.
        private void Read()
        {
            string section = null;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.StartsWith("#"))
                {
                    _orphans[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>Writes every bound setting and every orphan, UTF-8 without BOM.</summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            text.Append("## Settings file was created by plugin ").Append(_ownerMetadata.Name)
                .Append(" v").Append(_ownerMetadata.Version).Append('\n');
            text.Append("## Plugin GUID: ").Append(_ownerMetadata.GUID).Append('\n');
            text.Append('\n');

            IEnumerable<ConfigDefinition> all = _entries.Keys.Concat(_orphans.Keys);
            foreach (IGrouping<string, ConfigDefinition> section in all.GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(section.Key).Append(']').Append('\n').Append('\n');
                foreach (ConfigDefinition definition in section.OrderBy(d => d.Key, StringComparer.Ordinal))
                {
                    ConfigEntryBase entry;
                    if (_entries.TryGetValue(definition, out entry))
                    {
                        if (!string.IsNullOrEmpty(entry.Description?.Description))
                        {
                            text.Append("## ").Append(entry.Description.Description).Append('\n');
                        }
                        text.Append(definition.Key).Append(" = ").Append(entry.GetSerializedValue()).Append('\n');
                    }
                    else
                    {
                        text.Append(definition.Key).Append(" = ").Append(_orphans[definition]).Append('\n');
                    }
                    text.Append('\n');
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
