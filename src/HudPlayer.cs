/*
 * Drives the local player's HUD: level and fuel gauges, an effort countdown panel and the gamer
 * avatar. Start subscribes to the player's fuel, experience and effort events and pushes each
 * current value once so the gauges are filled before any change fires; OnDestroy removes the same
 * handlers.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Logic.Farm;
using Lorrevia.Utils;
using Lorrevia.Game;
using TMPro;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;

public class HudPlayer : HudOwner
{
	public HudRoundProgress LevelProgress;
	public HudRoundProgress FuelProgress;
	public UnityEngine.UI.Image PlayerAvatar;

	[Header("Effort Properties")]
	public CanvasGroup EffortPanel;
	public CanvasGroup EffortDetails;
	public ClipGroup EffortTickSfx;
	public ClipGroup EffortEndSfx;

	StringBuilder stringBuilder;
	TextMeshProUGUI effortLabel;
	HudRoundProgress effortProgress;
	Animation effortTickAnimation;
	/// <summary>
	/// Divisor that turns effort into a 0..1 gauge fill; for example, effort 30 with maxEffort 60
	/// gives 0.5.
	/// </summary>
	float maxEffort;

	protected override void Start()
	{
		base.Start();

		stringBuilder = new StringBuilder();

		// The host takes the effort present at start as the maximum, while other peers derive it
		// from the player's level.
		if(StageScript.Instance.IsHost)
		{
			maxEffort = player.Effort.Value;
		}
		else
		{
			maxEffort = GameGlobals.MaxEffort(player.Experience.Level);
		}

		OnFuelChange(player.FuelProgress);
		player.OnFuelChange += OnFuelChange;

		player.OnPlayerExperienceChange += LocalPlayer_OnPlayerExperienceChange;
		LocalPlayer_OnPlayerExperienceChange(player.Experience);

		// This call runs before the child components below are looked up, and the panel is hidden
		// right after, so the panel only appears on the next effort change above zero.
		LocalPlayer_OnPlayerEffortChange(player.Effort.Value);
		if(EffortPanel != null)
		{
			EffortPanel.alpha = 0f;

			effortLabel	= EffortPanel.GetComponentInChildren<TextMeshProUGUI>();
			effortProgress = EffortPanel.GetComponentInChildren<HudRoundProgress>();
			effortTickAnimation = EffortPanel.GetComponentInChildren<Animation>();
			player.OnPlayerEffortChange += LocalPlayer_OnPlayerEffortChange;

		}

		// The avatar comes from the platform gamer at the setup's player index; the sprite spans
		// the whole texture with a centred pivot and 100 pixels per unit.
		var texture = PlatformInterface.Instance.GetGamer(GameManager.GetGameData<FarmWithFriendsGameData>().Setup.PlayerIndex).GetTexture(GamerTextureSize.Size64) as Texture2D;

		if(texture != null && PlayerAvatar != null)
		{
			PlayerAvatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
		}
	}

	void LocalPlayer_OnPlayerExperienceChange(Experience exp)
	{
		if(LevelProgress == null)
		{
			return;
		}

		LevelProgress.value = exp.Progress;
		stringBuilder.Length = 0;
		stringBuilder.AppendNumber(exp.Level);
		FarmHelper.SetLabelText(LevelProgress.Label, stringBuilder);
	}

	void LocalPlayer_OnPlayerEffortChange(uint effort)
	{
		if(EffortPanel == null)
		{
			return;
		}

		// Alpha is tested before it is updated, so sounds only play while the panel was already
		// showing: effort 0 plays the end sound, and 1 to 10 play the tick sound and animation.
		if(StageScript.Instance.IsHost && EffortPanel.alpha > 0f)
		{
			if(effort <= 0 && EffortEndSfx != null)
			{
				AudioUtils.PlaySound(EffortEndSfx);
			}
			else if( effort <=10 && EffortTickSfx != null)
			{
				AudioUtils.PlaySound(EffortTickSfx);

				if(effortTickAnimation != null)
				{
					effortTickAnimation.Play();
				}
			}
		}

		EffortPanel.alpha = effort > 0 ? 1 : 0;

		if(EffortPanel.alpha >= 1f)
		{
			if(effortProgress != null)
			{
				effortProgress.value = effort / maxEffort;
			}

			// The time readout is formatted only on the host, where the details group is visible.
			EffortDetails.alpha = StageScript.Instance.IsHost ? 1 : 0;

			if(EffortDetails.alpha > 0f)
			{
				stringBuilder.Length = 0;
				FarmHelper.FormatTime(effort, this.stringBuilder, false);
			}
			FarmHelper.SetLabelText(effortLabel, stringBuilder);
		}
	}

	void OnDestroy()
	{
		if(StageScript.Instance != null && player != null)
		{
			// Mirrors Start, which subscribes only when EffortPanel is set.
			if(EffortPanel != null)
			{
				player.OnPlayerEffortChange -= LocalPlayer_OnPlayerEffortChange;
			}

			player.OnFuelChange -= OnFuelChange;

			player.OnPlayerExperienceChange -= LocalPlayer_OnPlayerExperienceChange;

		}
	}

	void OnFuelChange(float progress)
	{
		FuelProgress.value = progress;
	}
}
