/*
 * Stores one lighting look: sun light, ambient gradient, fog, reflection cubemap and skybox shader
 * values. SaveSettingsFromScene copies the current scene state into the asset and
 * LoadSettingsToScene writes it back. Both go through the first WeatherScript found and call its
 * Init before using Sunlight or SkyboxMaterial.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeatherSpot", menuName = "Definitions/Weather Spot")]
public class WeatherSpotDefinition : ScriptableObject
{
	// Directional Light Settings
	[Header("Light Settings")]
	public float LightIntensity = 1f;
	public Color LightColor;
	[Range(0f, 1f)] public float LightShadowStrength = 0.75f;

	// Ambient Settings
	[Header("Ambient Settings")]
	public Color AmbientSky;
	public Color AmbientEquator;
	public Color AmbientGround;
	public Color FogColor;
	/// <summary>
	/// Distances in world units, which Unity uses for linear fog.
	/// </summary>
	public float FogStart = 50f;
	public float FogEnd = 400f;

	// sky settings
	[Header("Sky Settings")]
	public Color SkyColor;
	public Color CloudColor;
	public Color EquatorColor;
	public Color StarColor;
	public Color GroundColor;
	/// <summary>
	/// Applied as the custom reflection on load; saving does not read it, so it keeps its assigned
	/// value.
	/// </summary>
	public Cubemap FakeReflection;

	/// <summary>
	/// HDR, since ColorUsage allows values above 1.
	/// </summary>
	[ColorUsage(false, true)]
	[Header("Sun Settings")]
	public Color SunColor;
	public float SunSize;
	public float SunGlowSize;
	public float SunGlowIntensity;

	/// <summary>
	/// Requires a WeatherScript in the open scene, and the skybox material must have each named
	/// property.
	/// </summary>
	public void SaveSettingsFromScene()
	{
		WeatherScript ws = FindObjectOfType(typeof(WeatherScript)) as WeatherScript;
		ws.Init();

		LightIntensity = ws.Sunlight.intensity;
		LightColor = ws.Sunlight.color;
		LightShadowStrength = ws.Sunlight.shadowStrength;

		AmbientSky = RenderSettings.ambientSkyColor;
		AmbientEquator = RenderSettings.ambientEquatorColor;
		AmbientGround = RenderSettings.ambientGroundColor;
		FogColor = RenderSettings.fogColor;
		FogStart = RenderSettings.fogStartDistance;
		FogEnd = RenderSettings.fogEndDistance;

		var sbMat = ws.SkyboxMaterial;
		SkyColor = sbMat.GetColor("_SkyColor");
		CloudColor = sbMat.GetColor("_CloudColor");
		EquatorColor = sbMat.GetColor("_EquatorColor");
		StarColor = sbMat.GetColor("_StarColor");
		GroundColor = sbMat.GetColor("_GroundColor");

		SunColor = sbMat.GetColor("_SunColor");
		SunSize = sbMat.GetFloat("_SunSize");
		SunGlowSize = sbMat.GetFloat("_SunGlowSize");
		SunGlowIntensity = sbMat.GetFloat("_SunGlowIntensity");
	}

	/// <summary>
	/// Writes back the same groups that saving reads, plus the reflection cubemap; values are set
	/// outright, so the look changes in one step.
	/// </summary>
	public void LoadSettingsToScene()
	{
		WeatherScript ws = FindObjectOfType(typeof(WeatherScript)) as WeatherScript;
		ws.Init();

		ws.Sunlight.intensity = LightIntensity;
		ws.Sunlight.color = LightColor;
		ws.Sunlight.shadowStrength = LightShadowStrength;

		RenderSettings.ambientSkyColor = AmbientSky;
		RenderSettings.ambientEquatorColor = AmbientEquator;
		RenderSettings.ambientGroundColor = AmbientGround;
		RenderSettings.fogColor = FogColor;
		RenderSettings.fogStartDistance = FogStart;
		RenderSettings.fogEndDistance = FogEnd;
		RenderSettings.customReflection = FakeReflection;

		var sbMat = ws.SkyboxMaterial;
		sbMat.SetColor("_SkyColor", SkyColor);
		sbMat.SetColor("_CloudColor", CloudColor);
		sbMat.SetColor("_EquatorColor", EquatorColor);
		sbMat.SetColor("_StarColor", StarColor);
		sbMat.SetColor("_SunColor", SunColor);
		sbMat.SetColor("_GroundColor", GroundColor);

		sbMat.SetFloat("_SunSize", SunSize);
		sbMat.SetFloat("_SunGlowSize", SunGlowSize);
		sbMat.SetFloat("_SunGlowIntensity", SunGlowIntensity);
	}
}
