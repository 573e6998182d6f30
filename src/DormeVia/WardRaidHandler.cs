/*
 * Changes how player damage to buildings inside an enabled ward works. While the ward is charged,
 * that damage is blocked; once the ward is discharged, the damage is scaled down and can start a
 * raid block. The raid block time is stored in the ward's ZDO through an RPC. While the block
 * lasts, the patches here stop repairs, building placement and interaction with the ward. All live
 * handlers sit in a static list so that a world position can be mapped to its ward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace DormeVia;

internal class WardRaidHandler : MonoBehaviour
{
	private const string LastDamagedTimeKey = "ward_last_building_damaged_time";
	private const string UpdateLastDamagedTimeRpc = "DormeVia_UpdateLastDamageTime_Rpc";
	
	/// <summary>
	/// Minimum seconds of local time between two raid-block RPCs from this client.
	/// </summary>
	private const int UpdateRaidBlockPeriod = 5;
	/// <summary>
	/// Amount of scaled damage that must build up before a notification and a raid block start.
	/// </summary>
	private const int RaidBlockDamageThreshold = 10;
	
	private PrivateArea _area;
	private WardChargesHandler _charges;
	private float _lastUpdatedTime;
	private float _totalDamage;
	
	private void Awake()
	{
		_area = GetComponent<PrivateArea>();
		// Wards without a valid network view get no RPC and never join the list, so position
		// lookups skip them.
		if (_area.m_nview == null || !_area.m_nview.IsValid()) return;

		_area.m_nview.Register(UpdateLastDamagedTimeRpc, RPC_UpdateLastDamagedTime);
		
		_allHandlers.Add(this);
	}

	private void RPC_UpdateLastDamagedTime(long sender)
	{
		_area.m_nview.GetZDO().Set(LastDamagedTimeKey, (float)ZNet.instance.GetTimeSeconds());
	}

	private void Start()
	{
		_charges = GetComponent<WardChargesHandler>();
	}

	private void OnDestroy()
	{
		_allHandlers.Remove(this);
	}

	/// <summary>
	/// Returns true when the damage should be dropped (the prefix then skips WearNTear.Damage) and
	/// false when it should go ahead. Non-player hits are dropped, and so is any player hit while
	/// the ward is charged. A permitted player damaging a ship passes unchanged.
	/// </summary>
	public bool HandleDamage(WearNTear wearNTear, HitData hit)
	{
		if (!_area.IsEnabled()) return false;
		
		if (!hit.HaveAttacker() || !hit.GetAttacker().IsPlayer()) return true;
		
		if (hit.GetAttacker() is not Player attacker) return true;

		if (CommonExtensions.HaveAccess(_area, attacker) && wearNTear.TryGetComponent<Ship>(out _)) return false;

		if (_charges.IsCharged()) return true;
		
		hit.ApplyModifier(Plugin.Configuration.RaidDamageMultiplier.Value);

		// Example with a multiplier of 0.1: two 60-point hits become 6 each, so the total reaches
		// 12, which is above 10. One notification and one raid block fire, and the total restarts
		// at 0.
		_totalDamage += hit.GetTotalDamage();
		
		if (!CommonExtensions.HaveAccess(_area, attacker) && _totalDamage > RaidBlockDamageThreshold)
		{
			RaidNotifications.Instance.OnBuildingDamaged(_area, attacker, hit, wearNTear);
			ActivateRaidBlock();
			_totalDamage = 0;
		}
			
		return false;
	}

	private void ActivateRaidBlock()
	{
		if (Time.time - _lastUpdatedTime > UpdateRaidBlockPeriod)
		{
			_area.m_nview.InvokeRPC(UpdateLastDamagedTimeRpc);
			_lastUpdatedTime = Time.time;
		}
	}

	public bool IsUnderAttack()
	{
		return GetTimeSinceDamaged() < Plugin.Configuration.RaidBlockTime.Value;
	}

	public double GetTimeSinceDamaged()
	{
		// With no stored time, the default of 0 makes the elapsed time equal the whole server
		// time.
		return ZNet.instance.GetTimeSeconds() - _area.m_nview.GetZDO().GetFloat(LastDamagedTimeKey, 0);
	}

	public static bool TryGetHandler(Vector3 point, out WardRaidHandler handler)
	{
		// When wards overlap, the enabled handler that comes first in the list wins.
		handler = _allHandlers.FirstOrDefault(r => r._area.IsEnabled() && r._area.IsInside(point, 0));
		return handler != null;
	}

	private StringBuilder _builder = new StringBuilder();
	
	public string GetHoverText()
	{
		_builder.Clear();
		
		if (IsUnderAttack())
		{
			// For example, a 300-second block with 120 seconds elapsed shows 180 seconds left.
			TimeSpan timeLeft = TimeSpan.FromSeconds(Plugin.Configuration.RaidBlockTime.Value - GetTimeSinceDamaged());
			
			_builder.Append($"\n\n<color=red>$dormevia_under_attack</color>: <color=yellow>{WardUtility.FormatTime(timeLeft)}</color>");
			_builder.Append("\n$dormevia_raid_block_building");
			_builder.Append("\n$dormevia_raid_block_repair");
		}
		
		return Localization.instance.Localize(_builder.ToString());
	}
	
	private static readonly List<WardRaidHandler> _allHandlers = new();
	
	[HarmonyPatch]
	private class Patches
	{
		[HarmonyPostfix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.Awake))]
		static void PrivateArea_Awake(PrivateArea __instance)
		{
			if (__instance.m_ownerFaction == Character.Faction.Players)
			{
				__instance.gameObject.AddComponent<WardRaidHandler>();
			}
		}

		[HarmonyPriority(Priority.Last)]
		[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Damage))]
		[HarmonyPrefix]
		static bool WearNTear_Damage(WearNTear __instance, HitData hit)
		{
			// The original Damage runs when no ward covers the piece or when HandleDamage returns
			// false. In that case it receives the hit already scaled.
			return !TryGetHandler(__instance.transform.position, out WardRaidHandler handler) || !handler.HandleDamage(__instance, hit);
		}
		
		[HarmonyPriority(Priority.First)]
		[HarmonyPrefix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.Interact))]
		static bool PrivateArea_Interact(PrivateArea __instance, Humanoid human)
		{
			if (__instance.TryGetComponent<WardRaidHandler>(out var handler) && handler.IsUnderAttack())
			{
				human.Message(MessageHud.MessageType.Center, "$dormevia_under_attack");
				return false;
			}
			
			return true;
		}
		
		[HarmonyPrefix]
		[HarmonyPatch(typeof(Player), nameof(Player.Repair))]
		static bool Player_Repair(Player __instance)
		{
			if (Player.m_debugMode) return true;
			
			var piece = __instance.GetHoveringPiece();

			if (piece != null && TryGetHandler(piece.transform.position, out WardRaidHandler handler) && handler._area.IsEnabled() && handler.IsUnderAttack())
			{
				__instance.Message(MessageHud.MessageType.Center, "$dormevia_under_attack");
				return false;
			}

			return true;
		}
		
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
		static void Player_UpdatePlacementGhost(Player __instance)
		{
			if (Player.m_debugMode) return;
			
			if (__instance.m_placementGhost != null && TryGetHandler(__instance.m_placementGhost.transform.position, out WardRaidHandler handler) && handler.IsUnderAttack())
			{
				// Marks the spot as a no-build zone for the placement logic. The PlacePiece
				// postfix below only shows the message.
				__instance.m_placementStatus = Player.PlacementStatus.NoBuildZone;
			}
		}
		
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
		static void Player_PlacePiece(Player __instance)
		{
			if (Player.m_debugMode) return;
			
			if (__instance.m_placementGhost != null && TryGetHandler(__instance.m_placementGhost.transform.position, out WardRaidHandler handler) && handler.IsUnderAttack())
			{
				__instance.Message(MessageHud.MessageType.Center, "$dormevia_under_attack");
			}
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.GetHoverText))]
		static void PrivateArea_GetHoverText(PrivateArea __instance, ref string __result)
		{
			if (__instance.TryGetComponent<WardRaidHandler>(out var handler))
			{
				__result += handler.GetHoverText();
			}
		}
	}
}
