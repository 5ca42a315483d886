/// <summary>
/// Fish kinds, including FishingContest at 3; Count is 4.
/// </summary>
public enum FishRaces { Fish, Piranha, Shark, FishingContest, Count }
