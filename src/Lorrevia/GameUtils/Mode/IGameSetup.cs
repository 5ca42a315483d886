namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// Chosen before a game starts; builds the game's data.
    /// </summary>
    public interface IGameSetup
    {
        IGameData SetupGameData();
    }
}
