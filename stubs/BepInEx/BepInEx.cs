// Stand-in for BepInEx 5: Paths under a root the host picks, BaseUnityPlugin, a config file that really writes its
// .cfg and reads it back, a log that writes to the console, and a Chainloader that starts plugin classes the way
// BepInEx does (one manager GameObject, each plugin a component on it, registered under its GUID).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public static class Paths
    {
        public static string BepInExRootPath { get; private set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");

        /// <summary>Puts BepInEx (its config and plugins folders) under a game folder the host picks.</summary>
        public static void SetGameRoot(string root)
        {
            BepInExRootPath = Path.Combine(root, "BepInEx");
            Directory.CreateDirectory(ConfigPath);
            Directory.CreateDirectory(PluginPath);
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>(), Instance = this, Location = GetType().Assembly.Location };
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), true);
        }
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        private static GameObject manager;

        /// <summary>Starts each plugin class as BepInEx does: a component on the manager object, Awake running at once.</summary>
        public static void Start(params Type[] plugins)
        {
            if (manager == null)
            {
                manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(manager);
            }
            foreach (Type type in plugins)
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                // Only the GUID is checked here. BepInEx would also find the plugin classes in the
                // plugins folder and look at their BepInDependency, BepInIncompatibility and
                // BepInProcess attributes before loading them; this stub takes the classes as
                // given and reads none of those attributes.
                if (metadata == null || PluginInfos.ContainsKey(metadata.GUID)) continue;
                Logger.CreateLogSource("BepInEx").LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                // The plugin is registered only after AddComponent has run its Awake, so during
                // Awake it is not yet in PluginInfos; BepInEx puts the plugin's info in
                // PluginInfos before it adds the component.
                var plugin = (BaseUnityPlugin)manager.AddComponent(type);
                PluginInfos[metadata.GUID] = plugin.Info;
            }
        }

        /// <summary>Forgets every plugin, for a fresh start of the game.</summary>
        public static void Reset()
        {
            PluginInfos.Clear();
            manager = null;
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void Log(LogLevel level, object data)
        {
            string line = $"[{level,-7}:{SourceName,10}] {data}";
            lock (Logger.Written) Logger.Written.Add(line);
            if (Logger.ToConsole) Console.WriteLine(line);
        }
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        /// <summary>Every line the log has written, as BepInEx's LogOutput.log keeps them.</summary>
        public static readonly List<string> Written = new List<string>();
        public static bool ToConsole { get; set; } = true;
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// No check that the minimum is below the maximum; BepInEx's constructor throws an
        /// ArgumentException when it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The tags are dropped here, while BepInEx keeps them in a Tags property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    /// <summary>
    /// Carries nothing here; in BepInEx it carries ChangedSetting, the entry that changed.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs { }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        { ConfigFile = file; Definition = definition; SettingType = settingType; DefaultValue = defaultValue; Description = description; }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ToText(BoxedValue);
        public void SetSerializedValue(string text)
        {
            try { BoxedValue = TomlTypeConverter.FromText(text, SettingType); }
            catch (Exception) { /* BepInEx keeps the value when the file's text cannot be read */ }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { value = Clamped(defaultValue); }
        public T Value
        {
            get => value;
            set
            {
                T clamped = Clamped(value);
                if (Equals(this.value, clamped)) return;
                this.value = clamped;
                ConfigFile.Changed();
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        private T Clamped(T given) => Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(given) : given;
    }

    internal static class TomlTypeConverter
    {
        internal static string ToText(object value) => value switch
        {
            bool yes => yes ? "true" : "false",
            float number => number.ToString(CultureInfo.InvariantCulture),
            double number => number.ToString(CultureInfo.InvariantCulture),
            null => "",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        internal static object FromText(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            if (type == typeof(bool)) return bool.Parse(text.Trim());
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase known)) return (ConfigEntry<T>)known;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            entries[(section, key)] = entry;
            if (read.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            // Saves even when SaveOnConfigSet is off, whereas BepInEx's Bind saves only when it is
            // on.
            Save();
            return entry;
        }

        internal void Changed()
        {
            if (SaveOnConfigSet) Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs());
        }

        /// <summary>Reads the file's values again; bound settings take them.</summary>
        public void Reload()
        {
            read.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int split = line.IndexOf('=');
                    read[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                }
            }
            foreach (var entry in entries) if (read.TryGetValue(entry.Key, out string text)) entry.Value.SetSerializedValue(text);
        }

        public void Save()
        {
            var file = new StringBuilder();
            // Only bound settings are written, so a value in the file for a key that no plugin has
            // bound is lost on the next save; BepInEx writes such orphaned values back into the
            // file.
            foreach (var section in entries.Values.GroupBy(entry => entry.Definition.Section).OrderBy(group => group.Key, StringComparer.Ordinal))
            {
                file.Append('[').Append(section.Key).Append("]\n\n");
                foreach (ConfigEntryBase entry in section)
                {
                    if (!string.IsNullOrEmpty(entry.Description?.Description)) file.Append("## ").Append(entry.Description.Description.Replace("\n", "\n## ")).Append('\n');
                    file.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                    file.Append("# Default value: ").Append(TomlTypeConverter.ToText(entry.DefaultValue)).Append('\n');
                    // Only enum settings get a line of acceptable values; BepInEx also writes the
                    // range of an AcceptableValueRange.
                    if (entry.SettingType.IsEnum) file.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(entry.SettingType))).Append('\n');
                    file.Append(entry.Definition.Key).Append(" = ").Append(entry.GetSerializedValue()).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, file.ToString());
        }
    }
}
