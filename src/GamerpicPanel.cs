/*
 * Shows the main player's picture, gamertag and experience. The panel stays transparent unless
 * FarmManager exists, a main player index is set and the platform returns that gamer. The picture
 * becomes a centered sprite at 100 pixels per unit only when the texture is a Texture2D, and the
 * progress icon shows the experience progress and level.
 */
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class GamerpicPanel : MonoBehaviour
{
	public Image Gamerpic;
	public TextMeshProUGUI Gamertag;

	void Start()
	{
		CanvasGroup group = GetComponent<CanvasGroup>();
		group.alpha = 0f;

		if (FarmManager.HasInstance &&
			GameManager.MainPlayerIndex.HasValue)
		{
			ISignedInGamer player = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
			if (player != null)
			{
				Texture2D tex = player.GetTexture(GamerTextureSize.Small) as Texture2D;
				if (tex != null)
				{
					Gamerpic.sprite = Sprite.Create(
						tex,
						new Rect(0f, 0f, tex.width, tex.height),
						new Vector2(0.5f, 0.5f),
						100f);
				}
				Gamertag.text = player.Gamertag;

				group.alpha = 1f;

				HudRoundProgress progressIcon = GetComponentInChildren<HudRoundProgress>();
				progressIcon.value = FarmManager.Instance.PlayerExperience.Progress;
				progressIcon.Label.text = FarmManager.Instance.PlayerExperience.Level.ToString();
			}
		}
	}
}
