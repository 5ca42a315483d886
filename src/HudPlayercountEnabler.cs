/*
 * Shows or hides its GameObject once at start by comparing the local player count with
 * ThanPlayerCount.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudPlayercountEnabler : MonoBehaviour
{
	public enum Condition
	{
		Lower,
		Equal,
		Bigger,
	}

	public Condition EnableIf;
	public int ThanPlayerCount = 4;

	// Use this for initialization
	void Start ()
	{
		bool enable = false;
		var playerCount = 1;

		// A missing stage or list, or fewer than two players, counts as one player; for example,
		// Bigger than 4 with 2 players deactivates the object.
		if (StageScript.Instance != null && StageScript.Instance.LocalPlayers != null && StageScript.Instance.LocalPlayers.Count > 1)
		{
			playerCount = StageScript.Instance.LocalPlayers.Count;
		}

		switch (EnableIf)
		{
			case Condition.Bigger:
				enable = playerCount > ThanPlayerCount;
				break;
			case Condition.Equal:
				enable = playerCount == ThanPlayerCount;
				break;
			case Condition.Lower:
				enable = playerCount < ThanPlayerCount;
				break;
		}

		gameObject.SetActive(enable);
	}
}
