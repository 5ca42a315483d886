/*
 * Chooses an ambience clip for the current weather and time of day and plays it through the
 * jukebox, choosing again when the weather spot or the season changes. When a single local player
 * enters a house, it moves the audio mixer to a house snapshot.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;

public class AmbienceScript : MonoBehaviour {
	public AudioClip[] Day;
	public AudioClip[] Night;
	public AudioClip[] Rain;
	public AudioClip[] Heat;
	public UnityEngine.Audio.AudioMixerSnapshot MixerHouse;

	void Start () {

		WeatherScript.Instance.OnSpotChange += OnSpotChange;
		StageScript.Instance.FarmData.OnSeasonChange += SeasonChange;

		UpdateWeather(StageScript.Instance.FarmData.CurrentWeather);

		StageScript.Instance.LocalPlayer.OnBeginHouseTransition += LocalPlayer_OnBeginHouseTransition;
	}

	private void LocalPlayer_OnBeginHouseTransition(PlayerScript ps, bool isInHouse) {
		// The house snapshot is used only with one local player; with several, the jukebox's own
		// snapshot is restored, even on entering.
		if (isInHouse && StageScript.Instance.LocalPlayers.Count <= 1) {
			MixerHouse.TransitionTo(2f);
		}
		else {
			JukeboxScript.Instance.Snapshot.TransitionTo(2f);
		}
	}

	void SeasonChange(Season season, WeatherEffects effect)
	{
		UpdateWeather(effect);
	}

	void UpdateWeather(WeatherEffects effect) {

        // Rain and heat are checked before night, so a rainy night plays a rain clip.
        if (effect == WeatherEffects.Rain) {
            JukeboxScript.Instance.Play(GameMath.PickOne(Rain));
        }
        else if (effect == WeatherEffects.Heat) {
            JukeboxScript.Instance.Play(GameMath.PickOne(Heat));
        }
		else if (WeatherScript.Instance.IsNight) {
			JukeboxScript.Instance.Play(GameMath.PickOne(Night));
		}
		else {
			JukeboxScript.Instance.Play(GameMath.PickOne(Day));
		}

		// While the lone player is indoors, the house snapshot is reapplied immediately with a
		// transition time of 0.
		if (StageScript.Instance.LocalPlayer.IsInHouse && StageScript.Instance.LocalPlayers.Count <= 1) {
			MixerHouse.TransitionTo(0f);
		}
	}

	private void OnSpotChange(int spot) {
		UpdateWeather(StageScript.Instance.FarmData.CurrentWeather);
	}
}
