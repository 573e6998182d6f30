/*
 * Each test builds a ward in the simulated world from World, advances time with
 * MonoBehaviour.Frame, then acts and checks hover text, health, inventory or config. The tests
 * share static state (Player.m_localPlayer, Plugin.Sync, config values), so each one resets what
 * it changes.
 */
using UnityEngine;
using Xunit;
using static DormeVia.Tests.World;

namespace DormeVia.Tests;

public class RuleTests
{
	[Fact]
	public void Raid_block_needs_a_stranger_past_the_threshold_and_pings_only_players_with_access()
	{
		var ward = Ward();
		var building = Add<WearNTear>(ward.transform.position);
		MonoBehaviour.Frame(3600);
		building.Damage(Hit(Stranger, 50));
		// The two stranger hits total 100, and the friend's 200 adds nothing toward the threshold.
		building.Damage(Hit(Stranger, 50));
		building.Damage(Hit(Friend, 200));
		Assert.DoesNotContain("Under attack", ward.GetHoverText());
		// The third stranger hit is dealt while the stranger is the local player, so the later pin
		// check shows that no pin reached a player without access.
		Player.m_localPlayer = Stranger;
		building.Damage(Hit(Stranger, 50));
		Player.m_localPlayer = Owner;
		Assert.Contains("Under attack", ward.GetHoverText());
		Assert.DoesNotContain(Map.m_pins, p => p.m_pos == building.transform.position);
	}

	[Fact]
	public void Disabled_ward_protects_nothing_and_ships_take_full_damage_from_players_with_access()
	{
		var ward = Ward();
		var ship = Add<WearNTear>(ward.transform.position);
		ship.gameObject.AddComponent<Ship>();
		MonoBehaviour.Frame(3600);
		ship.Damage(Hit(Friend, 10));
		ward.Interact(Owner, false, false);
		ship.Damage(Hit(null, 10));
		// Both 10-point hits land in full: the friend's on a ship, then the ownerless one after
		// Interact switched the ward off.
		Assert.Equal(80, ship.m_health);
	}

	[Fact]
	public void Standing_ward_gets_default_charge_and_consumption_stops_at_stable_charge()
	{
		Assert.Contains("Charge: <color=yellow>48:00:00</color>", Ward(placed: false).GetHoverText());
		var ward = Ward();
		var container = ward.GetComponent<Container>();
		container.GetInventory().AddItem(new GameObject("SurtlingCore"), 10);
		MonoBehaviour.Frame(3);
		// Of the 10 cores, 8 are used within 3 frames and 2 remain once charge is stable.
		Assert.Equal(2, container.GetInventory().GetAllItems()[0].m_stack);
		As(Stranger, () => ward.Interact(Stranger, false, true));
		Assert.False(container.m_inUse);
	}

	[Theory]
	[InlineData("0.9.0", "1.0.0")]
	[InlineData("1.1.0", "1.1.0")]
	public void Client_of_an_incompatible_version_is_refused_and_takes_nothing(string version, string minimumRequiredVersion)
	{
		Assert.NotNull(Loaded);
		var log = new StringWriter();
		Console.SetOut(log);
		var peer = new ZNetPeer();
		ZNet.instance.OnNewConnection(peer);
		(Plugin.Sync.CurrentVersion, Plugin.Sync.MinimumRequiredVersion, ZNet.instance.m_isServer) = (version, minimumRequiredVersion, false);
		Plugin.Configuration.Radius.Value = 40;
		peer.m_rpc.Deliver();
		(Plugin.Sync.CurrentVersion, Plugin.Sync.MinimumRequiredVersion, ZNet.instance.m_isServer) = ("1.0.0", "1.0.0", true);
		// Radius stays at 40, so the refused client took no config from the delivered RPCs.
		Assert.Equal(40, Plugin.Configuration.Radius.Value);
		Assert.Contains($"DormeVia {version} is incompatible with the server's DormeVia 1.0.0", log.ToString());
		// Restores the shared radius for the other tests.
		Plugin.Configuration.Radius.Value = 50;
	}
}
