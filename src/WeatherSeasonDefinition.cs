/*
 * Asset holding a season's tint color and its strength, defaulting to 1.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeatherSeason", menuName = "Definitions/Weather Season")]
public class WeatherSeasonDefinition : ScriptableObject
{
	public Color Color;
	public float TintStrength = 1f;
}
