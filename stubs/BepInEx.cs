// Stand-in for BepInEx, the plug-in loader (not served by any registry here): the plug-in base class, its
// attributes and the settings file, which BepInEx keeps at BepInEx/config/<GUID>.cfg under the game's folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        public BepInDependency(string guid) { DependencyGUID = guid; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        [NonSerialized] ConfigFile _config;

        /// <summary>
        /// The path is rooted at the current directory, which need not be the game's folder that
        /// BepInEx uses.
        /// </summary>
        public ConfigFile Config => _config ??= new ConfigFile(Path.Combine(
            Directory.GetCurrentDirectory(), "BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value only stores it; in BepInEx it also raises SettingChanged and, with
        /// SaveOnConfigSet left on, saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        readonly Dictionary<(string, string), string> _values = new Dictionary<(string, string), string>();
        readonly List<(string section, string key, Func<string> text)> _entries = new List<(string, string, Func<string>)>();

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                    _values[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Binding a key twice here adds a second entry and a second line when saved; BepInEx
        /// returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            var entry = new ConfigEntry<T> { Value = defaultValue };
            bool inFile = _values.TryGetValue((section, key), out var text);
            if (inFile) entry.Value = (T)converter.ConvertFromInvariantString(text);
            _entries.Add((section, key, () =>
                $"## {description}\n# Setting type: {typeof(T).Name}\n# Default value: {converter.ConvertToInvariantString(defaultValue)}\n" +
                $"{key} = {converter.ConvertToInvariantString(entry.Value)}\n"));
            if (!inFile) Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var orphans = _values.Where(v => !_entries.Any(e => (e.section, e.key) == v.Key))
                .Select(v => (v.Key.Item1, v.Key.Item2, (Func<string>)(() => $"{v.Key.Item2} = {v.Value}\n")));
            var text = string.Join("\n", _entries.Concat(orphans).GroupBy(e => e.Item1)
                .Select(g => $"[{g.Key}]\n\n" + string.Join("\n", g.Select(e => e.Item3()))));
            File.WriteAllText(ConfigFilePath, text);
        }
    }
}
