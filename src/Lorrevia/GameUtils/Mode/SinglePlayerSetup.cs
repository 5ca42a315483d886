/*
 * Setup for one player that keeps the player's index from construction, while building the game
 * data is still left to subclasses.
 */
using Lorrevia.Utils;

namespace Lorrevia.GameUtils.Mode
{
	public abstract class SinglePlayerSetup : GameSetup
	{
		private PlayerIndex playerIndex;

		public SinglePlayerSetup(PlayerIndex index)
		{
			playerIndex = index;
		}
		
		public PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}
	}
}
