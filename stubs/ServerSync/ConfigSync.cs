// Small working replacement for ServerSync's ConfigSync: the server hands a joining client its versions and synced values;
// the client refuses an incompatible server, keeps its own values while connected and gets them back when it leaves.
using BepInEx.Configuration;
using DormeVia;
using HarmonyLib;

namespace ServerSync;

internal class ConfigSync
{
	private static readonly List<ConfigSync> _configSyncs = new();
	private readonly List<OwnConfigEntryBase> _configEntries = new();
	public readonly string Name;
	public string DisplayName;
	public string CurrentVersion;
	public string MinimumRequiredVersion;

	public ConfigSync(string name)
	{
		Name = name;
		_configSyncs.Add(this);
	}

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		var syncedEntry = new SyncedConfigEntry<T>(configEntry);
		_configEntries.Add(syncedEntry);
		return syncedEntry;
	}

	private void RPC_ReceiveConfig(ZRpc rpc, string serverVersion, string serverMinimumVersion, Dictionary<ConfigDefinition, string> values)
	{
		if (new Version(CurrentVersion) < new Version(serverMinimumVersion) || new Version(serverVersion) < new Version(MinimumRequiredVersion))
		{
			Log.Error($"{DisplayName} {CurrentVersion} is incompatible with the server's {DisplayName} {serverVersion}");
			ZNet.instance.Shutdown();
			return;
		}

		foreach (var entry in _configEntries.Where(e => values.ContainsKey(e.BaseConfig.Definition)))
		{
			entry.LocalBaseValue ??= entry.BaseConfig.BoxedValue;
			entry.BaseConfig.SetSerializedValue(values[entry.BaseConfig.Definition]);
		}
	}

	[HarmonyPatch]
	private class Patches
	{
		[HarmonyPostfix]
		[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
		static void ZNet_OnNewConnection(ZNetPeer peer)
		{
			foreach (var sync in _configSyncs)
			{
				peer.m_rpc.Register<string, string, Dictionary<ConfigDefinition, string>>(sync.Name, sync.RPC_ReceiveConfig);
				// This stub sends the synced values only once, when a peer connects; the real
				// ServerSync also sends later changes of synced entries to clients already
				// connected.
				if (ZNet.instance.IsServer())
					peer.m_rpc.Invoke(sync.Name, sync.CurrentVersion, sync.MinimumRequiredVersion,
						sync._configEntries.Where(e => e.SynchronizedConfig).ToDictionary(e => e.BaseConfig.Definition, e => e.BaseConfig.GetSerializedValue()));
			}
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(ZNet), nameof(ZNet.Shutdown))]
		static void ZNet_Shutdown()
		{
			foreach (var entry in _configSyncs.SelectMany(s => s._configEntries).Where(e => e.LocalBaseValue != null))
			{
				entry.BaseConfig.BoxedValue = entry.LocalBaseValue;
				entry.LocalBaseValue = null;
			}
		}
	}
}
