// The host builds the scenes' objects and the tests drive the game's own internal classes
// (GameInitScript, GameConfig, MilkParty, ...), as the engine does from its scenes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
