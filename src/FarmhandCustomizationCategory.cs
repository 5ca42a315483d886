/// <summary>
/// Farmhand customization categories; only Body exists, so Count equals 1.
/// </summary>
public enum FarmhandCustomizationCategory { Body, Count };
