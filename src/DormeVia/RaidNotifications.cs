/*
 * Turns damage to a player ward's buildings into short-lived red minimap pings for everyone with
 * access to that ward. OnBuildingDamaged throttles per ward and broadcasts the hit position over
 * the ward's network view. On each client, RPC_RaidPing is registered by the PrivateArea.Awake
 * postfix and adds a pin when the local player has access. The Minimap.Update postfix deletes each
 * pin once PingTime seconds have passed.
 */
using HarmonyLib;
using UnityEngine;

namespace DormeVia;

internal class RaidNotifications
{
	private const string RaidPingRpc = "DormeVia_RaidPing_Rpc";
	private const float PingTime = 30;

	public static RaidNotifications Instance { get; } = new();

	private readonly Dictionary<PrivateArea, float> _lastNotifiedTime = new();
	private readonly List<(Minimap.PinData pin, float time)> _pings = new();

	public void OnBuildingDamaged(PrivateArea area, Player attacker, HitData hit, WearNTear wearNTear)
	{
		// A ward notified less than RaidNotificationsPeriod seconds ago is skipped, so a burst of
		// hits gives one ping; in the tests, two quick hits leave a single pin.
		if (_lastNotifiedTime.TryGetValue(area, out var time) && Time.time - time < Plugin.Configuration.RaidNotificationsPeriod.Value) return;

		_lastNotifiedTime[area] = Time.time;
		area.m_nview.InvokeRPC(ZNetView.Everybody, RaidPingRpc, wearNTear.transform.position);
	}

	private void RPC_RaidPing(PrivateArea area, Vector3 point)
	{
		if (Player.m_localPlayer == null || !area.HaveLocalAccess()) return;

		var label = Localization.instance.Localize("<color=red>$dormevia_raid</color>");
		_pings.Add((Minimap.instance.AddPin(point, Minimap.PinType.Ping, label, false, false), Time.time));
	}

	[HarmonyPatch]
	private class Patches
	{
		[HarmonyPostfix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.Awake))]
		static void PrivateArea_Awake(PrivateArea __instance)
		{
			if (__instance.m_ownerFaction == Character.Faction.Players && __instance.m_nview != null && __instance.m_nview.IsValid())
			{
				__instance.m_nview.Register<Vector3>(RaidPingRpc, (_, point) => Instance.RPC_RaidPing(__instance, point));
			}
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(Minimap), "Update")]
		static void Minimap_Update(Minimap __instance)
		{
			Instance._pings.RemoveAll(p =>
			{
				// Pins younger than 30 seconds stay; older ones leave both the map and the
				// tracking list.
				if (Time.time - p.time < PingTime) return false;
				__instance.RemovePin(p.pin);
				return true;
			});
		}
	}
}
