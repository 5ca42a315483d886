/*
 * Tints the first child Image with a player slot's colour, converting the 1-based PlayerIndex to
 * the 0-based lookup index.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudPlayerColor : MonoBehaviour
{
	[Range(1, 4)]
	public int PlayerIndex = 1;


	void Start()
	{
		var image = GetComponentInChildren<Image>();

		if(image != null)
		{
			image.color = GameGlobals.GetPlayerColor(PlayerIndex - 1);
		}
	}
}
