/*
 * Entry point. Creates the sync object and the configuration, applies every Harmony patch in the
 * assembly (including the nested Patches classes in the other files) and registers English and
 * Russian localization. Its own patches stop a permitted non-creator from removing a ward, refuse
 * to enable a ward inside another active ward, and turn on rich text for map pin names.
 */
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using ServerSync;
using UnityEngine.UI;

namespace DormeVia;

[BepInPlugin(Guid, Name, Version)]
internal class Plugin : BaseUnityPlugin
{
    private const string Guid = "org.cyvolio.wards";
    public const string Name = "DormeVia";
    public const string Version = "1.0.0";
    
    internal static Configuration Configuration { get; private set; }
    
    internal static ConfigSync Sync { get; private set; }
    
    private void Awake()
    {
        Sync = new(Guid)
        {
            DisplayName = Name,
            CurrentVersion = Version,
            MinimumRequiredVersion = Version,
        };

        // Created before patching so that patches reading Plugin.Configuration find it.
        Configuration = new (Config, Sync);
        
        Log.CreateInstance(Logger);
        
        Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), Guid);
        LoadLocalization();
    }
    
    private void LoadLocalization()
    {
	    var localization = new CustomLocalization();
	    LocalizationManager.Instance.AddLocalization(localization);
	    
	    localization.AddJsonFile("English", Helper.LoadTextFromResources("English.json"));
	    localization.AddJsonFile("Russian", Helper.LoadTextFromResources("Russian.json"));
    }

	[HarmonyPatch]
	private class Patches
	{
		[HarmonyPrefix]
		[HarmonyPatch(typeof(Piece), nameof(Piece.CanBeRemoved))]
		static bool Piece_CanBeRemoved(Piece __instance, ref bool __result)
		{
			if (Player.m_debugMode)
			{
				__result = true;
				return false;
			}
			
			var playerId = Game.instance.GetPlayerProfile().GetPlayerID();
			
			// Blocks removal for a player who is permitted on an enabled ward they did not build.
			// Creators and players who aren't permitted fall through to the original check.
			if (!__instance.IsCreator() && __instance.TryGetComponent<PrivateArea>(out var privateArea) && privateArea.IsEnabled() && privateArea.IsPermitted(playerId))
			{
				__result = false;
				return false;
			}

			return true;
		}
		
		[HarmonyPriority(Priority.Last)]
		[HarmonyPrefix]
		[HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.Interact))]
		static bool PrivateArea_Interact(PrivateArea __instance, Humanoid human, bool hold, bool alt)
		{
			if (hold || alt) return true;

			if (!__instance.m_piece.IsCreator() || __instance.m_ownerFaction != Character.Faction.Players) return true;
			
			// Only a plain interaction by the creator while the ward is disabled is checked here.
			// An active player ward found within this ward's radius blocks the interaction.
			if (!__instance.IsEnabled() && 
			    WardUtility.TryGetActiveWard(__instance.transform.position, Character.Faction.Players, __instance.m_radius, out var _))
			{
				human.Message(MessageHud.MessageType.Center,
					"$dormevia_too_close");

				return false;
			}
				
			return true;
		}
		
		[HarmonyPrefix]
		[HarmonyPatch(typeof(Minimap), nameof(Minimap.Awake))]
		static void Minimap_Awake(Minimap __instance)
		{
			__instance.m_pinPrefab.transform.Find("Name").GetComponent<Text>().supportRichText = true;
		}
	}
}
