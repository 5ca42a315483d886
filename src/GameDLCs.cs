/// <summary>
/// DLC packs with None first as 0; Count is 11.
/// </summary>
public enum GameDLCs { None, Japan, China, Mexico, SupportersPack, Viking, Medieval, Rome, Pirate, OuterSpace, Spain, Count }
