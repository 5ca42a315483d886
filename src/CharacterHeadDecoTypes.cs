/// <summary>
/// Two kinds of head decoration: Glasses as 0 and Earrings as 1.
/// </summary>
public enum CharacterHeadDecoTypes { Glasses, Earrings };
