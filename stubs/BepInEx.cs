// Small working replacement for BepInEx: plugin loading, a console logger and real .cfg files.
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
	public static class Paths { public static string ConfigPath; }
	public class PluginInfo { public BaseUnityPlugin Instance; }
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute { public readonly string GUID = GUID, Name = Name, Version = Version; }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute
	{
		public enum DependencyFlags { SoftDependency = 2 }

		public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin() {
			var info = GetType().GetCustomAttribute<BepInPlugin>();
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
		}

		public ConfigFile Config { get; }
		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		public static readonly Dictionary<string, PluginInfo> PluginInfos = new();

		// The host's load call.
		public static T Load<T>() where T : BaseUnityPlugin, new() {
			var info = PluginInfos[typeof(T).GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo();
			return (T)(info.Instance = new GameObject().AddComponent<T>());
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource(string sourceName)
	{
		public void LogInfo(object data) => Console.WriteLine($"[Info:{sourceName}] {data}");
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
		public void LogError(object data) => Console.WriteLine($"[Error:{sourceName}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public record struct ConfigDefinition(string Section, string Key);
	public record struct ConfigDescription(string Description);

	public abstract class ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
	{
		public readonly ConfigDefinition Definition = definition;
		public readonly ConfigDescription Description = description;
		public abstract object BoxedValue { get; set; }
	}

	public class ConfigEntry<T>(ConfigFile file, ConfigDefinition definition, ConfigDescription description, T current) : ConfigEntryBase(definition, description)
	{
		public event EventHandler SettingChanged;

		public T Value {
			get => current;
			set {
				if (Equals(current, value)) return;
				current = value;
				file.Store(this);
				SettingChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override object BoxedValue { get => current; set => Value = (T)value; }
	}

	public class ConfigFile
	{
		readonly string path;
		// Values from the file are kept until bound.
		readonly Dictionary<ConfigDefinition, string> values = new();

		public ConfigFile(string path, bool saveOnInit) {
			this.path = path;
			string section = "";
			if (File.Exists(path))
				foreach (string line in File.ReadAllLines(path)) {
					int equals = line.IndexOf('=');
					if (line.StartsWith("[")) section = line.Trim('[', ']');
					else if (equals > 0) values[new(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
				}
			if (saveOnInit) Save();
		}

		public bool SaveOnConfigSet { get; set; } = true;

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(new(section, key), defaultValue, new(description));

		/// <summary>
		/// Binding a key twice gives a second, separate entry here, while BepInEx returns the entry
		/// already bound; saved text that fails to convert throws here, where BepInEx logs a
		/// warning and keeps the default.
		/// </summary>
		public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description) {
			var value = values.TryGetValue(definition, out var saved) ? (T)TomlTypeConverter.ConvertToValue(saved, typeof(T)) : defaultValue;
			var entry = new ConfigEntry<T>(this, definition, description, value);
			Store(entry);
			return entry;
		}

		internal void Store<T>(ConfigEntry<T> entry) {
			values[entry.Definition] = TomlTypeConverter.ConvertToString(entry.Value, typeof(T));
			if (SaveOnConfigSet) Save();
		}

		/// <summary>
		/// Writes only sections and key = value lines; BepInEx also writes each setting's
		/// description, type and default value as comments.
		/// </summary>
		void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, string.Concat(values.GroupBy(pair => pair.Key.Section).Select(section => $"[{section.Key}]\n\n"
				+ string.Concat(section.Select(pair => $"{pair.Key.Key} = {pair.Value}\n")) + "\n")));
		}
	}

	public class TypeConverter { public Func<object, Type, string> ConvertToString; public Func<string, Type, object> ConvertToObject; }

	public static class TomlTypeConverter
	{
		static readonly Dictionary<Type, TypeConverter> converters = new();

		public static void AddConverter(Type type, TypeConverter converter) => converters[type] = converter;

		internal static string ConvertToString(object value, Type type) =>
			converters.TryGetValue(type, out var converter) ? converter.ConvertToString(value, type) : Convert.ToString(value, CultureInfo.InvariantCulture);

		internal static object ConvertToValue(string text, Type type) =>
			converters.TryGetValue(type, out var converter) ? converter.ConvertToObject(text, type)
			: type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}
}
