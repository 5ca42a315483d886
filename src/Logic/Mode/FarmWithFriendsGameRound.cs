using Logic.Farm;
using Lorrevia.GameUtils.Mode;

namespace Logic.Mode
{
    /// <summary>
    /// One visit to the farm: builds the stage parameters (the farm and the players who start on
    /// it) that the stage reads when it loads.
    /// </summary>
    public class FarmWithFriendsGameRound : GameRound<FarmWithFriendsGameData>
    {
        private StageParameters stageParameters;

        public FarmWithFriendsGameRound(FarmWithFriendsGameData gameData) : base(gameData)
        {
        }

        internal StageParameters StageParameters => stageParameters;

        /// <summary>
        /// The stage announces itself when it loads; nothing in the round depends on it.
        /// </summary>
        public void SetStage(StageScript stage)
        {
        }

        /// <summary>
        /// On the player's own farm the local players start there (the first of a split screen is
        /// the owner); on a remote farm the players sent by the host come first, then this player.
        /// </summary>
        public override void PrepareStage()
        {
            FarmManager manager = FarmManager.Instance;
            FarmWithFriendsGameSetup setup = gameData.Setup;
            stageParameters = new StageParameters();
            stageParameters.Farm = gameData.Farm;
            if (gameData.Farm is RemoteFarmHeader remote)
            {
                byte localSlot = MilkNetworkManager.singleton != null ? MilkNetworkManager.singleton.LocalSlot : (byte)0;
                foreach (RemotePlayerSpawnData spawnData in remote.SpawnData)
                {
                    if (spawnData.Slot != localSlot)
                    {
                        stageParameters.AddSelection(spawnData.CreateSelection());
                    }
                }
                stageParameters.AddSelection(new LocalPlayerSelection(setup.PlayerIndex, false, localSlot, gameData.Avatar, manager.PlayerExperience, manager.PlayerEffort, remote.Permissions, new PlayerSpawnInfo()));
                return;
            }
            uint fuel = gameData.Farm is LocalFarmHeader local ? local.PlayerFuel : 0u;
            if (setup.SplitScreen == null || setup.SplitScreen.Count == 0)
            {
                stageParameters.AddSelection(new LocalPlayerSelection(setup.PlayerIndex, true, 0, gameData.Avatar, manager.PlayerExperience, manager.PlayerEffort, PlayerPermissions.Full, new PlayerSpawnInfo(fuel)));
                return;
            }
            for (int i = 0; i < setup.SplitScreen.Count; i++)
            {
                SplitScreenScreen.SplitScreenSlotSelection selection = setup.SplitScreen[i];
                Experience experience = i == 0 ? manager.PlayerExperience : new Experience(GameGlobals.PlayerExperienceFunction, GameGlobals.PlayerLevelCap);
                Effort effort = i == 0 ? manager.PlayerEffort : new Effort(experience);
                stageParameters.AddSelection(new LocalPlayerSelection(setup.PlayerIndex, i == 0, (byte)i, selection.Avatar, experience, effort, PlayerPermissions.Full, new PlayerSpawnInfo(i == 0 ? fuel : 0u), i == 0, selection.gamepadIndex, (byte)i));
            }
        }
    }
}
