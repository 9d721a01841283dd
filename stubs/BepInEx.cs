// Stand-in for the BepInEx mod loader: not the loader, only the plug-in base class, its attribute,
// the config file and the log source that the plug-in calls. The config file is read from
// BepInEx/config/<GUID>.cfg below the working folder; a setting it lacks keeps its default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// Unlike BepInEx, whose ConfigFile writes the file and saves each bound setting's default
        /// into it, this stub only reads the file and never creates or writes it.
        /// </summary>
        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;

            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int eq = line.IndexOf('=');
                if (eq > 0) _values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (_values.TryGetValue(section + "." + key, out string text))
            {
                value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }

            // A value outside the acceptable ones falls back to the default.
            if (configDescription.AcceptableValues != null && !configDescription.AcceptableValues.IsValid(value))
            {
                // BepInEx clamps an unacceptable value instead, and for an AcceptableValueList
                // that gives the list's first value rather than the default.
                value = defaultValue;
            }

            return new ConfigEntry<T> { Value = value };
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here raises no change event and saves nothing, unlike BepInEx.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) =>
            AcceptableValues = acceptableValues;

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract bool IsValid(object value);
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues) => _values = acceptableValues;

        public override bool IsValid(object value) => value is T v && _values.Contains(v);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string _source;

        public ManualLogSource(string sourceName) => _source = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   : {_source}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  : {_source}] {data}");
    }
}
