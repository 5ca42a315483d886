/*
 * Defines a PlayerSelection of type Network whose gamer is resolved by slot from the network
 * manager while the base constructor runs.
 */
using Lorrevia.Game;
using Logic.Mode;
using Logic.Farm;

public class NetworkPlayerSelection : PlayerSelection
{
	public NetworkPlayerSelection(byte slot, bool isFarmOwner, PlayerAvatar avatar, Experience experience, Effort effort,
		PlayerPermissions permissions, PlayerSpawnInfo spawnInfo)
		: base(PlayerType.Network, isFarmOwner, GetGamer(slot), slot, avatar, experience, effort, permissions,
			spawnInfo)
	{
	}

	/// <summary>
	/// Returns null and logs an error when the manager singleton is missing or has no player in
	/// that slot, so the base selection then receives a null gamer.
	/// </summary>
	static IGamer GetGamer(byte slot)
	{
		if (MilkNetworkManager.singleton == null)
		{
			UnityEngine.Debug.LogError(
				"Trying to create NetworkPlayerSelection, but MilkNetworkManager.singleton is null!");
			return null;
		}

		var player = MilkNetworkManager.singleton.GetPlayerFromSlot(slot);
		if (player == null)
		{
			UnityEngine.Debug.LogError(
				"Trying to create NetworkPlayerSelection, but no player with slot " + slot + " is available!");
			return null;
		}

		return player.Gamer;
	}
}
