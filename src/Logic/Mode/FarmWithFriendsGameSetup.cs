using System.Collections.Generic;
using Lorrevia;
using Lorrevia.GameUtils.Mode;

namespace Logic.Mode
{
    /// <summary>
    /// A game of one farm for the main player, with the split-screen players that joined on this
    /// machine (null when playing alone).
    /// </summary>
    public class FarmWithFriendsGameSetup : SinglePlayerSetup
    {
        private readonly List<SplitScreenScreen.SplitScreenSlotSelection> splitScreen;

        public FarmWithFriendsGameSetup(PlayerIndex playerIndex, List<SplitScreenScreen.SplitScreenSlotSelection> splitScreen = null) : base(playerIndex)
        {
            this.splitScreen = splitScreen;
        }

        public List<SplitScreenScreen.SplitScreenSlotSelection> SplitScreen => splitScreen;

        public override IGameData SetupGameData()
        {
            return new FarmWithFriendsGameData(this);
        }
    }
}
