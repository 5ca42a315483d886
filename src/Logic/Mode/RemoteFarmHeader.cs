/*
 * Describes a farm whose data and player list arrive separately from a remote source. SetFarm and
 * SetPlayers fill in the two parts, and SetError ends the wait. LoadFarm returns the farm already
 * received without doing further loading.
 */
using System;
using System.Collections.Generic;
using Logic.Farm;

namespace Logic.Mode
{
	/// <summary>
	/// Class for farm header information loaded from remote datasource.
	/// </summary>
	public class RemoteFarmHeader : FarmHeader
	{
		public RemoteFarmHeader()
		{
		}

		public RemoteFarmHeader(FarmData farmData)
		{
			this.farmData = farmData;
		}

		public FarmData FarmData => this.farmData;

		public List<RemotePlayerSpawnData> SpawnData => this.spawnData;

		public PlayerPermissions Permissions => this.permissions;

		public override FarmhandSelection FarmhandSelection => this.farmhandSelection;

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this reads as (farm and spawn data both set) or
		/// error. For example, if SetError is called before anything arrives, Finished is true and
		/// Success is false.
		/// </summary>
		public bool Finished => this.farmData != null && this.spawnData != null || this.error;

		public bool Success => Finished && !this.error;

		public bool Error => this.error;

		public void SetError()
		{
			this.error = true;
		}

		public void SetFarm(FarmData farm)
		{
			this.farmData = farm;
			// Links the farm back to this header, so passing null throws here.
			this.farmData.SetHeader(this);
		}

		public void SetPlayers(PlayerPermissions permissions, List<RemotePlayerSpawnData> players, FarmhandSelection farmhandSelection)
		{
			this.spawnData = players;
			this.permissions = permissions;
			this.farmhandSelection = farmhandSelection;
		}

		public override FarmData LoadFarm(Action<FarmData, bool> onFarmLoaded)
		{
			if (onFarmLoaded != null)
			{
				// The callback runs immediately with success true, even if farmData has not
				// arrived yet.
				onFarmLoaded(this.farmData, true);
			}
			return this.farmData;
		}

		// --------------------------------------------------- PRIVATE FIELDS

		private FarmData farmData;
		private List<RemotePlayerSpawnData> spawnData;
		private PlayerPermissions permissions;
		private FarmhandSelection farmhandSelection;
		private bool error;
	}
}
