/// <summary>
/// Internal building roles: SpawnPoint as 0 and UnlockChunk as 1.
/// </summary>
public enum InternalBuildingTypes { SpawnPoint, UnlockChunk }
