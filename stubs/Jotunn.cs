// Stand-in for Jotunn's localization: texts added per language reach the game's Localization.
using System.Text.Json;

namespace Jotunn.Entities
{
	public class CustomLocalization
	{
		public readonly Dictionary<string, Dictionary<string, string>> m_texts = new();
		public void AddJsonFile(string language, string content) => m_texts[language] = JsonSerializer.Deserialize<Dictionary<string, string>>(content);
	}
}

namespace Jotunn.Managers
{
	public class LocalizationManager
	{
		public static LocalizationManager Instance { get; } = new();
		public void AddLocalization(Entities.CustomLocalization localization) => Localization.instance.m_localizations.Add(localization);
	}
}

// src/ imports these namespaces too; nothing of them is used.
namespace Jotunn.Utils { class Unused; }

namespace Jotunn.Configs { class Unused; }
