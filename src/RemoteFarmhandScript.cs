/*
 * Farmhand variant whose public methods mostly just set its state or snap it onto a tile, and
 * whose IsRemote reports true. ReturnToBase and Teleport place the transform at a tile's terrain
 * height and raise the teleport callback with the old and new positions.
 */
using System;
using Logic.Farm;
using Logic.Farm.Contents;
using UnityEngine;

internal class RemoteFarmhandScript : FarmhandScript 
{   
    public override bool IsRemote
    {
        get { return true; }
    }

    public override void ReturnToBase()
    {
        // Base is the building's top-left tile. Facing is randomized and any rigidbody velocity is
        // cleared so the farmhand rests idle there.
        Vector3 target = GameGlobals.GetTilePosition(building.TopLeftTile, building.FarmData.GetTileHeight(building.TopLeftTile));
        Vector3 from = transform.position;
        
        transform.position = target;
        transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.value*360f, Vector3.up);
        InvokeTeleport(from, target);

        State = FarmhandState.Idle;
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
        }
    }

    public void StartWorking(FarmTileId targetTile)
    {
       base.StartWorking(targetTile);
    }

    public void SetIdle()
    {
        State = FarmhandState.Idle;
    }

    public void PerformWork(FarmTileId targetTile)
    {
        base.PerformWork(targetTile);
    }

    public void Teleport(FarmTileId targetTile)
    {
        Vector3 target = GameGlobals.GetTilePosition(targetTile, building.FarmData.GetTileHeight(targetTile));
        Vector3 from = transform.position;
        transform.position = target;
        InvokeTeleport(from, target);
    }

    public void StartTeleport()
    {
        State = FarmhandState.TeleportingToTile;
    }

    public void GoToTile(FarmTileId targetTile)
    {
        State = FarmhandState.GoingToTile;
    }

    public void StartJumpFence()
    {
        State = FarmhandState.Jump;
    }
}
