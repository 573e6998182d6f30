/*
 * Gives each player ward a charge that runs down over time, plus a small container whose items
 * refill it. The charge is kept as an absolute end time in the ward's ZDO, so every peer reads the
 * same value. Only the ZDO owner tops it up, every ConsumePeriod seconds, by burning configured
 * items. Harmony postfixes attach the handler when a player ward wakes, reset the charge when the
 * ward is placed and append charge details to the hover text. A prefix sends the alternate use key
 * to the container.
 */
using HarmonyLib;
using UnityEngine;

namespace DormeVia;

internal class WardChargesHandler : MonoBehaviour
{
	private const string ChargedUntilKey = "ward_charged_until";
	private const float ConsumePeriod = 3;

	private PrivateArea _area;
	private Container _container;

	private void Awake()
	{
		_area = GetComponent<PrivateArea>();
		var configuration = Plugin.Configuration;
		_container = gameObject.AddComponent<Container>();
		_container.m_name = "$dormevia_charges";
		_container.m_inventory = new Inventory(_container.m_name, null, configuration.ContainerWidth.Value, configuration.ContainerHeight.Value);

		// Zero means no end time was ever written, so only a fresh ward gets DefaultCharge; a ward
		// whose charge ran out keeps its past end time and is not refilled here.
		if (_area.m_nview.IsOwner() && _area.m_nview.GetZDO().GetFloat(ChargedUntilKey) == 0)
			SetCharge(configuration.DefaultCharge.Value);

		InvokeRepeating(nameof(ConsumeCharges), ConsumePeriod, ConsumePeriod);
	}

	private void SetCharge(double seconds)
	{
		// Stored as an end time rather than seconds left, so it drains without any writes; at
		// network time 20000, a charge of 3600 stores 23600.
		_area.m_nview.GetZDO().Set(ChargedUntilKey, (float)(ZNet.instance.GetTimeSeconds() + seconds));
	}

	public double GetChargeLeft()
	{
		// Clamped at zero, so an expired ward reports 0 rather than a negative count, and
		// IsCharged turns false.
		return Math.Max(0, _area.m_nview.GetZDO().GetFloat(ChargedUntilKey) - ZNet.instance.GetTimeSeconds());
	}

	public bool IsCharged()
	{
		return GetChargeLeft() > 0;
	}

	private void ConsumeCharges()
	{
		if (!_area.m_nview.IsOwner()) return;

		var charges = GetCharges();
		var inventory = _container.GetInventory();

		// Burns one item per pass until the charge reaches StableCharge. With 7200 wanted, 3600
		// left and an item worth 10800, one pass lifts the charge to 14400 and stops. Items not in
		// the charge list are passed over, and the loop returns once no listed item is left.
		while (GetChargeLeft() < Plugin.Configuration.StableCharge.Value)
		{
			var item = inventory.GetAllItems().FirstOrDefault(i => charges.ContainsKey(i.m_dropPrefab.name));
			if (item == null) return;

			inventory.RemoveItem(item, 1);
			SetCharge(GetChargeLeft() + charges[item.m_dropPrefab.name]);
		}
	}

	private static Dictionary<string, int> GetCharges()
	{
		// Parses text such as "A:60, B:30" into a map from name to seconds. Names are trimmed and
		// must not repeat, since ToDictionary rejects a repeated key.
		return Plugin.Configuration.Charges.Value.Split(',').Select(c => c.Split(':')).ToDictionary(c => c[0].Trim(), c => int.Parse(c[1]));
	}

	public string GetHoverText()
	{
		if (!_area.HaveLocalAccess())
			return string.Empty;

		var tooltipKey = Plugin.Configuration.TooltipKey.Value;
		var text = $"\n\n$dormevia_charge: <color=yellow>{WardUtility.FormatTime(TimeSpan.FromSeconds(GetChargeLeft()))}</color>" +
		           "\n[<color=yellow>$KEY_AltPlace + $KEY_Use</color>] $dormevia_open_charges" +
		           $"\n[<color=yellow>{tooltipKey}</color>] $dormevia_charges_list";

		// Holding the tooltip key adds one line per charge item, showing how much time it is
		// worth.
		if (Input.GetKey(tooltipKey))
			text += string.Concat(GetCharges().Select(c => $"\n{c.Key}: <color=yellow>{WardUtility.FormatTime(TimeSpan.FromSeconds(c.Value))}</color>"));

		return Localization.instance.Localize(text);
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
				__instance.gameObject.AddComponent<WardChargesHandler>();
			}
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
		static void Piece_SetCreator(Piece __instance)
		{
			if (__instance.TryGetComponent<WardChargesHandler>(out var handler))
			{
				// Runs when the ward is placed, after its Awake, so InitialCharge replaces any
				// DefaultCharge that Awake wrote.
				handler.SetCharge(Plugin.Configuration.InitialCharge.Value);
			}
		}

		[HarmonyPrefix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.Interact))]
		static bool PrivateArea_Interact(PrivateArea __instance, Humanoid human, bool hold, bool alt)
		{
			// A hold, a plain use, or a ward without the handler falls through to the game's own
			// Interact.
			if (hold || !alt || !__instance.TryGetComponent<WardChargesHandler>(out var handler)) return true;

			if (__instance.HaveLocalAccess())
				handler._container.Interact(human, false, false);

			// Returning false skips the game's Interact, so the alternate use never toggles the
			// ward, even for a player without access, who gets nothing.
			return false;
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.GetHoverText))]
		static void PrivateArea_GetHoverText(PrivateArea __instance, ref string __result)
		{
			if (__instance.TryGetComponent<WardChargesHandler>(out var handler))
			{
				__result += handler.GetHoverText();
			}
		}
	}
}
