// Stand-in for BepInEx 5's ConfigFile, written for this project: a text settings file with
// [Section]s, "## " description lines and "Key = value" lines, kept across runs.

using System;
using System.Collections.Generic;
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
        private readonly object _lock = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _ownerMetadata;

        /// <summary>Reads the file if it exists; otherwise, with saveOnInit, writes it.</summary>
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            if (string.IsNullOrEmpty(configPath))
            {
                throw new ArgumentException("The settings file's path must be given.", nameof(configPath));
            }
            ConfigFilePath = Path.GetFullPath(configPath);
            _ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>When true (the default), binding a new setting or changing a value saves the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>The bound settings.</summary>
        public ICollection<ConfigDefinition> Keys
        {
            get
            {
                lock (_lock)
                {
                    return _entries.Keys.ToList();
                }
            }
        }

        public ConfigEntryBase this[ConfigDefinition key]
        {
            get
            {
                lock (_lock)
                {
                    return _entries[key];
                }
            }
        }

        public bool ContainsKey(ConfigDefinition key)
        {
            lock (_lock)
            {
                return _entries.ContainsKey(key);
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Binds a setting. A setting already bound is answered as it is; a new one takes the value
        /// read from the file (the default when that does not parse) and, with SaveOnConfigSet,
        /// saves the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (configDefinition == null)
            {
                throw new ArgumentNullException(nameof(configDefinition));
            }
            ConfigEntry<T> entry;
            lock (_lock)
            {
                ConfigEntryBase existing;
                if (_entries.TryGetValue(configDefinition, out existing))
                {
                    entry = existing as ConfigEntry<T>;
                    if (entry == null)
                    {
                        throw new ArgumentException("Setting " + configDefinition + " is already bound with type " + existing.SettingType.Name + ".");
                    }
                    return entry;
                }

                entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                string stored;
                if (_orphans.TryGetValue(configDefinition, out stored))
                {
                    // Read from the file: take its value without firing events or saving.
                    bool save = SaveOnConfigSet;
                    SaveOnConfigSet = false;
                    try
                    {
                        entry.SetSerializedValue(stored);
                    }
                    finally
                    {
                        SaveOnConfigSet = save;
                    }
                    _orphans.Remove(configDefinition);
                }
                _entries.Add(configDefinition, entry);
            }
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        /// <summary>Drops a setting, bound or orphan, so that the next Save leaves it out. True if there was one.</summary>
        public bool Remove(ConfigDefinition key)
        {
            lock (_lock)
            {
                bool bound = _entries.Remove(key);
                bool orphan = _orphans.Remove(key);
                return bound || orphan;
            }
        }

        /// <summary>Reads the file again: bound settings take its values, the other keys become orphans.</summary>
        public void Reload()
        {
            lock (_lock)
            {
                _orphans.Clear();
                string section = null;
                bool save = SaveOnConfigSet;
                SaveOnConfigSet = false;
                try
                {
                    foreach (string raw in File.ReadAllLines(ConfigFilePath, Encoding.UTF8))
                    {
                        string line = raw.Trim();
                        if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                        {
                            section = line.Substring(1, line.Length - 2).Trim();
                            continue;
                        }
                        int equals = line.IndexOf('=');
                        if (equals <= 0 || section == null)
                        {
                            continue;
                        }
                        ConfigDefinition definition;
                        try
                        {
                            definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                        }
                        catch (ArgumentException)
                        {
                            continue;
                        }
                        string value = line.Substring(equals + 1).Trim();
                        ConfigEntryBase entry;
                        if (_entries.TryGetValue(definition, out entry))
                        {
                            entry.SetSerializedValue(value);
                        }
                        else
                        {
                            _orphans[definition] = value;
                        }
                    }
                }
                finally
                {
                    SaveOnConfigSet = save;
                }
            }
        }

        /// <summary>Writes every bound setting and every orphan, UTF-8 without BOM.</summary>
        public void Save()
        {
            lock (_lock)
            {
                StringBuilder text = new StringBuilder();
                if (_ownerMetadata != null)
                {
                    text.Append("## Settings file was created by plugin ").Append(_ownerMetadata.Name)
                        .Append(" v").Append(_ownerMetadata.Version).Append('\n');
                    text.Append("## Plugin GUID: ").Append(_ownerMetadata.GUID).Append('\n');
                    text.Append('\n');
                }

                IEnumerable<ConfigDefinition> all = _entries.Keys.Concat(_orphans.Keys);
                foreach (IGrouping<string, ConfigDefinition> section in all.GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    text.Append('[').Append(section.Key).Append(']').Append('\n').Append('\n');
                    foreach (ConfigDefinition definition in section.OrderBy(d => d.Key, StringComparer.Ordinal))
                    {
                        ConfigEntryBase entry;
                        if (_entries.TryGetValue(definition, out entry))
                        {
                            entry.WriteTo(text);
                        }
                        else
                        {
                            text.Append(definition.Key).Append(" = ").Append(_orphans[definition]).Append('\n');
                        }
                        text.Append('\n');
                    }
                }

                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
            }
        }
    }
}
