/*
 * Finds the player controller with the given id on a connection, returning true with it, or false
 * with null when none matches.
 */
using UnityEngine.Networking;

public static class NetworkConnectionExtensionMethods
{
	public static bool GetPlayerController(
		this NetworkConnection value,
		short playerControllerId,
		out PlayerController playerController)
	{
		foreach (var p in value.playerControllers) {
			if (p.playerControllerId == playerControllerId) {
				playerController = p;
				return true;
			}
		}
		playerController = null;
		return false;
	}
}
