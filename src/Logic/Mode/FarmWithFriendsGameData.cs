using Lorrevia.GameUtils.Mode;

namespace Logic.Mode
{
    /// <summary>
    /// What lasts through a farm game: the farm played, the main player's avatar, and the network
    /// logic while the game is online.
    /// </summary>
    public class FarmWithFriendsGameData : IGameData
    {
        private readonly FarmWithFriendsGameSetup setup;
        private FarmWithFriendsGameRound currentRound;
        private FWFNetworkLogic networkLogic;
        private FarmHeader farm;
        private PlayerAvatar avatar;

        public FarmWithFriendsGameData(FarmWithFriendsGameSetup setup)
        {
            this.setup = setup;
        }

        public FarmWithFriendsGameSetup Setup => setup;

        public IGameRound CurrentRound => currentRound;

        public FWFNetworkLogic NetworkLogic => networkLogic;

        public bool IsOnline => networkLogic != null;

        public FarmHeader Farm => farm;

        public PlayerAvatar Avatar => avatar;

        public void SetFarm(FarmHeader farm, PlayerAvatar avatar)
        {
            this.farm = farm;
            this.avatar = avatar;
        }

        /// <summary>
        /// Called once the network manager runs the session that this game plays in.
        /// </summary>
        public void StartOnline(MilkNetworkManager manager)
        {
            networkLogic = new FWFNetworkLogic(manager);
        }

        public void StopOnline()
        {
            networkLogic?.Dispose();
            networkLogic = null;
            if (MilkNetworkManager.singleton != null)
            {
                MilkNetworkManager.singleton.Stop();
            }
        }

        public void PrepareNextRound()
        {
            currentRound?.Dispose();
            currentRound = new FarmWithFriendsGameRound(this);
        }

        public void RoundEnded()
        {
        }

        public void Dispose()
        {
            currentRound?.Dispose();
            currentRound = null;
        }
    }
}
