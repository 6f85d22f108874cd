/*
 * Stand-in for the BepInEx plug-in loader (BaseUnityPlugin, Chainloader, Paths) and a small working replacement for its
 * config file (BepInEx.Configuration): BaseUnityPlugin.Config is <current folder>/BepInEx/config/<GUID>.cfg, and Bind
 * reads an entry from it, or keeps the default where the entry is absent or doesn't parse, and writes the file back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are dropped here; BepInEx's attribute keeps both as properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        /// <summary>
        /// Both arguments are dropped here, so no dependency is checked or ordered; BepInEx's
        /// Chainloader sorts plug-ins by these attributes and skips one whose hard dependency is
        /// missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }
    }

    public static class Paths
    {
        public static string ConfigPath
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }
        }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }

        public ConfigFile Config { get; private set; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

        /// <summary>Loads the plug-ins in the order given, each listed before its Awake runs.</summary>
        public static void LoadPlugins(params Type[] pluginTypes)
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            foreach (Type pluginType in pluginTypes)
            {
                PluginInfo info = new PluginInfo();
                PluginInfos[pluginType.GetCustomAttribute<BepInPlugin>().GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(pluginType);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; private set; }
        public string Key { get; private set; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx it also raises SettingChanged and can save
        /// the file.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue
        {
            get { return Value; }
        }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> readValues = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            path = configPath;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && equals > 0)
                {
                    readValues[section + "\n" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here; BepInEx returns the
        /// entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Definition = configDefinition, Description = configDescription, Value = defaultValue };
            string text;
            if (readValues.TryGetValue(configDefinition.Section + "\n" + configDefinition.Key, out text))
            {
                try
                {
                    entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    // A value that doesn't parse leaves the default in place.
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (ConfigEntryBase entry in entries)
            {
                text.Append("[" + entry.Definition.Section + "]\n");
                if (!string.IsNullOrEmpty(entry.Description?.Description))
                {
                    text.Append("## " + entry.Description.Description + "\n");
                }
                text.Append(entry.Definition.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture) + "\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }
}
