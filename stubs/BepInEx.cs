// Stand-in for the BepInEx mod loader: the plug-in base class and attribute, an in-memory config file and a console log.
using System.Globalization;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	public class BepInPlugin(string GUID, string Name, string Version) : Attribute
	{
		public readonly string GUID = GUID, Name = Name, Version = Version;
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		public ConfigFile Config { get; } = new();
		public ManualLogSource Logger { get; } = new();
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		/// <summary>
		/// Writes straight to the console, unlike BepInEx, which hands the message to its
		/// registered log listeners.
		/// </summary>
		public void LogError(object data) => Console.WriteLine($"[Error] {data}");
	}
}

namespace BepInEx.Configuration
{
	public record ConfigDefinition(string Section, string Key);

	public record ConfigDescription(string Description);

	public class ConfigEntryBase
	{
		public ConfigDefinition Definition;
		public object BoxedValue;
		public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
		public void SetSerializedValue(string value) => BoxedValue = Convert.ChangeType(value, BoxedValue.GetType(), CultureInfo.InvariantCulture);
	}

	public class ConfigEntry<T> : ConfigEntryBase
	{
		public T Value { get => (T)BoxedValue; set => BoxedValue = value; }
	}

	public class ConfigFile : Dictionary<ConfigDefinition, ConfigEntryBase>
	{
		public bool SaveOnConfigSet;

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
		{
			var entry = new ConfigEntry<T> { Definition = new(section, key), BoxedValue = defaultValue };
			// Binding the same section and key again replaces the entry, whereas BepInEx returns
			// the entry already bound.
			this[entry.Definition] = entry;
			return entry;
		}
	}
}
