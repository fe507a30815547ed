// Stand-in for the plug-in loader (BepInEx): the plug-in base class with its logger and config
// file, the plug-in attributes and the config path. Loading a plug-in is AddComponent of its class
// on a new GameObject, as the host does it.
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
        public string GUID { get; }
        public string Name { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid) { }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the working directory, made when first asked for.</summary>
        public static string ConfigPath { get; } = Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config")).FullName;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints each line to standard output with its level and source.</summary>
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigFile File;
        T value;
        public T Value
        {
            get => value;
            set { this.value = value; File.Save(); }
        }
        internal void Load(T v) => value = v;
        internal override string Text => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The plug-in's .cfg file: one `key = value` line per entry under its [section], read when an
    /// entry is bound and written whenever a value changes.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!System.IO.File.Exists(path)) return;
            string section = "";
            foreach (var raw in System.IO.File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is int eq && eq > 0)
                    stored[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            var entry = new ConfigEntry<T> { File = this, Section = section, Key = key, Description = description };
            T v = defaultValue;
            // A value that does not parse falls back to the default.
            if (stored.TryGetValue((section, key), out var text))
                try { v = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); } catch (FormatException) { }
            entry.Load(v);
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description)) lines.Add("# " + e.Description);
                    lines.Add($"{e.Key} = {e.Text}");
                }
                lines.Add("");
            }
            System.IO.File.WriteAllLines(path, lines);
        }
    }
}
