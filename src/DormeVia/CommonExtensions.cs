/*
 * Grants access when the player built the ward or is on its permitted list. Unlike
 * HaveLocalAccess, it works for any player, not just the local one.
 */
namespace DormeVia;

internal static class CommonExtensions
{
	public static bool HaveAccess(this PrivateArea area, Player player) => area.m_piece.GetCreator() == player.GetPlayerID() || area.IsPermitted(player.GetPlayerID());
}
