/*
 * Keeps a record of one player's session, with the join time, gamer data and unique id taken at
 * construction. Leave drops the player reference, sets HasLeft and stamps the leave time.
 */
namespace Logic {

	public class RecentPlayer {
		private string      gamerData;
		private System.DateTime joinTime;
		private bool            hasLeft;
		private MilkNetworkPlayerBehaviour player;
		private System.DateTime leaveTime;
		private string       uniqueId;


		/// <summary>
		/// Gamer data and unique id are read now, so they stay readable after Leave sets Player to
		/// null.
		/// </summary>
		public RecentPlayer(MilkNetworkPlayerBehaviour player) {
			this.player    = player;
			this.gamerData = player.GamerData;
			this.uniqueId  = player.Gamer.UniqueId;
			this.joinTime  = System.DateTime.Now;
			this.hasLeft   = false;
		}

		/// <summary>
		/// LeaveTime stays default(DateTime) until this runs; a second call overwrites it.
		/// </summary>
		public void Leave() {
			this.player    = null;
			this.hasLeft   = true;
			this.leaveTime = System.DateTime.Now;
		}

		public string GamerData {
			get {
				return this.gamerData;
			}
		}

		public System.DateTime JoinTime {
			get {
				return this.joinTime;
			}
		}

		public bool HasLeft {
			get {
				return this.hasLeft;
			}
		}

		public MilkNetworkPlayerBehaviour Player {
			get {
				return this.player;
			}
		}

		public System.DateTime LeaveTime {
			get {
				return this.leaveTime;
			}
		}

		public string UniqueId {
			get {
				return this.uniqueId;
			}
		}

	}

}
