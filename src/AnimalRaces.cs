/// <summary>
/// Lists the animal kinds; trailing Count equals 9, the number before it.
/// </summary>
public enum AnimalRaces { Chicken, Rabbit, Pig, Cow, Sheep, Horse, Ostrich, Valentines, Easter, Count };
