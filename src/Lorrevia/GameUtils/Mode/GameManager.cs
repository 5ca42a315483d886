/*
 * Static holder for the current game session: the main player's index, the setup that creates game
 * data, and the game data whose current round is exposed. SetSetup must be called before
 * StartGame, which asks the setup for fresh game data. Clear disposes that data and drops both the
 * data and the setup. The typed getters return null or false instead of throwing when no game is
 * running or the type does not match.
 */
using Lorrevia.Utils;
using UnityEngine;

namespace Lorrevia.GameUtils.Mode
{
	public static class GameManager
	{
		private static PlayerIndex? mainPlayerIndex = null;

		public static PlayerIndex? MainPlayerIndex
		{
			get { return mainPlayerIndex; }
		}

		private static IGameSetup currentSetup = null;

		public static IGameSetup CurrentSetup
		{
			get { return currentSetup; }
		}

		private static IGameData gameData = null;

		public static IGameData GameData
		{
			get
			{
				return gameData;
			}
		}

		public static T GetGameData<T>() where T:class, IGameData
		{
			return gameData as T;
		}

        public static bool TryGetGameData<T>(out T result) where T : class, IGameData
        {
			// A null gameData also fails this test, so false is returned when no game is running.
			if (!(gameData is T))
            {
                result = null;
                return false;
            }
            result = gameData as T;
            return true;
        }
        
		public static IGameRound CurrentRound
		{
			get
			{
				if (gameData != null)
				{
					return gameData.CurrentRound;
				}
				return null;
			}
		}

		public static T GetCurrentRound<T>() where T : class, IGameRound
		{
			if (gameData == null)
				return null;
			return gameData.CurrentRound as T;
		}

        public static bool TryGetCurrentRound<T>(out T result) where T : class, IGameRound
        {
            if (gameData == null)
            {
                result = null;
                return false;
            }

            result = gameData.CurrentRound as T;
            // Also false when the round exists but is not a T, or when the round itself is null.
            return result != null;
        }

		public static void SetMainPlayer(PlayerIndex playerIndex)
		{
			mainPlayerIndex = playerIndex;
		}

		public static void ClearMainPlayer()
		{
			mainPlayerIndex = null;
		}

		public static void SetSetup(IGameSetup setup)
		{
			currentSetup = setup;
		}

		public static void StartGame()
		{
			// Any earlier gameData is replaced here without being disposed, since only Clear
			// disposes it. With no setup set, this throws.
			gameData = currentSetup.SetupGameData();
		}

		public static void PrepareNextRound()
		{
			if (gameData != null)
			{
				gameData.PrepareNextRound();
			}
		}

		public static void Clear()
		{
			if (gameData != null)
			{
				gameData.Dispose();
			}
			gameData = null;
			// The main player index is left as it is here; ClearMainPlayer resets it.
			currentSetup = null;
		}
	}
}
