/*
 * Attaches a WardAccessHandler to doors, containers, portals, beehives, fermenters and
 * incinerators, so that a ward's creator can override who may use each one. While one of these
 * objects runs an interaction or hover-text method, a prefix stores its handler in a shared static
 * field and a finalizer clears it. In between, the patched PrivateArea.CheckAccess answers from
 * that handler instead of from the ward's own permission list. A second class cycles the stored
 * access type on alternate interact and adds the current setting, or a permitted or locked notice,
 * to the hover text.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace DormeVia.Access;

[HarmonyPatch]
internal class AccessPatches
{
	/// <summary>
	/// This is a finalizer, so the handler is added even if the original Awake throws. Containers
	/// marked Private, or that don't check guard stones, get no handler, so the ward never governs
	/// them. Incinerators get a handler whose access type can't be changed.
	/// </summary>
	[HarmonyPatch(typeof(Fermenter), "Awake")]
	[HarmonyPatch(typeof(Beehive), "Awake")]
	[HarmonyPatch(typeof(TeleportWorld), "Awake")]
	[HarmonyPatch(typeof(Incinerator), "Awake")]
	[HarmonyPatch(typeof(Container), "Awake")]
	[HarmonyPatch(typeof(Door), "Awake")]
	[HarmonyFinalizer]
	static void AwakePatches(Component __instance)
	{
		if (__instance is Container container)
		{
			if (container.m_privacy == Container.PrivacySetting.Private || 
			    !container.m_checkGuardStone)
				return;
		}
			
		var accessHandler = __instance.gameObject.AddComponent<WardAccessHandler>();
		accessHandler.SetCanChangeAccessType(__instance is not Incinerator);
	}
	
	[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.CheckAccess))]
	[HarmonyPriority(Priority.VeryLow)]
	[HarmonyPrefix]
	static bool PrivateArea_CheckAccess(Vector3 point, float radius, ref bool __result)
	{
		// Takes over only while a patched object's interaction is in progress and a player ward
		// covers the point. Every other CheckAccess call runs the original unchanged. VeryLow
		// priority places this prefix after most other prefixes.
		if (_currentAccessingObject != null && WardUtility.TryGetActiveWard(point, Character.Faction.Players, radius, out var privateArea))
		{
			__result = _currentAccessingObject.HaveLocalAccess(privateArea);
			return false;
		}
			
		return true;
	}
	
	/// <summary>
	/// Non-null only between the interaction prefix and the finalizer below. A non-null value means
	/// the current CheckAccess call comes from that object.
	/// </summary>
	private static WardAccessHandler _currentAccessingObject;
	
	[HarmonyPatch(typeof(Door), nameof(Door.Interact))]
	[HarmonyPatch(typeof(Beehive), nameof(Beehive.Interact))]
	[HarmonyPatch(typeof(Container), nameof(Container.Interact))]
	[HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Interact))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Interact))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.UseItem))]
	[HarmonyPatch(typeof(Incinerator), nameof(Incinerator.OnIncinerate))]
	[HarmonyPatch(typeof(Door), nameof(Door.GetHoverText))]
	[HarmonyPatch(typeof(Beehive), nameof(Beehive.GetHoverText))]
	[HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
	[HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverText))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetHoverText))]
	[HarmonyPatch(typeof(Incinerator), nameof(Incinerator.GetLeverHoverText))]
	[HarmonyPrefix]
	static void InteractionMethodsPrefixes(Component __instance)
	{
		if (__instance is Container && __instance.GetComponentInParent<PrivateArea>() != null)
			return;

		// Writes null when the object has no handler, so CheckAccess falls back to the original.
		__instance.TryGetComponent(out _currentAccessingObject);
	}
	
	[HarmonyPatch(typeof(Door), nameof(Door.Interact))]
	[HarmonyPatch(typeof(Beehive), nameof(Beehive.Interact))]
	[HarmonyPatch(typeof(Container), nameof(Container.Interact))]
	[HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Interact))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Interact))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.UseItem))]
	[HarmonyPatch(typeof(Incinerator), nameof(Incinerator.OnIncinerate))]
	[HarmonyPatch(typeof(Door), nameof(Door.GetHoverText))]
	[HarmonyPatch(typeof(Beehive), nameof(Beehive.GetHoverText))]
	[HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
	[HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverText))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetHoverText))]
	[HarmonyPatch(typeof(Incinerator), nameof(Incinerator.GetLeverHoverText))]
	[HarmonyFinalizer]
	static void InteractionMethodsFinalizers()
	{
		// Runs as a finalizer so the field is cleared even when the patched method throws. A
		// leftover value would make unrelated CheckAccess calls use this object's setting.
		_currentAccessingObject = null;
	}
}

[HarmonyPatch]
internal class InteractionPatches
{
	/// <summary>
	/// Used to wrap around when cycling the access type. With three members numbered 0 to 2,
	/// stepping from 2 gives (2 + 1) % 3 = 0.
	/// </summary>
	private static readonly int AccessTypesCount = Enum.GetValues(typeof(AccessType)).Length;

	[HarmonyPatch(typeof(Sign), nameof(Sign.Interact))]
	[HarmonyPatch(typeof(Door), nameof(Door.Interact))]
	[HarmonyPatch(typeof(Beehive), nameof(Beehive.Interact))]
	[HarmonyPatch(typeof(Container), nameof(Container.Interact))]
	[HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Interact))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.Interact))]
	[HarmonyPrefix]
	static bool Interact_Prefixes(Component __instance, bool alt)
	{
		if (__instance is Container && 
		    __instance.GetComponentInChildren<PrivateArea>() != null)
			return true;
		
		if (!alt) 
			return true;

		// The type changes only inside an active player ward whose creator is the local player. In
		// every other case the alternate interaction is still swallowed by the false return below.
		if (WardUtility.TryGetActiveWard(__instance.transform.position, Character.Faction.Players, 0f, out var privateArea) && 
		    privateArea.m_piece.IsCreator() && 
		    __instance.TryGetComponent<WardAccessHandler>(out var accessHandler))
		{
			var accessType = ((int)accessHandler.GetAccessType(privateArea) + 1) % AccessTypesCount;
			// Records the local player as owner along with the new type. GetAccessType later
			// compares that owner with the ward's creator.
			accessHandler.SetAccessType(Player.m_localPlayer.GetPlayerID(), (AccessType)accessType);
		}

		return false;
	}
	
	[HarmonyPatch(typeof(Sign), nameof(Sign.GetHoverText))]
	[HarmonyPatch(typeof(Door), nameof(Door.GetHoverText))]
	[HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
	[HarmonyPatch(typeof(Beehive), nameof(Beehive.GetHoverText))]
	[HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverText))]
	[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetHoverText))]
	[HarmonyPatch(typeof(Incinerator), nameof(Incinerator.GetLeverHoverText))]
	[HarmonyPostfix]
	static void GetHoverText_Postfixes(Component __instance, ref string __result)
	{
		if (WardUtility.TryGetActiveWard(__instance.transform.position, Character.Faction.Players, 0f, out var privateArea) && __instance.TryGetComponent<WardAccessHandler>(out var access))
		{
			_stringBuilder.Clear();
			_stringBuilder.Append(__result);

			var accessType = access.GetAccessType(privateArea);
		
			// The creator sees the key hint (left out for incinerators) and the current type.
			// Other players see a notice only when the setting differs from what their ward
			// permission gives: Everyone grants access they lack, and OwnerOnly removes access
			// they have.
			if (privateArea.m_piece.IsCreator())
			{
				_stringBuilder.AppendLine();
            
				if (access.canChangeAccessType)
					_stringBuilder.Append("\n[<color=yellow>$KEY_AltPlace + $KEY_Use</color>] $dormevia_change_access");

				_stringBuilder.Append($"\n$dormevia_access_type: <color=yellow>{GetAccessTypeText(accessType)} </color>");
			}
			else if (!privateArea.HaveLocalAccess() && accessType == AccessType.Everyone)
			{
				_stringBuilder.Append("\n\n<color=green>$dormevia_permitted_by_owner </color>");
			}
			else if (privateArea.HaveLocalAccess() && accessType == AccessType.OwnerOnly)
			{
				_stringBuilder.Append("\n\n<color=red>$dormevia_locked_by_owner </color>");
			}

			__result = Localization.instance.Localize(_stringBuilder.ToString());
		}
	}

	private static string GetAccessTypeText(AccessType accessType)
	{
		return accessType switch
		{
			AccessType.Everyone => "$dormevia_access_everyone",
			AccessType.OwnerOnly => "$dormevia_access_owner",
			AccessType.WardAccess => "$dormevia_access_ward_access",
			_ => "Unknown access type"
		};
	}

	/// <summary>
	/// Shared across calls and cleared at the start of each use, so no text carries over from an
	/// earlier hover.
	/// </summary>
	private static System.Text.StringBuilder _stringBuilder = new();
}
