/*
 * Lets a player with access to a ward toggle a lasting display of its radius marker with H while
 * standing inside it. A repeating timer redraws the marker every 0.4 seconds while the toggle is
 * on, and a hover-text postfix adds the key hint. The toggle is local to this component and is
 * never sent over the network.
 */
using HarmonyLib;
using UnityEngine;

namespace DormeVia;

internal class WardRadiusHandler : MonoBehaviour
{
	public const KeyCode ToggleKey = KeyCode.H;
	
	private PrivateArea _area;
	public bool ShowMarker { get; private set;}

	private void Awake()
	{
		_area = GetComponent<PrivateArea>();
		
		InvokeRepeating(nameof(ShowRadiusIfNeeded), 0, 0.4f);
	}

	private void ShowRadiusIfNeeded()
	{
		// HaveLocalAccess checks for a local player first, so the short-circuit stops the position
		// lookup from running without one.
		if (ShowMarker && HaveLocalAccess() && _area.IsInside(Player.m_localPlayer.transform.position, 0))
		{
			_area.ShowAreaMarker();
		}
	}

	public string GetHoverText()
	{
		if (!_area.IsEnabled() || !HaveLocalAccess())
			return string.Empty;
		
		string action = ShowMarker ? "$dormevia_hide_radius" : "$dormevia_show_radius";

		return Localization.instance.Localize($"\n\n[<color=yellow>{ToggleKey}</color>] {action} ");
	}

	private void LateUpdate()
	{
		if (HaveLocalAccess() && Player.m_localPlayer.TakeInput() && Input.GetKeyDown(ToggleKey) && _area.IsInside(Player.m_localPlayer.transform.position, 0))
		{
			ShowMarker = !ShowMarker;
		}
	}

	private bool HaveLocalAccess()
	{
		return Player.m_localPlayer != null && (_area.HaveLocalAccess() || Player.m_debugMode);
	}
	
	[HarmonyPatch]
	private class Patches
	{
		[HarmonyPostfix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.Awake))]
		static void PrivateArea_Awake(PrivateArea __instance)
		{
			// Only wards with a valid network view get the handler; it isn't limited to the player
			// faction.
			if (__instance.m_nview != null && __instance.m_nview.IsValid())
			{
				__instance.gameObject.AddComponent<WardRadiusHandler>();
			}
		}
		
		[HarmonyPostfix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.GetHoverText))]
		static void PrivateArea_GetHoverText(PrivateArea __instance, ref string __result)
		{
			if (__instance.TryGetComponent<WardRadiusHandler>(out var handler))
			{
				__result += handler.GetHoverText();
			}
		}
	}
}
