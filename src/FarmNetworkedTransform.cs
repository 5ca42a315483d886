/*
 * Sends a building's moving FarmNetworkView from the host to other machines as snapshots of
 * position, speed and rotation. Capture samples the target and derives a speed from the previous
 * capture, Write and Read move the snapshot through the network writer and reader, and the
 * Snapshot properties give the received values to the base class. The view is found by building id
 * once, then cached.
 */
using Unity;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Carries a moving farm object (a building's FarmNetworkView, found by the building's id) from
/// the host to the other machines.
/// </summary>
public class FarmNetworkedTransform : NetworkSnapshotTransform
{
    public struct PlayerSnapshot
    {
        public Vector3 position;
        public Vector3 speed;
        public Quaternion rotation;
        public Vector3 rotationSpeed;
    }

    private PlayerSnapshot snapshot;
    private FarmNetworkView view;
    private Vector3 lastPosition;

    private FarmNetworkView View
    {
        get
        {
            // The scene-wide search runs only while nothing is cached; a destroyed view compares
            // equal to null in Unity, so the search runs again after it is gone.
            if (view == null)
            {
                foreach (var candidate in FindObjectsOfType<FarmNetworkView>())
                {
                    var buildingView = candidate.GetComponentInParent<BaseBuildingView>();
                    if (buildingView != null && buildingView.BaseBuilding != null && buildingView.BaseBuilding.Id == buildingId)
                    {
                        view = candidate;
                        break;
                    }
                }
            }
            return view;
        }
    }

    protected override Transform Target => View != null ? View.transform : null;

    protected override void Capture()
    {
        Transform target = view.transform;
        snapshot.position = target.position;
        // Speed is the movement since the previous capture divided by 0.1: moving 0.5 units gives
        // 5. lastPosition starts at zero, so the first capture measures from the origin.
        snapshot.speed = (target.position - lastPosition) / 0.1f;
        snapshot.rotation = target.rotation;
        lastPosition = target.position;
    }

    protected override void Write(NetworkWriter writer)
    {
        GeneratedNetworkCode._WritePlayerSnapshot_FarmNetworkedTransform(writer, snapshot);
    }

    protected override void Read(NetworkReader reader)
    {
        snapshot = GeneratedNetworkCode._ReadPlayerSnapshot_FarmNetworkedTransform(reader);
    }

    protected override Vector3 SnapshotPosition => snapshot.position;
    protected override Quaternion SnapshotRotation => snapshot.rotation;
    protected override Vector3 SnapshotSpeed => snapshot.speed;
}
