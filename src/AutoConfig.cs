/*
 * Picks graphics settings by measuring the frame rate. With VSync off and a high frame cap, it
 * tunes one setting tier at a time, stepping its level up or down between measurements until the
 * rate settles, then saves the result and moves to the title panel. DoAutoConfig drives the
 * search, SetQuality writes a level into GlobalConfig, and MeasureFPS applies the pending settings
 * and returns frames per second through a Future. Tiers are tuned in enum order, so each later
 * tier is measured with the earlier tiers at their chosen levels.
 */
using Config;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;


public class AutoConfig : MilkPanel
{
	/// <summary>
	/// Setting tiers, tuned in declaration order; Count is only the loop bound.
	/// </summary>
	private enum AutoTiers
	{
		RenderSize,
		Quality,
		AmbientOcclusion,
		AntiAlias,
		MotionBlur,
		DepthOfField,
		Count
	}

	/// <summary>
	/// Render scale steps from 0.5 (RS_05 = 0) to 1.0 (RS_10 = 5); SetQuality maps each step to its
	/// scale.
	/// </summary>
	enum TierQuality_RenderSize
	{
		RS_05,
		RS_06,
		RS_07,
		RS_08,
		RS_09,
		RS_10
	}

	public AutoConfig() : base()
	{ }

	public override void Start()
	{
		base.Start();
		StartCoroutine(DoAutoConfig());
	}

	public override void Update()
	{
		base.Update();
	}

	IEnumerator DoAutoConfig()
	{
		// A high cap keeps the measured rate from being held down by a frame limit, so it can pass
		// the 70 fps bar.
		Application.targetFrameRate = 1000;
		SetInitialQuality();

		for (AutoTiers tier = AutoTiers.RenderSize; tier < AutoTiers.Count; tier++) {
			var firstLoop = true;
			var direction = false;

			var tierQuality = InitialTierQuality(tier);
			while (true) {
				SetQuality(tier, tierQuality);

				var fps = new Future<float>();
				yield return MeasureFPS(fps);

				// Above 70 fps a level may rise, below 62 it must fall, and between the two it
				// stays; both checks stay within 0..MaxTierQuality. Example: RenderSize starts at
				// 5, its maximum, so the first pass goes down; 50 fps at 5 steps to 4, and 65 fps
				// at 4 stops there with a 0.9 render scale.
				var canIncrease = fps > 70f && tierQuality < MaxTierQuality(tier);
				var hasToDecrease = fps < 62 && tierQuality > 0;
				// The first measurement fixes this tier's direction: up when there is headroom,
				// otherwise down.
				if (firstLoop) {
					if (canIncrease) {
						direction = true;
					} else {
						direction = false;
					}
					firstLoop = false;
				} else {
					// A reading that crosses the opposite threshold moves back or forward one step
					// and ends the tier without measuring again.
					if (direction && hasToDecrease) {
						tierQuality--;
						SetQuality(tier, tierQuality);
						break;
					} else if (!direction && canIncrease) {
						tierQuality++;
						SetQuality(tier, tierQuality);
						break;
					}
				}

				if (direction) {
					if (canIncrease) {
						tierQuality++;
						continue;
					} else {
						break;
					}
				} else {
					if (hasToDecrease) {
						tierQuality--;
						continue;
					} else {
						break;
					}
				}
			}
		}

		// SetQuality has already written the final levels; VSync is turned back on, the
		// initial-config flag is cleared and the result is saved.
		GlobalConfig.GraphicsConfig.VSync = true;
		GlobalConfig.GraphicsConfig.Apply();
		GlobalConfig.Instance.DoInitialConfig = false;
		SceneUtils.BroadcastAll("OnSettingsChanged");
		GlobalConfig.Instance.Save();

		// Restore 
		Application.targetFrameRate = -1;

		Continue();
	}

	/// <summary>
	/// Puts every tier at its starting level before tuning, so the first measurements start from
	/// the same baseline.
	/// </summary>
	private void SetInitialQuality()
	{
		GlobalConfig.GraphicsConfig.VSync = false;
		for (AutoTiers i = AutoTiers.RenderSize; i < AutoTiers.Count; i++) {
			SetQuality(i, InitialTierQuality(i));
		}
	}

	/// <summary>
	/// Starting level for each tier; any value not listed falls back to 0.
	/// </summary>
	private int InitialTierQuality(AutoTiers tier)
	{
		switch (tier) {
			case AutoTiers.RenderSize: return (int)TierQuality_RenderSize.RS_10;
			case AutoTiers.Quality: return 2;
			case AutoTiers.AmbientOcclusion: return 1;
			case AutoTiers.AntiAlias: return 2;
			case AutoTiers.DepthOfField: return 0;
			case AutoTiers.MotionBlur: return 0;
		}
		return 0;
	}

	/// <summary>
	/// Highest level the search may reach; Quality uses the last index of Unity's quality levels.
	/// </summary>
	private int MaxTierQuality(AutoTiers tier)
	{
		switch (tier) {
			case AutoTiers.RenderSize: return (int)TierQuality_RenderSize.RS_10;
			case AutoTiers.Quality: return QualitySettings.names.Length - 1;
			case AutoTiers.AmbientOcclusion: return 4;
			case AutoTiers.AntiAlias: return 3;
			case AutoTiers.DepthOfField: return 3;
			case AutoTiers.MotionBlur: return 4;
		}
		return 0;
	}


	/// <summary>
	/// Only writes the value into GlobalConfig; it takes effect when MeasureFPS calls Apply. A
	/// RenderSize level outside 0..5 leaves the scale unchanged.
	/// </summary>
	private void SetQuality(AutoTiers tier, int quality)
	{
		Debug.Log("Setting Tier " + tier + " quality to " + quality);
		switch (tier) {
			case AutoTiers.RenderSize:
				switch ((TierQuality_RenderSize)quality) {
					case TierQuality_RenderSize.RS_05: GlobalConfig.Instance.RenderSize = 0.5f; break;
					case TierQuality_RenderSize.RS_06: GlobalConfig.Instance.RenderSize = 0.6f; break;
					case TierQuality_RenderSize.RS_07: GlobalConfig.Instance.RenderSize = 0.7f; break;
					case TierQuality_RenderSize.RS_08: GlobalConfig.Instance.RenderSize = 0.8f; break;
					case TierQuality_RenderSize.RS_09: GlobalConfig.Instance.RenderSize = 0.9f; break;
					case TierQuality_RenderSize.RS_10: GlobalConfig.Instance.RenderSize = 1.0f; break;
				}
				break;

			case AutoTiers.Quality:
				GlobalConfig.GraphicsConfig.Quality = quality;
				break;

			case AutoTiers.AntiAlias:
				GlobalConfig.Instance.Antialiasing = (AntiAliasQuality)quality;
				break;
			case AutoTiers.DepthOfField:
				GlobalConfig.Instance.DepthOfField = (DepthOfFieldLevel)quality;
				break;

			case AutoTiers.MotionBlur:
				GlobalConfig.Instance.MotionBlur = (MotionBlurQuality)quality;
				break;

			case AutoTiers.AmbientOcclusion:
				GlobalConfig.Instance.AmbientOcclusion = (AmbientOcclusionLevel)quality;
				break;
		}
	}

	private IEnumerator MeasureFPS(Future<float> fps)
	{
		GlobalConfig.Instance.Apply();
		SceneUtils.BroadcastAll("OnSettingsChanged");
		yield return null; // Wait a bit for settings to apply
		yield return null;
		yield return null;

		// Averages over a 0.25 s real-time window, e.g. 30 frames in 0.25 s gives 120 fps; real
		// time keeps the result independent of Time.timeScale.
		var time = Time.realtimeSinceStartup;
		var frames = Time.frameCount;

		yield return new WaitForSecondsRealtime(0.25f);

		var newTime = Time.realtimeSinceStartup;
		var newFrames = Time.frameCount;

        var frameRate = (newFrames - frames) / (newTime - time);
		fps.Value = frameRate;

		Debug.Log("Measured FPS: " + fps.Value + "(" + (newFrames - frames) + "F, " + (newTime - time) + "s)");
	}

	/// <summary>
	/// Switches to the title menu panel; the search calls this when it finishes.
	/// </summary>
	public void Continue()
	{
		PanelManager.Instance.Switch("UI/Menu/Title", true);
	}
}
