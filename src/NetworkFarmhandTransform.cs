/*
 * Syncs one farmhand's position, velocity and heading through the snapshot base class. The
 * farmhand is found by matching its building's id against the buildingId that arrives with the
 * object's initial state, and is cached once found. The sending side fills the snapshot in
 * Capture, Write and Read carry it, and the other sides read it back through the three Snapshot
 * properties.
 */
using Unity;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Carries the movement of the farmhand of one building (found by the building's id) from the
/// host to the other machines.
/// </summary>
public class NetworkFarmhandTransform : NetworkSnapshotTransform
{
    public struct FarmhandSnapshot
    {
        public Vector3 position;
        public Vector3 speed;
        public float rotation;
    }

    private FarmhandSnapshot snapshot;
    private FarmhandScript farmhand;

    private FarmhandScript Farmhand
    {
        get
        {
            if (farmhand == null)
            {
                // Scans every FarmhandScript until one's building id matches; while none does, the
                // field stays null and the search repeats on the next access, which the base
                // class's Update makes every frame.
                foreach (var candidate in FindObjectsOfType<FarmhandScript>())
                {
                    if (candidate.Building != null && candidate.Building.Id == buildingId)
                    {
                        farmhand = candidate;
                        farmhand.SetNetworkTransform(this);
                        break;
                    }
                }
            }
            return farmhand;
        }
    }

    protected override Transform Target => Farmhand != null ? Farmhand.transform : null;

    /// <summary>The farmhand jumped: the copies jump with it instead of walking there.</summary>
    public void WasTeleported(Vector3 position, Quaternion rotation)
    {
        SendNow();
    }

    protected override void Capture()
    {
        // Reads the field directly: the base class only calls Capture after Target, and so the
        // lookup, has returned the farmhand.
        snapshot.position = farmhand.transform.position;
        snapshot.speed = farmhand.Velocity;
        snapshot.rotation = farmhand.transform.eulerAngles.y;
    }

    protected override void Write(NetworkWriter writer)
    {
        GeneratedNetworkCode._WriteFarmhandSnapshot_NetworkFarmhandTransform(writer, snapshot);
    }

    protected override void Read(NetworkReader reader)
    {
        snapshot = GeneratedNetworkCode._ReadFarmhandSnapshot_NetworkFarmhandTransform(reader);
    }

    protected override Vector3 SnapshotPosition => snapshot.position;
    protected override Quaternion SnapshotRotation => Quaternion.Euler(0f, snapshot.rotation, 0f);
    protected override Vector3 SnapshotSpeed => snapshot.speed;
}
