/// <summary>
/// Weather effects, with None as 0, then Rain, Snow and Heat.
/// </summary>
public enum WeatherEffects { None, Rain, Snow, Heat }
