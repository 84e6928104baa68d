// Plain stand-in for BepInEx's ConfigFile: reads and writes the settings file ("[Section]" lines,
// "Key = Value" lines, "#" comments). Keys read but not bound yet wait in OrphanedEntries; Bind
// takes its key out of them, Save writes the bound entries and the orphans.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string configFilePath, bool saveOnInit)
        {
            ConfigFilePath = configFilePath;
            if (File.Exists(configFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var bound))
            {
                return (ConfigEntry<T>)bound;
            }
            var entry = new ConfigEntry<T>(definition, defaultValue, configDescription);
            if (OrphanedEntries.TryGetValue(definition, out var saved))
            {
                OrphanedEntries.Remove(definition);
                entry.Deserialize(saved);
            }
            entries.Add(definition, entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            // BepInEx clears OrphanedEntries before reading and raises ConfigReloaded after; this
            // stub keeps old orphans, so a key gone from the file comes back on Save.
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var equals = line.IndexOf('=');
                if (equals < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                var value = line.Substring(equals + 1).Trim();
                if (entries.TryGetValue(definition, out var entry))
                {
                    entry.Deserialize(value);
                }
                else
                {
                    OrphanedEntries[definition] = value;
                }
            }
        }

        public void Save()
        {
            // BepInEx also writes a header naming the owning plug-in, and above each setting its
            // description after "## ", its type and its default; this stub writes only "# " and
            // the description.
            var lines = new List<string>();
            var values = entries.Select(pair => (pair.Key, Value: pair.Value.Serialize(), Text: pair.Value.Description?.Description))
                .Concat(OrphanedEntries.Select(pair => (pair.Key, pair.Value, Text: (string)null)));
            foreach (var section in values.GroupBy(item => item.Key.Section).OrderBy(group => group.Key, System.StringComparer.Ordinal))
            {
                lines.Add("[" + section.Key + "]");
                lines.Add("");
                foreach (var item in section)
                {
                    if (item.Text != null) lines.Add("# " + item.Text);
                    lines.Add(item.Key.Key + " = " + item.Value);
                    lines.Add("");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
