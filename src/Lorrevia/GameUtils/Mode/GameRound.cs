/*
 * Base for a round tied to shared game data of type T. FinishRound first tells the game data the
 * round ended, then raises OnRoundFinished with this round. Subclasses supply PrepareStage.
 */
using System;

namespace Lorrevia.GameUtils.Mode
{
	public abstract class GameRound<T> : IGameRound, IDisposable where T:IGameData
	{
		protected T gameData;

		public T GameData
		{
			get { return gameData; }
		}

		public event Action<IGameRound> OnRoundFinished;

		public GameRound(T persistentData)
		{
			gameData = persistentData;
		}

		public virtual void FinishRound()
		{
			gameData.RoundEnded();

			if (OnRoundFinished != null)
				OnRoundFinished(this);
		}

		public abstract void PrepareStage();

		public virtual void Dispose()
		{
		}
	}
}
