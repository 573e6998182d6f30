/*
 * Routes errors to the plugin's logger. CreateInstance must run before Error, which otherwise
 * calls through a null logger.
 */
using BepInEx.Logging;

namespace DormeVia;

internal static class Log
{
	private static ManualLogSource _logger;

	public static void CreateInstance(ManualLogSource logger) => _logger = logger;

	public static void Error(object message) => _logger.LogError(message);
}
