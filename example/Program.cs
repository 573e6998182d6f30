// The host's part: like BepInEx, load the plug-in and add it to a GameObject; like the game, set up a world, run frames and show hover texts.
using System.Reflection;
using BepInEx;
using UnityEngine;

new GameObject("BepInEx").AddComponent(Assembly.Load("DormeVia").GetTypes().First(t => t.IsDefined(typeof(BepInPlugin))));

var player = new GameObject("Player").AddComponent<Player>();
player.m_playerID = 1;
Player.m_localPlayer = player;

var ward = new GameObject("guard_stone");
ward.AddComponent<ZNetView>();
ward.AddComponent<Piece>();
var area = ward.AddComponent<PrivateArea>();
area.m_piece.SetCreator(player.GetPlayerID());
area.Interact(player, false, false);

var doorObject = new GameObject("wood_door");
doorObject.transform.position = new(3, 0, 0);
doorObject.AddComponent<ZNetView>();
var door = doorObject.AddComponent<Door>();
MonoBehaviour.Frame();

Console.WriteLine(area.GetHoverText());
Console.WriteLine();
Console.WriteLine(door.GetHoverText());
