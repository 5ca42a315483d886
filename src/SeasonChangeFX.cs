/*
 * Plays a sound and the particle systems for the new season when the farm's season changes.
 * Nothing plays outside a stage, in photo mode, with no local player, or while that player is busy
 * with anything other than chat or shop. Start subscribes to the season and weather-spot events,
 * and OnDestroy removes the season handler.
 */
using UnityEngine;

public class SeasonChangeFX : MonoBehaviour
{
    public ParticleSystem[] SpringParticles;
    public ParticleSystem[] SummerParticles;
    public ParticleSystem[] FallParticles;
    public ParticleSystem[] WinterParticles;

    public ClipGroup SeasonChangeSfx;

    private void Start()
    {
        StageScript.Instance.FarmData.OnSeasonChange += FarmData_OnSeasonChange;

        if (WeatherScript.Instance != null)
            WeatherScript.Instance.OnSpotChange += Instance_OnSpotChange;
        CheckLightColor();
    }

    private void Instance_OnSpotChange(int obj)
    {
        CheckLightColor();
    }

    void OnDestroy()
    {
        // Checks HasInstance before reading StageScript.Instance, so teardown after the stage is
        // gone is skipped.
        if (BaseStageScript.HasInstance && StageScript.Instance.FarmData != null)
            StageScript.Instance.FarmData.OnSeasonChange -= FarmData_OnSeasonChange;
    }

    private void CheckLightColor()
    {
    }

    private Color GetSeasonColor(Season season)
    {
        switch (season)
        {
            case Season.Fall:
                return new Color(1, .5f, 0);
            case Season.Summer:
                return new Color(1, 1, 0);
            case Season.Spring:
                return new Color(0, 1, 0);
            case Season.Winter:
                return new Color(.5f, .5f, 1);
        }

        // Any season value outside the four cases falls back to the spring green.
        return new Color(0, 1, 0);
    }

    private void FarmData_OnSeasonChange(Season currentSeason, WeatherEffects effect)
    {
        if (!BaseStageScript.HasInstance)
            return;

        if (StageScript.Instance.PhotoMode)
            return;

        if (!StageScript.Instance.HasLocalPlayer)
            return;

        // A busy player still gets the effect while chatting or shopping, and any other busy state
        // suppresses it.
        if(StageScript.Instance.LocalPlayer.IsBusy && StageScript.Instance.LocalPlayer.BusyState != LocalPlayerScript.BusyStates.Chat && StageScript.Instance.LocalPlayer.BusyState != LocalPlayerScript.BusyStates.Shop)
            return;

        if(SeasonChangeSfx != null)
            Lorrevia.Utils.AudioUtils.PlaySound(SeasonChangeSfx);

        CheckLightColor();

        switch (currentSeason)
        {
            case Season.Spring:
                foreach (ParticleSystem ps in SpringParticles)
                    ps.Play();
                break;

            case Season.Summer:
                foreach (ParticleSystem ps in SummerParticles)
                    ps.Play();
                
                break;

            case Season.Fall:
                foreach (ParticleSystem ps in FallParticles)
                    ps.Play();
                break;

            case Season.Winter:
                foreach (ParticleSystem ps in WinterParticles)
                    ps.Play();
                break;
        }
    }
}
