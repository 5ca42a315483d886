/// <summary>
/// Pet body types, with None as 0, then Dog, Cat and Bird.
/// </summary>
public enum PetBodyTypes { None, Dog, Cat, Bird };
