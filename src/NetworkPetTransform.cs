/*
 * Syncs a pet's position, estimated velocity and heading through the snapshot base class. The pet
 * is reached through the player in the owning slot on every access, so it follows whatever pet
 * that player has now, and it is null while no stage exists.
 */
using Unity;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Carries the movement of a player's pet to the other machines.
/// </summary>
public class NetworkPetTransform : NetworkSnapshotTransform
{
    public struct PetSnapshot
    {
        public Vector3 position;
        public Vector3 speed;
        public float rotation;
    }

    private PetSnapshot snapshot;
    private Vector3 lastPosition;

    private PetScript Pet
    {
        get
        {
            var player = BaseStageScript.HasInstance ? StageScript.Instance.GetPlayerFromSlot(ownerSlot) : null;
            return player != null ? player.Pet : null;
        }
    }

    protected override Transform Target => Pet != null ? Pet.transform : null;

    protected override void Capture()
    {
        var pet = Pet.transform;
        snapshot.position = pet.position;
        // Velocity is the distance moved since the last capture divided by the 0.1 s send
        // interval: a pet that moved 0.3 m between sends reports 3 m/s.
        snapshot.speed = (pet.position - lastPosition) / 0.1f;
        snapshot.rotation = pet.eulerAngles.y;
        lastPosition = pet.position;
    }

    protected override void Write(NetworkWriter writer)
    {
        GeneratedNetworkCode._WritePetSnapshot_NetworkPetTransform(writer, snapshot);
    }

    protected override void Read(NetworkReader reader)
    {
        snapshot = GeneratedNetworkCode._ReadPetSnapshot_NetworkPetTransform(reader);
    }

    protected override Vector3 SnapshotPosition => snapshot.position;
    protected override Quaternion SnapshotRotation => Quaternion.Euler(0f, snapshot.rotation, 0f);
    protected override Vector3 SnapshotSpeed => snapshot.speed;
}
