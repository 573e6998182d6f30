/*
 * Reads an embedded resource as text, taking the first resource whose name ends with the given
 * suffix; if no name matches, First throws.
 */
using System.Reflection;

namespace DormeVia;

internal static class Helper
{
	public static string LoadTextFromResources(string name)
	{
		var assembly = Assembly.GetExecutingAssembly();
		using var stream = assembly.GetManifestResourceStream(assembly.GetManifestResourceNames().First(n => n.EndsWith(name)));
		return new StreamReader(stream).ReadToEnd();
	}
}
