using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DormeVia.Tests;

// The host: boots the plug-in once as BepInEx does, then sets up the game's objects, each ward at a new place.
internal static class World
{
	public static readonly Player Owner = NewPlayer(1), Friend = NewPlayer(2), Stranger = NewPlayer(3);
	public static readonly Plugin Loaded = new GameObject().AddComponent<Plugin>();
	public static readonly Minimap Map = new GameObject().AddComponent<Minimap>();
	private static float _lastPlace;

	static World() => Player.m_localPlayer = Owner;

	private static Player NewPlayer(long id)
	{
		var player = new GameObject().AddComponent<Player>();
		player.m_playerID = id;
		return player;
	}

	public static T Add<T>(Vector3 at, Action<T> setup = null) where T : Component
	{
		var gameObject = new GameObject();
		gameObject.transform.position = at;
		gameObject.SetActive(false);
		gameObject.AddComponent<ZNetView>();
		gameObject.AddComponent<Piece>();
		var component = gameObject.AddComponent<T>();
		setup?.Invoke(component);
		gameObject.SetActive(true);
		MonoBehaviour.Frame(0);
		return component;
	}

	// A ward of Owner's, placed by Owner (or standing before the plug-in) and switched on, with Friend permitted.
	public static PrivateArea Ward(bool placed = true, float? x = null)
	{
		var ward = Add<PrivateArea>(new(x ?? (_lastPlace += 1000), 0, 0));
		ward.m_piece.m_creator = 1;
		if (placed) ward.m_piece.SetCreator(1);
		ward.Interact(Owner, false, false);
		As(Friend, () => ward.Interact(Friend, false, false));
		return ward;
	}

	public static T As<T>(Player player, Func<T> action)
	{
		Player.m_localPlayer = player;
		var result = action();
		Player.m_localPlayer = Owner;
		return result;
	}

	public static HitData Hit(Character attacker, float damage) => new() { m_attacker = attacker, m_damage = damage };
}
