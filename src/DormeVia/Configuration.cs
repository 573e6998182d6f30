/*
 * Binds the mod's settings for the ward radius, the charge container, charge items and raid rules,
 * and registers each one with ServerSync so the server's values apply to connected clients.
 * SaveOnConfigSet writes the file every time a value is set.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using ServerSync;
using UnityEngine;

namespace DormeVia;

internal class Configuration
{
	public ConfigEntry<int> Radius;
	public ConfigEntry<int> ContainerHeight;
	public ConfigEntry<int> ContainerWidth;
	public ConfigEntry<string> Charges;
	public ConfigEntry<int> StableCharge;
	public ConfigEntry<int> InitialCharge;
	public ConfigEntry<int> DefaultCharge;
	public ConfigEntry<KeyCode> TooltipKey;
	public ConfigEntry<float> RaidDamageMultiplier;
	public ConfigEntry<int> RaidNotificationsPeriod;
	public ConfigEntry<int> RaidBlockTime;
	public Configuration(ConfigFile config, ConfigSync sync)
	{
		config.SaveOnConfigSet = true;
		Radius = config.Bind("Ward", "Radius", 50, new ConfigDescription("Ward radius"));
		sync.AddConfigEntry(Radius);
		ContainerWidth = config.Bind("Charge", "Width", 3, new ConfigDescription("Width of the container for charges"));
		ContainerHeight = config.Bind("Charge", "Height", 1, new ConfigDescription("Height of the container for charges"));
		// A comma-separated list of Prefab:Seconds pairs. With the defaults, one GreydwarfEye adds
		// 1800 seconds (30 minutes) and one SurtlingCore adds 10800 seconds (3 hours).
		Charges = config.Bind("Charge", "Charges", "GreydwarfEye:1800,SurtlingCore:10800", new ConfigDescription("Available charges - Prefab:Seconds"));
		InitialCharge = config.Bind("Charge", "Initial charge", 3600, new ConfigDescription("Charge that applies to ward when it just placed"));
		DefaultCharge = config.Bind("Charge", "Old world charge", 172800, new ConfigDescription("Charge that applies to ward if it was placed in the world without the mod. To give players a time to charge their wards"));
		StableCharge = config.Bind("Charge", "Stable charge", 86400, new ConfigDescription("Stable charge value that the ward will maintain by consuming resources from the container"));
		// This is the only entry not registered with the sync object, so each client keeps its own
		// key.
		TooltipKey = config.Bind("Charge", "Tooltip key", KeyCode.I, new ConfigDescription("Hold key to view list of available charges"));

		sync.AddConfigEntry(ContainerWidth);
		sync.AddConfigEntry(ContainerHeight);
		sync.AddConfigEntry(Charges);
		sync.AddConfigEntry(InitialCharge);
		sync.AddConfigEntry(DefaultCharge);
		sync.AddConfigEntry(StableCharge);
		
		// WardRaidHandler scales a raider's hit by this factor. With 0.1, a 50-point hit lands as
		// 5.
		RaidDamageMultiplier = config.Bind("Raid", "Buildings damage multiplier", 0.1f, new ConfigDescription("Damage from players applied to buildings when ward is discharged"));
		RaidNotificationsPeriod = config.Bind("Raid", "Notifications period", 120, new ConfigDescription("When building is damaged inside ward area players will periodically see ping on map"));
		// Compared in seconds against the server time elapsed since the last recorded damage, so
		// 300 gives a five-minute block.
		RaidBlockTime = config.Bind("Raid", "Raid block time", 300, new ConfigDescription("Raid block activating when someone damage building inside ward. Building and repairing will be blocked"));

		sync.AddConfigEntry(RaidDamageMultiplier);
		sync.AddConfigEntry(RaidNotificationsPeriod);
		sync.AddConfigEntry(RaidBlockTime);
	}
}
