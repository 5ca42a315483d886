/// <summary>
/// Vehicle customization parts Body, Pattern and Antenna; Count is 3.
/// </summary>
public enum VehicleCustomizationCategory { Body, Pattern, Antenna, Count };
