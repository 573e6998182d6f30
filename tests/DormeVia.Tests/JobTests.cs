/*
 * Runs the plugin against the simulated game and engine, building scenes with the World helpers
 * and moving time and scheduled callbacks forward with MonoBehaviour.Frame. Each test sets up
 * wards, objects and players, triggers the patched game methods and checks what results: health,
 * hover text, map pins, messages and config values. Several tests depend on default settings such
 * as a one-hour starting charge, a 50-unit ward radius and a 30-second ping lifetime.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using DormeVia.Access;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static DormeVia.Tests.World;

namespace DormeVia.Tests;

public class JobTests
{
	[Fact]
	public void Start_binds_syncs_and_patches_every_target()
	{
		Assert.Equal(11, Loaded.Config.Count);
		var peer = new ZNetPeer();
		ZNet.instance.OnNewConnection(peer);
		// Connecting as server queues exactly one config message, whose first value is the current
		// version.
		var (name, parameters) = Assert.Single(peer.m_rpc.m_queue);
		Assert.Equal(("org.cyvolio.wards", "1.0.0"), (name, parameters[0]));
		var synced = (Dictionary<ConfigDefinition, string>)parameters[2];
		// One of the 11 bound settings is left out of the synced set, and the next check shows it
		// is the tooltip key.
		Assert.Equal(10, synced.Count);
		Assert.DoesNotContain(new ConfigDefinition("Charge", "Tooltip key"), synced.Keys);
		// Every method with a HarmonyPatch attribute must appear among its target's applied
		// patches, so a wrong target name or a class skipped by patching fails here.
		foreach (var method in typeof(Plugin).Assembly.GetTypes().SelectMany(AccessTools.GetDeclaredMethods))
		foreach (var target in method.GetCustomAttributes<HarmonyPatch>())
		{
			var info = Harmony.GetPatchInfo(AccessTools.Method(target.info.declaringType, target.info.methodName));
			Assert.Contains(info.Prefixes.Concat(info.Postfixes).Concat(info.Finalizers), p => p.PatchMethod == method);
		}
	}

	[Fact]
	public void Ward_radius()
	{
		var ward = Ward();
		Assert.Equal((50, 50), (ward.m_radius, ward.m_areaMarker.m_radius));
		// A ward of another faction keeps its default radius of 10, so only player wards are
		// resized.
		Assert.Equal(10, Add<PrivateArea>(new(-1000, 0, 0), a => a.m_ownerFaction = Character.Faction.ForestMonsters).m_radius);
	}

	[Fact]
	public void Radius_marker()
	{
		var ward = Ward();
		Owner.transform.position = ward.transform.position;
		Assert.Contains("[<color=yellow>H</color>] show radius", ward.GetHoverText());
		// Each press of H calls ShowAreaMarker once and flips the hint from show to hide; a
		// stranger sees no radius hint at all.
		Input.down.Add(KeyCode.H);
		MonoBehaviour.Frame(0.5f);
		MonoBehaviour.Frame(0.5f);
		Assert.Equal(1, ward.m_markerShown);
		Assert.Contains("hide radius", ward.GetHoverText());
		Input.down.Add(KeyCode.H);
		MonoBehaviour.Frame(0.5f);
		MonoBehaviour.Frame(0.5f);
		Assert.Equal(2, ward.m_markerShown);
		Assert.DoesNotContain("radius", As(Stranger, ward.GetHoverText));
	}

	[Fact]
	public void Too_close()
	{
		var active = Ward();
		// A ward 60 units from an active one is placed disabled with a message, while one 101
		// units away is enabled, so with these settings the minimum spacing lies between the two.
		Assert.False(Ward(x: active.transform.position.x + 60).IsEnabled());
		Assert.Equal("Too close to another ward", Owner.m_lastMessage);
		Assert.True(Ward(x: active.transform.position.x + 101).IsEnabled());
	}

	[Fact]
	public void Removal()
	{
		var piece = Ward().m_piece;
		// The owner may remove the ward but a friend may not, unless debug mode is on; resetting
		// the flag keeps this static from leaking into other tests.
		Assert.Equal((false, true), (As(Friend, piece.CanBeRemoved), piece.CanBeRemoved()));
		Player.m_debugMode = true;
		Assert.True(As(Friend, piece.CanBeRemoved));
		Player.m_debugMode = false;
	}

	[Fact]
	public void Access_types()
	{
		var ward = Ward();
		var door = Add<Door>(ward.transform.position);
		Assert.False(door.Interact(Owner, false, true));
		As(Stranger, () => door.Interact(Stranger, false, true));
		// The owner's alternate use changed the door's type, while a stranger's alternate use left
		// it alone, so it reads Everyone.
		Assert.Equal(AccessType.Everyone, door.GetComponent<WardAccessHandler>().GetAccessType(ward));
		var incinerator = Add<Incinerator>(ward.transform.position).GetComponent<WardAccessHandler>();
		incinerator.SetAccessType(1, AccessType.Everyone);
		// An incinerator ignores the change and stays at WardAccess.
		Assert.Equal(AccessType.WardAccess, incinerator.GetAccessType(ward));
		// Private containers, and those that skip the ward check, get no access handler.
		Assert.Null(Add<Container>(ward.transform.position, c => c.m_privacy = Container.PrivacySetting.Private).GetComponent<WardAccessHandler>());
		Assert.Null(Add<Container>(ward.transform.position, c => c.m_checkGuardStone = false).GetComponent<WardAccessHandler>());
		Assert.False(Add<Sign>(ward.transform.position).Interact(Owner, false, true));
	}

	[Fact]
	public void Access_enforced()
	{
		var door = Add<Door>(Ward().transform.position);
		// Under the default WardAccess, a stranger is turned away and a friend is let in.
		Assert.Equal((false, true), (As(Stranger, () => door.Interact(Stranger, false, false)), As(Friend, () => door.Interact(Friend, false, false))));
		// Each alternate use by the owner steps to the next AccessType and wraps: WardAccess, then
		// Everyone (the stranger gets in), then OwnerOnly (the friend is refused, the owner still
		// opens).
		door.Interact(Owner, false, true);
		Assert.True(As(Stranger, () => door.Interact(Stranger, false, false)));
		door.Interact(Owner, false, true);
		Assert.Equal((false, true), (As(Friend, () => door.Interact(Friend, false, false)), door.Interact(Owner, false, false)));
	}

	[Fact]
	public void Object_hover_text()
	{
		var ward = Ward();
		var door = Add<Door>(ward.transform.position);
		Assert.Matches(@"\[<color=yellow>\$KEY_AltPlace \+ \$KEY_Use</color>\] change access\nAccess type: <color=yellow>ward access", door.GetHoverText());
		Assert.DoesNotContain("change access", Add<Incinerator>(ward.transform.position).GetLeverHoverText());
		door.Interact(Owner, false, true);
		// The hover text tells a stranger or a friend that the owner's setting is what lets them
		// in or keeps them out.
		Assert.Contains("Permitted by owner", As(Stranger, door.GetHoverText));
		door.Interact(Owner, false, true);
		Assert.Contains("Locked by owner", As(Friend, door.GetHoverText));
	}

	[Fact]
	public void Raid_damage()
	{
		var building = Add<WearNTear>(Ward().transform.position);
		building.Damage(Hit(Stranger, 5));
		MonoBehaviour.Frame(3600);
		building.Damage(Hit(Stranger, 50));
		building.Damage(Hit(null, 50));
		// 95 adds up only if the 5 taken while charged and the 50 with no attacker do nothing, and
		// the stranger's 50, after the hour-long frame drains the charge, counts as 5. The next
		// test's 200 becoming 20 fits the same tenth.
		Assert.Equal(95, building.m_health);
	}

	[Fact]
	public void Raid_block_and_ping()
	{
		var ward = Ward();
		var building = Add<WearNTear>(ward.transform.position);
		MonoBehaviour.Frame(3600);
		building.Damage(Hit(Stranger, 200));
		// The second hit follows straight after the first, so the per-ward throttle allows a
		// single ping.
		building.Damage(Hit(Stranger, 200));
		var ping = Assert.Single(Map.m_pins, p => p.m_pos == building.transform.position);
		Assert.Equal("<color=red>Raid</color>", ping.m_name);
		ward.Interact(Owner, false, false);
		// A plain use by the owner during a raid leaves the ward enabled and shows why.
		Assert.Equal((true, "Under attack"), (ward.IsEnabled(), Owner.m_lastMessage));
		Assert.Contains("Under attack</color>: <color=yellow>0:05:00</color>\nBuilding is blocked\nRepairing is blocked", ward.GetHoverText());
		Owner.m_placementGhost = building.gameObject;
		Owner.m_hoveringPiece = building.GetComponent<Piece>();
		Owner.UpdatePlacementGhost();
		Owner.Repair();
		// Each hit of 200 took 20, and the raid block stops both the placement and the repair.
		Assert.Equal((Player.PlacementStatus.NoBuildZone, 60f), (Owner.m_placementStatus, building.m_health));
		// Once the five-minute block ends, placing and repairing work again, and the ping, now
		// older than 30 seconds, is gone.
		MonoBehaviour.Frame(300);
		Owner.UpdatePlacementGhost();
		Owner.Repair();
		Assert.Equal((Player.PlacementStatus.Valid, 100f), (Owner.m_placementStatus, building.m_health));
		Assert.DoesNotContain(ping, Map.m_pins);
	}

	[Fact]
	public void Ward_charges()
	{
		var ward = Ward();
		// A fresh ward starts with one hour of charge and a 3 by 1 charge container.
		Assert.Contains("Charge: <color=yellow>1:00:00</color>", ward.GetHoverText());
		var container = ward.GetComponent<Container>();
		Assert.Equal((3, 1), (container.GetInventory().m_width, container.GetInventory().m_height));
		foreach (var prefab in new[] { "GreydwarfEye", "SurtlingCore", "Wood" })
			container.GetInventory().AddItem(new GameObject(prefab), 1);
		// Three seconds reach the first ConsumeCharges tick, which burns the eye and then the core
		// and leaves the wood, which is not a charge item. The hover then reads 4:29:57: 3597
		// seconds left at the tick, plus 1800 and 10800, gives 16197.
		MonoBehaviour.Frame(3);
		Assert.Equal("Wood", Assert.Single(container.GetInventory().GetAllItems()).m_dropPrefab.name);
		Input.held.Add(KeyCode.I);
		Assert.Contains("Charge: <color=yellow>4:29:57</color>", ward.GetHoverText());
		Assert.Contains("\nSurtlingCore: <color=yellow>3:00:00</color>", ward.GetHoverText());
		Input.held.Clear();
		// The alternate use opens the charge container instead of toggling the ward.
		ward.Interact(Owner, false, true);
		Assert.True(container.m_inUse);
	}

	[Fact]
	public void Settings_from_the_server()
	{
		var radius = Plugin.Configuration.Radius;
		radius.Value = 30;
		var peer = new ZNetPeer();
		ZNet.instance.OnNewConnection(peer);
		(radius.Value, ZNet.instance.m_isServer) = (50, false);
		peer.m_rpc.Deliver();
		Assert.Equal((30, 30f), (radius.Value, Ward().m_radius));
		ZNet.instance.Shutdown();
		ZNet.instance.m_isServer = true;
		// Shutdown restores the local value kept when the server's value arrived.
		Assert.Equal(50, radius.Value);
	}

	[Fact]
	public void Map_pin_labels()
	{
		// The pin's name text must allow rich text for the red colour tag in raid pings to show.
		Assert.True(Map.m_pinPrefab.transform.Find("Name").GetComponent<Text>().supportRichText);
	}

	[Fact]
	public void Texts()
	{
		Assert.NotNull(Loaded);
		var tokens = Directory.GetFiles(Path.Combine(Source(), "../../src"), "*.cs", SearchOption.AllDirectories)
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), @"\$dormevia_\w+")).Select(m => m.Value).ToList();
		// Counts the distinct $dormevia_ tokens in the source, then checks that each one
		// translates in both languages, since Localize leaves an unknown token with its $.
		Assert.Equal(18, tokens.Distinct().Count());
		foreach (var language in new[] { "Russian", "English" })
		{
			Localization.instance.m_language = language;
			Assert.All(tokens, t => Assert.DoesNotContain("$", Localization.instance.Localize(t)));
		}
	}

	/// <summary>
	/// CallerFilePath gives this file's path at build time, which lets the test find the source
	/// folder two levels up.
	/// </summary>
	private static string Source([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
}
