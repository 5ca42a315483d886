/*
 * Spawns an interaction effect at an internal building's view when an unlock-chunk building
 * reports an interaction. Init keeps the building and subscribes only for the UnlockChunk type,
 * and OnDestroy unsubscribes.
 */
using Logic.Farm.Buildings;
using UnityEngine;

public class InternalBuildingView : BaseBuildingView
{
    [Header( "Internal Building Properties" )]
    public GameObject InteractFxPrefab;

    Logic.Farm.Buildings.InternalBuilding building = null;

    /// <summary>
    /// Returns the same object as BaseBuilding, typed as InternalBuilding, or null for other kinds.
    /// </summary>
    public Logic.Farm.Buildings.InternalBuilding Decoration { get { return BaseBuilding as Logic.Farm.Buildings.InternalBuilding; } }

    public override void Init( FarmDataView farmDataView , BaseBuilding baseBuilding )
    {
        base.Init( farmDataView , baseBuilding );

        if ( baseBuilding != null)
        {
            building = baseBuilding as Logic.Farm.Buildings.InternalBuilding;

            switch ( building.InternalType )
            {
                case InternalBuildingTypes.UnlockChunk:
                    {
                        building.OnInteract += Building_OnInteract;
                    }
                    break;
            }
        }
    }

    protected override void OnDestroy()
    {
        if ( building != null )
        {
            building.OnInteract -= Building_OnInteract;
        }
        base.OnDestroy();
    }

    void Building_OnInteract()
    {
        if ( InteractFxPrefab != null )
        {
            // The effect uses the view's position and rotation but is not parented to it, so it
            // stays in the scene independently of this object.
            GameObject.Instantiate( InteractFxPrefab , transform.position , transform.rotation );
        }
    }
}
