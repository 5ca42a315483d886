/// <summary>
/// Two body types, with Male as 0 and Female as 1.
/// </summary>
public enum BodyTypes { Male, Female };
