/*
 * Added to every player-faction ward during Awake, and sets both the ward's protection radius and
 * its area marker to the configured Radius. The value is read once, so a later config change
 * reaches only wards that wake afterwards.
 */
using HarmonyLib;
using UnityEngine;

namespace DormeVia;

internal class WardLevelHandler : MonoBehaviour
{
	private PrivateArea _area;

	private void Awake()
	{
		_area = GetComponent<PrivateArea>();
		SetRadius(Plugin.Configuration.Radius.Value); 
	}

	private void SetRadius(float radius)
	{
		_area.m_radius = radius;
		_area.m_areaMarker.m_radius = radius;
	}

	[HarmonyPatch]
	private class Patches
	{
		[HarmonyPostfix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.Awake))]
		static void PrivateArea_Awake(PrivateArea __instance)
		{
			if (__instance.m_ownerFaction == Character.Faction.Players)
			{
				__instance.gameObject.AddComponent<WardLevelHandler>();
			}
		}
	}
}
