// The tests drive the game's own internal classes (GameConfig, MilkParty, ...).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
