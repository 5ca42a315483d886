/*
 * Holds the per-player setup record: slot, avatar, owner flag, permissions, experience, effort and
 * a PlayerSpawnInfo. It is built from a live PlayerScript or from explicit values, sent with Write
 * and Read, and turned by CreateSelection into a NetworkPlayerSelection for stage setup.
 */
using UnityEngine;
using UnityEngine.Networking;
using Logic.Mode;
using Logic.Farm;

namespace Logic.Mode
{
	/// <summary>
	/// Class contains information about a remote player needed for setting up each player instance.
	/// </summary>
	public class RemotePlayerSpawnData
	{
		public RemotePlayerSpawnData(PlayerScript player)
		{
			this.avatar = player.Avatar;
			this.slot = player.PlayerSlot;
			this.isFarmOwner = player.IsFarmOwner;
			this.experience = player.Experience;
			this.effort = player.Effort;
			this.playerSpawnInfo = new PlayerSpawnInfo(player);
			this.permissions = player.Permissions;
		}

		public RemotePlayerSpawnData(PlayerAvatar avatar, bool isFarmOwner, byte slot, Experience experience,
			Effort effort, PlayerSpawnInfo spawnInfo)
		{
			this.avatar = avatar;
			this.slot = slot;
			this.isFarmOwner = isFarmOwner;
			this.playerSpawnInfo = spawnInfo;
			this.experience = experience;
			this.effort = effort;
			// This constructor grants no permissions; callers set them afterwards through the
			// Permissions property.
			this.permissions = PlayerPermissions.None;
		}

		/// <summary>
		/// Used only by Read, which assigns every field directly from the stream.
		/// </summary>
		private RemotePlayerSpawnData()
		{
		}

		public PlayerAvatar Avatar => this.avatar;

		public byte Slot => this.slot;

		public PlayerPermissions Permissions
		{
			get => this.permissions;
			set => this.permissions = value;
		}

		public NetworkPlayerSelection CreateSelection()
		{
			// Passes the same PlayerSpawnInfo instance on to the selection rather than a copy, so
			// later changes to one are seen by the other.
			return new NetworkPlayerSelection(this.slot, this.isFarmOwner, this.avatar, this.experience, this.effort, this.permissions, 
				this.playerSpawnInfo);
		}

		public void Write(NetworkWriter writer)
		{
			// The field order is slot, avatar, owner flag, permissions, experience, effort, spawn
			// info; Read must follow the same sequence.
			writer.Write(this.slot);
			this.avatar.Write(writer);
			writer.Write(this.isFarmOwner);
			// Permissions are narrowed to one byte, so any enum value above 255 does not survive
			// the round trip.
			writer.Write((byte) this.permissions);
			this.experience.ToBinary(writer);
			this.effort.ToBinary(writer);
			this.playerSpawnInfo.Write(writer);
		}

		public static RemotePlayerSpawnData Read(NetworkReader reader)
		{
			var remotePlayer = new RemotePlayerSpawnData();
			remotePlayer.slot = reader.ReadByte();
			remotePlayer.avatar = PlayerAvatar.Read(reader);
			remotePlayer.isFarmOwner = reader.ReadBoolean();
			remotePlayer.permissions = (PlayerPermissions) reader.ReadByte();
			remotePlayer.experience = Experience.FromBinary(reader, GameGlobals.PlayerExperienceFunction, 100u);
			// Effort is rebuilt from the experience just read, so experience must be read first.
			remotePlayer.effort = Effort.FromBinary(reader, remotePlayer.experience);
			remotePlayer.playerSpawnInfo = PlayerSpawnInfo.Read(reader);
			return remotePlayer;
		}

		// --------------------------------------------------- PRIVATE FIELDS

		private PlayerAvatar avatar;
		private byte slot;
		private PlayerPermissions permissions;
		private PlayerSpawnInfo playerSpawnInfo;
		private Experience experience;
		private bool isFarmOwner;
		private Effort effort;
	}
}
