using System;

namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// The data that lasts across the rounds of one game.
    /// </summary>
    public interface IGameData : IDisposable
    {
        IGameRound CurrentRound { get; }

        void PrepareNextRound();

        void RoundEnded();
    }
}
