/*
 * Fills one player row with the gamertag, avatar, level and a details line, and refreshes it every
 * five seconds of real time while enabled. The details line comes from the network player in the
 * same slot: a favorite marker, then either a host marker or a ping.
 */
using System.Collections;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class PlayerDetails : MonoBehaviour
{
	public TextMeshProUGUI Gamertag;
	public TextMeshProUGUI Details;
	public TextMeshProUGUI Level;

	public Image Avatar;

	private PlayerScript player;


	public void SetPlayer(PlayerScript player)
	{
		this.player = player;
		UpdatePlayer(true);
	}

	public void UpdatePlayer(bool setTexture = false)
	{
		Gamertag.text = player.PlayerSelection.Gamertag;

		// The avatar sprite is rebuilt only when asked, as SetPlayer does; the timed refresh keeps
		// the existing one.
		if (setTexture)
		{
			var texture = player.PlayerSelection.Gamer.GetTexture(GamerTextureSize.Small) as Texture2D;
			if (texture != null)
			{
				Avatar.sprite = UnityEngine.Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
			}
		}

		string details = string.Empty;
		var otherPlayer = MilkNetworkManager.singleton.GetPlayerFromSlot(player.PlayerSelection.Slot);
		if (otherPlayer != null)
		{
			if (otherPlayer.HasGamer)
			{
				if (FarmManager.Instance.IsFavorite(otherPlayer.Gamer.UniqueId))
				{
					details += Localization.GetSnippet("{Favorite}") + " ";
				}
			}

			if (otherPlayer.IsHost)
			{
				details += Localization.GetSnippet("{Host}");
			}
			else
			{
				// Ping is half the server round trip in milliseconds, using integer division:
				// 0.1234 s rounds to 123 ms and gives 61.
				int ping = Mathf.RoundToInt(otherPlayer.ServerRTT * 1000) / 2;
				details += ping;
				details += FarmHelper.GetPingSnippet(ping);
			}
		}
		Details.SetText(details);

		Level.SetText(Localization.GetSnippet("{PlayerLevel}") + player.Experience.Level.ToString());
	}

	private void OnEnable()
	{
		StartCoroutine(UpdatePlayerCoroutine());
	}

	IEnumerator UpdatePlayerCoroutine()
	{
		while (true)
		{
			yield return new WaitForSecondsRealtime(5.0f);
			if(player == null) { yield break; }
			UpdatePlayer();
		}
	}
}
