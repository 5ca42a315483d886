namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// One round of a game; GameManager hands it out through the game data.
    /// </summary>
    public interface IGameRound
    {
    }
}
