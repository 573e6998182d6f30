using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DormeVia.Tests;

// The host: boots the plug-in once as BepInEx does, then sets up the game's objects, each at a new place.
internal static class World
{
	public static readonly Player Owner = NewPlayer(1), Friend = NewPlayer(2), Stranger = NewPlayer(3);
	public static readonly Plugin Loaded = new GameObject().AddComponent<Plugin>();
	public static readonly Minimap Map = new GameObject().AddComponent<Minimap>();
	private static float _lastPlace;

	public static Vector3 NewPlace() => new(_lastPlace += 1000, 0, 0);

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

	// A ward that Owner placed (or that stood before the plug-in) and switched on, with Friend permitted.
	public static PrivateArea Ward(bool placed = true, Vector3? at = null)
	{
		var ward = Add<PrivateArea>(at ?? NewPlace());
		ward.m_piece.m_creator = Owner.m_playerID;
		if (placed) ward.m_piece.SetCreator(Owner.m_playerID);
		As(Owner, () => ward.Interact(Owner, false, false));
		As(Friend, () => ward.Interact(Friend, false, false));
		return ward;
	}

	public static T As<T>(Player player, Func<T> action)
	{
		Player.m_localPlayer = player;
		try { return action(); }
		finally { Player.m_localPlayer = Owner; }
	}

	public static HitData Hit(Character attacker, float damage) => new() { m_attacker = attacker, m_damage = damage };
}
