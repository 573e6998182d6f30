// Stand-in for the game's own classes: the members that the plug-in calls or patches, each doing the least of the game's behaviour.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class Character : MonoBehaviour
{
	public enum Faction { Players, ForestMonsters }
	public string m_lastMessage;
	public bool IsPlayer() => this is Player;
	/// <summary>
	/// Only keeps the localized text in m_lastMessage, whereas the game shows it on the HUD.
	/// </summary>
	public void Message(MessageHud.MessageType type, string msg) => m_lastMessage = Localization.instance.Localize(msg);
}

public class Humanoid : Character { }

public class Player : Humanoid
{
	public enum PlacementStatus { Valid, NoBuildZone }
	public static Player m_localPlayer;
	public static bool m_debugMode;
	public long m_playerID;
	public GameObject m_placementGhost;
	public PlacementStatus m_placementStatus;
	public Piece m_hoveringPiece;
	public long GetPlayerID() => m_playerID;
	/// <summary>
	/// Always true here; the game returns false while menus, chat or the console hold the input.
	/// </summary>
	public bool TakeInput() => true;
	public Piece GetHoveringPiece() => m_hoveringPiece;
	public void Repair() => m_hoveringPiece.GetComponent<WearNTear>().m_health = 100;
	public void PlacePiece() { }

	public void UpdatePlacementGhost()
	{
		// Marks any ghost Valid, whereas the game also sets NoBuildZone inside a ward the player
		// has no access to.
		if (m_placementGhost != null) m_placementStatus = PlacementStatus.Valid;
	}
}

public class MessageHud
{
	public enum MessageType { Center }
}

public class Game
{
	public static Game instance = new();
	public PlayerProfile GetPlayerProfile() => new();
}

public class PlayerProfile
{
	public long GetPlayerID() => Player.m_localPlayer.GetPlayerID();
}

public class Localization
{
	public static Localization instance = new();
	public string m_language = "English";
	public readonly List<Jotunn.Entities.CustomLocalization> m_localizations = new();

	public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m =>
		m_localizations.Select(l => l.m_texts.GetValueOrDefault(m_language)?.GetValueOrDefault(m.Groups[1].Value)).FirstOrDefault(t => t != null) ?? m.Value);
}

public class ZNet
{
	public static ZNet instance = new();
	public bool m_isServer = true;
	public bool IsServer() => m_isServer;
	/// <summary>
	/// Follows Time.time plus a fixed offset, so it never reads zero; the game's value is network
	/// time kept in step with the server.
	/// </summary>
	public double GetTimeSeconds() => 10000 + Time.time;
	public void OnNewConnection(ZNetPeer peer) { }
	public void Shutdown() { }
}

public class ZNetPeer
{
	public readonly ZRpc m_rpc = new();
}

// A message to a peer waits in its queue until the host delivers it as that peer.
public class ZRpc
{
	readonly Dictionary<string, Delegate> _handlers = new();
	public readonly List<(string method, object[] parameters)> m_queue = new();
	public void Register<T1, T2, T3>(string name, Action<ZRpc, T1, T2, T3> f) => _handlers[name] = f;
	public void Invoke(string method, params object[] parameters) => m_queue.Add((method, parameters));

	public void Deliver()
	{
		foreach (var (method, parameters) in m_queue.ToArray()) _handlers[method].DynamicInvoke([this, .. parameters]);
		m_queue.Clear();
	}
}

public class ZNetView : MonoBehaviour
{
	public const long Everybody = 0;
	readonly Dictionary<string, Delegate> _rpcs = new();
	public ZDO m_zdo = new();
	public bool m_isOwner = true;
	public bool IsValid() => m_zdo != null;
	public bool IsOwner() => m_isOwner;
	public ZDO GetZDO() => m_zdo;
	public void Register(string name, Action<long> f) => _rpcs[name] = f;
	public void Register<T>(string name, Action<long, T> f) => _rpcs[name] = f;
	public void Register<T, U>(string name, Action<long, T, U> f) => _rpcs[name] = f;
	public void InvokeRPC(string method, params object[] parameters) => _rpcs[method].DynamicInvoke([0L, .. parameters]);
	/// <summary>
	/// The target is ignored and the handler runs at once on this object with sender 0, whereas the
	/// game routes the call over the network to the target peers.
	/// </summary>
	public void InvokeRPC(long target, string method, params object[] parameters) => InvokeRPC(method, parameters);
}

public class ZDO
{
	readonly Dictionary<string, object> _values = new();
	public void Set(string name, object value) => _values[name] = value;
	T Get<T>(string name, T defaultValue) => _values.TryGetValue(name, out var value) ? (T)value : defaultValue;
	public float GetFloat(string name, float defaultValue = 0) => Get(name, defaultValue);
	public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
	public long GetLong(string name, long defaultValue = 0) => Get(name, defaultValue);
}

public class Piece : MonoBehaviour
{
	public long m_creator;
	public long GetCreator() => m_creator;
	public bool IsCreator() => m_creator == Game.instance.GetPlayerProfile().GetPlayerID();
	public void SetCreator(long uid) => m_creator = uid;
	public bool CanBeRemoved() => true;
}

public class CircleProjector
{
	public float m_radius;
}

public class PrivateArea : MonoBehaviour
{
	public static readonly List<PrivateArea> m_allAreas = new();
	public readonly List<long> m_permitted = new();
	public float m_radius = 10;
	public CircleProjector m_areaMarker = new();
	public Character.Faction m_ownerFaction;
	public Piece m_piece;
	public ZNetView m_nview;
	public bool m_enabled;
	public int m_markerShown;

	public void Awake()
	{
		m_piece = GetComponent<Piece>();
		m_nview = GetComponent<ZNetView>();
		m_allAreas.Add(this);
	}

	public bool IsEnabled() => m_enabled;
	public bool IsPermitted(long playerID) => m_permitted.Contains(playerID);
	public bool HaveLocalAccess() => m_piece.IsCreator() || IsPermitted(Player.m_localPlayer.GetPlayerID());
	public bool IsInside(Vector3 point, float radius) => Vector3.Distance(transform.position, point) < m_radius + radius;
	public void ShowAreaMarker() => m_markerShown++;
	public string GetHoverText() => m_enabled ? "Ward (active)" : "Ward (inactive)";
	public static bool CheckAccess(Vector3 point, float radius = 0) => !m_allAreas.Any(a => a.IsEnabled() && a.IsInside(point, radius) && !a.HaveLocalAccess());

	public bool Interact(Humanoid human, bool hold, bool alt)
	{
		if (hold) return false;
		var playerID = ((Player)human).GetPlayerID();
		if (m_piece.IsCreator()) m_enabled = !m_enabled;
		else if (!m_permitted.Remove(playerID)) m_permitted.Add(playerID);
		return true;
	}
}

public class WearNTear : MonoBehaviour
{
	public float m_health = 100;
	/// <summary>
	/// Subtracts the total at once, whereas the game's WearNTear applies resistances and forwards
	/// the damage to the object's owner.
	/// </summary>
	public void Damage(HitData hit) => m_health -= hit.GetTotalDamage();
}

public class HitData
{
	public float m_damage;
	public Character m_attacker;
	public bool HaveAttacker() => m_attacker != null;
	public Character GetAttacker() => m_attacker;
	public void ApplyModifier(float multiplier) => m_damage *= multiplier;
	public float GetTotalDamage() => m_damage;
}

public class Ship : MonoBehaviour { }

// The objects with a use: each asks the game's ward check for its position.
public class Door : MonoBehaviour
{
	void Awake() { }
	/// <summary>
	/// Returns only the ward check, whereas the game's door also opens or closes.
	/// </summary>
	public bool Interact(Humanoid human, bool hold, bool alt) => PrivateArea.CheckAccess(transform.position);
	public string GetHoverText() => "Door";
}

public class Beehive : MonoBehaviour
{
	void Awake() { }
	public bool Interact(Humanoid character, bool repeat, bool alt) => PrivateArea.CheckAccess(transform.position);
	public string GetHoverText() => "Beehive";
}

public class TeleportWorld : MonoBehaviour
{
	void Awake() { }
	public bool Interact(Humanoid human, bool hold, bool alt) => PrivateArea.CheckAccess(transform.position);
	public string GetHoverText() => "Portal";
}

public class Fermenter : MonoBehaviour
{
	void Awake() { }
	public bool Interact(Humanoid user, bool hold, bool alt) => PrivateArea.CheckAccess(transform.position);
	public bool UseItem(Humanoid user, ItemDrop.ItemData item) => PrivateArea.CheckAccess(transform.position);
	public string GetHoverText() => "Fermenter";
}

public class Incinerator : MonoBehaviour
{
	void Awake() { }
	public bool OnIncinerate(Humanoid user) => PrivateArea.CheckAccess(transform.position);
	public string GetLeverHoverText() => "Incinerator";
}

public class Sign : MonoBehaviour
{
	public bool Interact(Humanoid character, bool hold, bool alt) => PrivateArea.CheckAccess(transform.position);
	public string GetHoverText() => "Sign";
}

public class Container : MonoBehaviour
{
	public enum PrivacySetting { Private, Group, Public }
	public PrivacySetting m_privacy = PrivacySetting.Public;
	public bool m_checkGuardStone = true;
	public string m_name = "Chest";
	public Inventory m_inventory;
	public bool m_inUse;
	void Awake() { }
	public Inventory GetInventory() => m_inventory;
	/// <summary>
	/// Only records whether the ward check passed, whereas the game's container opens its inventory
	/// window.
	/// </summary>
	public bool Interact(Humanoid character, bool hold, bool alt) => m_inUse = PrivateArea.CheckAccess(transform.position);
	public string GetHoverText() => m_name;
}

public class ItemDrop
{
	public class ItemData
	{
		public GameObject m_dropPrefab;
		public int m_stack;
	}
}

public class Inventory
{
	readonly List<ItemDrop.ItemData> _items = new();
	public readonly int m_width, m_height;

	public Inventory(string name, Sprite bkg, int w, int h)
	{
		m_width = w;
		m_height = h;
	}

	public List<ItemDrop.ItemData> GetAllItems() => _items;
	public void AddItem(GameObject prefab, int amount) => _items.Add(new() { m_dropPrefab = prefab, m_stack = amount });

	public bool RemoveItem(ItemDrop.ItemData item, int amount)
	{
		item.m_stack -= amount;
		if (item.m_stack <= 0) _items.Remove(item);
		// Always reports success, without the game's checks on the item.
		return true;
	}
}

public class Minimap : MonoBehaviour
{
	public enum PinType { Ping }

	public class PinData
	{
		public Vector3 m_pos;
		public PinType m_type;
		public string m_name;
	}

	public static Minimap instance;
	public readonly List<PinData> m_pins = new();
	public GameObject m_pinPrefab = PinPrefab();
	public void Awake() => instance = this;
	void Update() { }
	public void RemovePin(PinData pin) => m_pins.Remove(pin);

	public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
	{
		var pin = new PinData { m_pos = pos, m_type = type, m_name = name };
		m_pins.Add(pin);
		return pin;
	}

	static GameObject PinPrefab()
	{
		var prefab = new GameObject("Pin");
		new GameObject("Name").AddComponent<Text>().transform.SetParent(prefab.transform);
		return prefab;
	}
}
