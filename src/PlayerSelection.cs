/*
 * Abstract base for a player in a farm session, holding what local and network players share:
 * avatar, spawn info, slot, permissions, gamer, experience, effort and farm ownership. Every value
 * is set by the constructor and exposed only through getters. Subclasses pass their PlayerType in
 * through the constructor.
 */
using System;
using Logic.Farm;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using UnityEngine;

public abstract class PlayerSelection
{
	public enum PlayerType
	{
		Local,
		Network
	}

	private PlayerSelection.PlayerType type;
	private PlayerAvatar playerAvatar;
	private PlayerSpawnInfo playerSpawnInfo;
	private byte slot;
	private PlayerPermissions permissions;
	private IGamer gamer;
	private Experience playerExperience;
	private Effort playerEffort;
	private bool isFarmOwner;

	protected PlayerSelection(PlayerSelection.PlayerType type, bool isFarmOwner, IGamer gamer, byte slot, PlayerAvatar avatar, Experience experience, Effort effort, PlayerPermissions permissions, PlayerSpawnInfo playerSpawnInfo)
	{
		this.type = type;
		this.isFarmOwner = isFarmOwner;
		this.slot = slot;
		this.playerAvatar = avatar;
		this.playerSpawnInfo = playerSpawnInfo;
		this.playerExperience = experience;
		this.playerEffort = effort;
		this.permissions = permissions;
		this.gamer = gamer;
	}

	public PlayerSelection.PlayerType Type
	{
		get
		{
			return this.type;
		}
	}

	public PlayerAvatar Avatar
	{
		get
		{
			return this.playerAvatar;
		}
	}

	public PlayerSpawnInfo SpawnInfo
	{
		get
		{
			return this.playerSpawnInfo;
		}
	}

	public byte Slot
	{
		get
		{
			return this.slot;
		}
	}

	public PlayerPermissions Permissions
	{
		get
		{
			return this.permissions;
		}
	}

	public IGamer Gamer
	{
		get
		{
			return this.gamer;
		}
	}

	public string Gamertag
	{
		get
		{
			// Yields an empty string when no gamer was supplied, so callers need no null check.
			return (this.gamer == null) ? string.Empty : this.gamer.Gamertag;
		}
	}

	public Experience PlayerExperience
	{
		get
		{
			return this.playerExperience;
		}
	}

	public Effort PlayerEffort
	{
		get
		{
			return this.playerEffort;
		}
	}

	public bool IsFarmOwner
	{
		get
		{
			return this.isFarmOwner;
		}
	}
}
