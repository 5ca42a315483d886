using Lorrevia.Game.Network;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base of the network transforms: the side with authority sends a snapshot of its object ten
/// times a second (a client through a command that the host relays, the host straight to every
/// client) and the other sides ease their copy of the object toward the latest snapshot.
/// </summary>
public abstract class NetworkSnapshotTransform : MilkNetworkBehaviour
{
    private const int kCmdSnapshot = 1298417209;
    private const int kRpcSnapshot = 1298417210;
    private const float SendInterval = 0.1f;
    /// <summary>A copy further than this from the snapshot jumps instead of easing (a teleport).</summary>
    private const float SnapDistance = 4f;

    protected byte ownerSlot = 255;
    protected uint buildingId;
    private float nextSend;
    private bool received;

    static NetworkSnapshotTransform()
    {
        RegisterCommandDelegate(typeof(NetworkSnapshotTransform), kCmdSnapshot, InvokeCmdSnapshot);
        RegisterRpcDelegate(typeof(NetworkSnapshotTransform), kRpcSnapshot, InvokeRpcSnapshot);
    }

    /// <summary>
    /// A joining machine gets the copies before it leaves the menu for the stage, so they outlive
    /// scene loads as the network players do.
    /// </summary>
    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public override void OnSetOwner(byte slot)
    {
        ownerSlot = slot;
    }

    public void OnSetBuildingId(uint id)
    {
        buildingId = id;
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            writer.Write(ownerSlot);
            writer.WritePackedUInt32(buildingId);
        }
        return initialState;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            ownerSlot = reader.ReadByte();
            buildingId = reader.ReadPackedUInt32();
        }
    }

    /// <summary>The object this transform moves; null while it does not exist yet.</summary>
    protected abstract Transform Target { get; }

    protected abstract void Capture();
    protected abstract void Write(NetworkWriter writer);
    protected abstract void Read(NetworkReader reader);
    protected abstract Vector3 SnapshotPosition { get; }
    protected abstract Quaternion SnapshotRotation { get; }
    protected abstract Vector3 SnapshotSpeed { get; }

    /// <summary>Sends the next snapshot at once, so the copies jump with the object.</summary>
    protected void SendNow()
    {
        nextSend = 0f;
    }

    protected virtual void Update()
    {
        var target = Target;
        if (target == null)
        {
            return;
        }

        if (hasAuthority)
        {
            // A client that has stopped (kicked, or its host gone) sends nothing more.
            if (Time.time >= nextSend && (isServer || ClientScene.ready))
            {
                nextSend = Time.time + SendInterval;
                Capture();
                Send(isServer ? kRpcSnapshot : kCmdSnapshot);
            }
        }
        else if (received)
        {
            Vector3 position = SnapshotPosition;
            if ((target.position - position).sqrMagnitude > SnapDistance * SnapDistance)
            {
                target.position = position;
            }
            else
            {
                // Leads by the snapshot's speed over one interval, then eases there.
                float k = Mathf.Clamp01(Time.deltaTime * 10f);
                target.position = Vector3.Lerp(target.position, position + SnapshotSpeed * SendInterval, k);
            }
            target.rotation = Quaternion.Lerp(target.rotation, SnapshotRotation, Mathf.Clamp01(Time.deltaTime * 10f));
        }
    }

    private void Send(int hash)
    {
        var writer = new NetworkWriter();
        writer.Write((short)0);
        writer.Write((short)(hash == kRpcSnapshot ? 2 : 5));
        writer.WritePackedUInt32((uint)hash);
        writer.Write(netId);
        Write(writer);
        if (hash == kRpcSnapshot)
        {
            SendRPCInternal(writer, 0, "RpcSnapshot");
        }
        else
        {
            SendCommandInternal(writer, 0, "CmdSnapshot");
        }
    }

    private static void InvokeCmdSnapshot(NetworkBehaviour obj, NetworkReader reader)
    {
        var transformSync = (NetworkSnapshotTransform)obj;
        transformSync.Read(reader);
        transformSync.received = true;
        transformSync.Send(kRpcSnapshot);
    }

    private static void InvokeRpcSnapshot(NetworkBehaviour obj, NetworkReader reader)
    {
        var transformSync = (NetworkSnapshotTransform)obj;
        if (!transformSync.hasAuthority)
        {
            transformSync.Read(reader);
            transformSync.received = true;
        }
    }
}
