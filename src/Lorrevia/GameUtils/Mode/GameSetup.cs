/*
 * Abstract setup whose SetupGameData builds the game data that GameManager.StartGame stores.
 */
namespace Lorrevia.GameUtils.Mode
{
	public abstract class GameSetup : IGameSetup
	{
		public abstract IGameData SetupGameData();
	}
}
