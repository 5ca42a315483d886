/*
 * Chooses the footstep override set from location and weather: none indoors, "Rain" or "Snow"
 * outdoors in that weather, and none otherwise. It is re-evaluated at start, on each season change
 * and after each house transition.
 */
using UnityEngine;

public class FarmFootsteps : CharacterFootsteps
{
	protected override void Start()
	{
		base.Start();
		if(BaseStageScript.HasInstance)
		{
			StageScript.Instance.FarmData.OnSeasonChange += FarmData_OnSeasonChange;
			if(StageScript.Instance.HasLocalPlayer)
			{
				StageScript.Instance.LocalPlayer.OnEndHouseTransition += LocalPlayer_OnEndHouseTransition;
			}
			updateFootsteps();
		}
	}

	private void updateFootsteps()
	{
		// Being indoors takes priority, so indoor steps ignore rain or snow outside.
		if(StageScript.Instance.HasLocalPlayer && StageScript.Instance.LocalPlayer.IsInHouse)
		{
			SetActiveOverride(null);
		}
		else
		{
			// weather first
			switch(StageScript.Instance.FarmData.CurrentWeather)
			{
				case WeatherEffects.Rain:
					SetActiveOverride("Rain");
					break;
				case WeatherEffects.Snow:
					SetActiveOverride("Snow");
					break;
				default:
					SetActiveOverride(null);
					break;
			}
		}
	}

	private void LocalPlayer_OnEndHouseTransition(PlayerScript arg1, bool isInside)
	{
		updateFootsteps();
	}

	private void FarmData_OnSeasonChange(Season arg1, WeatherEffects arg2)
	{
		updateFootsteps();
	}
}
