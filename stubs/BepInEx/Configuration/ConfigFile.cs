// Replacement for BepInEx's ConfigFile: a .cfg file of [Section] and "Key = value" lines, read when made, written on Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _configPath;

        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        // Values read from the file and not bound yet; kept so a save does not drop them.
        private readonly Dictionary<(string Section, string Key), string> _orphans = new Dictionary<(string, string), string>();

        /// <summary>
        /// With saveOnInit this stub saves even over an existing file, losing its comments; BepInEx
        /// saves at construction only when no file exists.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            _configPath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
                {
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (!line.StartsWith("#") && equals > 0)
                    {
                        _orphans[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                    }
                }
            }

            if (saveOnInit)
            {
                Save();
            }
        }

        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>
        /// Names and types go unchecked here; BepInEx throws an ArgumentException for a type its
        /// converter does not support and for a section or key holding characters the file format
        /// reserves.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntryBase bound = _entries.Find(e => e.Section == section && e.Key == key);
            if (bound != null)
            {
                return (ConfigEntry<T>)bound;
            }

            T value = defaultValue;
            if (_orphans.TryGetValue((section, key), out string text))
            {
                _orphans.Remove((section, key));
                try
                {
                    value = (T)TomlTypeConverter.ConvertToValue(text, typeof(T));
                }
                catch (Exception)
                {
                    // An unreadable value falls back to the default, which the next save writes over it.
                }
            }

            var entry = new ConfigEntry<T>(this, section, key, defaultValue, value, configDescription);
            _entries.Add(entry);
            if (SaveOnConfigSet)
            {
                Save();
            }

            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (string section in _entries.Select(e => e.Section).Concat(_orphans.Keys.Select(k => k.Section)).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                text.AppendLine($"[{section}]").AppendLine();
                foreach (ConfigEntryBase entry in _entries.Where(e => e.Section == section))
                {
                    if (!string.IsNullOrEmpty(entry.Description?.Description))
                    {
                        text.AppendLine("## " + entry.Description.Description.Replace("\n", "\n## "));
                    }

                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + TomlTypeConverter.ConvertToString(entry.DefaultValue));
                    if (entry.Description?.AcceptableValues != null)
                    {
                        text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    else if (entry.SettingType.IsEnum)
                    {
                        // Flags enums get no note on combining values, which BepInEx adds.
                        text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(entry.SettingType)));
                    }

                    text.AppendLine($"{entry.Key} = {TomlTypeConverter.ConvertToString(entry.BoxedValue)}").AppendLine();
                }

                foreach (var orphan in _orphans.Where(o => o.Key.Section == section))
                {
                    text.AppendLine($"{orphan.Key.Key} = {orphan.Value}").AppendLine();
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_configPath));
            File.WriteAllText(_configPath, text.ToString());
        }
    }
}
