using UnityEngine.Networking;

/// <summary>
/// Host migration for the game's network manager: hooked to each client as it starts.
/// </summary>
public class MilkMigrationManager : NetworkMigrationManager
{
    public void ClientStarted(NetworkClient client)
    {
        Initialize(client, null);
    }
}
