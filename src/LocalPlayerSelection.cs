/*
 * Describes a player on this machine for a farm session. It fixes the base type to Local and looks
 * up the signed-in gamer for the given player index from the platform. It then adds local-only
 * details: gamepad, main-player flag and split-screen slot.
 */
using Logic.Farm;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using UnityEngine;

public class LocalPlayerSelection : PlayerSelection
{
	private PlayerIndex playerIndex;
	private GamepadIndex? gamepadIndex;
	private bool isMainPlayer;
	private byte splitScreenSlot;

	/// <summary>
	/// The optional arguments default to the main player in split-screen slot 0 with no gamepad, so
	/// GamepadIndex stays null unless one is passed in.
	/// </summary>
	public LocalPlayerSelection(PlayerIndex pi, bool isFarmOwner, byte slot, PlayerAvatar avatar, Experience experience, Effort effort, PlayerPermissions permissions, PlayerSpawnInfo spawnInfo, bool isMainPlayer = true, GamepadIndex? gamepadIndex = null, byte splitScreenSlot = 0) : base(PlayerSelection.PlayerType.Local, isFarmOwner, PlatformInterface.Instance.GetGamer(pi), slot, avatar, experience, effort, permissions, spawnInfo)
	{
		this.splitScreenSlot = splitScreenSlot;
		this.isMainPlayer = isMainPlayer;
		this.playerIndex = pi;
		this.gamepadIndex = gamepadIndex;
	}

	public PlayerIndex PlayerIndex
	{
		get
		{
			return this.playerIndex;
		}
	}

	public GamepadIndex? GamepadIndex
	{
		get
		{
            return this.gamepadIndex;
		}
	}

	public bool IsMainPlayer
	{
		get
		{
            return this.isMainPlayer;
		}
	}

	public byte SplitScreenSlot
	{
		get
		{
            return this.splitScreenSlot;
		}
	}
}
