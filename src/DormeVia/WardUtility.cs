/*
 * Finds the first enabled ward of a faction that reaches a point, and prints durations as
 * hours:minutes:seconds.
 */
using UnityEngine;

namespace DormeVia;

internal static class WardUtility
{
	public static bool TryGetActiveWard(Vector3 point, Character.Faction faction, float radius, out PrivateArea area)
	{
		area = PrivateArea.m_allAreas.FirstOrDefault(a => a.m_ownerFaction == faction && a.IsEnabled() && a.IsInside(point, radius));
		return area != null;
	}

	public static string FormatTime(TimeSpan time)
	{
		// Rounding first keeps 59.6 seconds from showing as 0:00:59. Hours are not wrapped at a
		// day, so 90000 seconds prints 25:00:00.
		time = TimeSpan.FromSeconds(Math.Round(time.TotalSeconds));
		return $"{(int)time.TotalHours}:{time:mm\\:ss}";
	}
}
