/*
 * Syncs a player's position, velocity, heading, sprinting and vehicle state through the snapshot
 * base class, finding the player by its owner slot on every access.
 */
using Unity;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Carries a player's movement, and whether it runs or drives, to the other machines.
/// </summary>
public class NetworkPlayerTransform : NetworkSnapshotTransform
{
    public struct PlayerSnapshot
    {
        public Vector3 position;
        public Vector3 speed;
        public float rotation;
        public bool running;
        public bool vehicle;
    }

    private PlayerSnapshot snapshot;

    private PlayerScript Player => BaseStageScript.HasInstance ? StageScript.Instance.GetPlayerFromSlot(ownerSlot) : null;

    protected override Transform Target => Player != null ? Player.transform : null;

    protected override void Capture()
    {
        var player = Player;
        snapshot.position = player.transform.position;
        // Velocity is the facing direction times the controller's measured ground speed; a player
        // facing +z at 4 m/s sends (0, 0, 4), even while it walks sideways.
        snapshot.speed = player.transform.forward * player.Controller.Speed;
        snapshot.rotation = player.transform.eulerAngles.y;
        snapshot.running = player.Controller.IsSprinting;
        snapshot.vehicle = player.UsingVehicle;
    }

    protected override void Write(NetworkWriter writer)
    {
        GeneratedNetworkCode._WritePlayerSnapshot_NetworkPlayerTransform(writer, snapshot);
    }

    protected override void Read(NetworkReader reader)
    {
        snapshot = GeneratedNetworkCode._ReadPlayerSnapshot_NetworkPlayerTransform(reader);
        // The vehicle flag is applied on every read, and only to a remote copy, so a local
        // player's own vehicle state is not overwritten by a snapshot.
        if (Player is RemotePlayerScript remote)
        {
            remote.SetVehicle(snapshot.vehicle);
        }
    }

    protected override Vector3 SnapshotPosition => snapshot.position;
    protected override Quaternion SnapshotRotation => Quaternion.Euler(0f, snapshot.rotation, 0f);
    protected override Vector3 SnapshotSpeed => snapshot.speed;
}
