/*
 * Shows a farm item in a planter decoration by spawning its model under PlanterRoot. Init shows
 * the current PlanterContents and subscribes to data changes for the Planter interaction. Each
 * change clears PlanterRoot and spawns the new item through PlaceItem. A view that starts without
 * a bound building shows a broccoli crop instead.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;

class DecorationViewPlanter : DecorationView
{
    public Transform PlanterRoot;

    protected override void Start()
    {
        base.Start();

        // With no BaseBuilding the view has no farm data, so a fixed crop is shown. The crop is
        // moved to this object's layer so it renders with the rest of the view.
        if ( BaseBuilding == null )
        {
            var go = PlaceItem( ShopManager.GetFarmItem( "CropBroccoli" ) );
            if ( go != null )
            {
                SceneUtils.SetLayerRecursive( go, gameObject.layer );
            }
        }
    }

    public override void Init( FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding building )
    {
        base.Init( farmDataView, building );

        var decoration = building as Logic.Farm.Buildings.Decoration;
        if ( decoration != null )
        {
            switch ( decoration.Definition.Interaction )
            {
                case DecorationDefinition.DecorationInteractionTypes.Planter:
                    OnPlanterChange( decoration.PlanterContents );
                    decoration.OnDataChange += OnDataChange;
                    break;
            }
        }
    }

    protected override void OnDestroy()
    {
        if ( Decoration != null )
        {
            Decoration.OnDataChange -= OnDataChange;
        }
        base.OnDestroy();
    }

    void OnDataChange( Logic.Farm.Buildings.Decoration.DecorationData decorationData )
    {
        switch ( Decoration.Definition.Interaction )
        {
            case DecorationDefinition.DecorationInteractionTypes.Planter:
                OnPlanterChange( decorationData as Logic.Farm.Buildings.Decoration.PlanterData );
                break;
        }
    }

    void OnPlanterChange( Logic.Farm.Buildings.Decoration.PlanterData signData )
    {
        if ( PlanterRoot == null )
        {
            return;
        }
        // Clearing happens before the null check, so empty contents leave the planter empty,
        // unlike the flag and sign views, which keep their last look.
        SceneUtils.DestroyChildren( PlanterRoot.gameObject, false, false );

        if ( signData == null || signData.Item == null )
        {
            return;
        }

        PlaceItem( signData.Item );
    }

    /// <summary>
    /// Returns the spawned object, or null when the item has no shop resources.
    /// </summary>
    private GameObject PlaceItem( FarmItemDefinition item )
    {
        ShopResourceDefinition resources = ShopManager.GetResources( item );
        if ( resources == null )
        {
            return null;
        }

        GameObject spawned = null;
        // Uses the preview prefab when one exists and otherwise falls back to the main prefab.
        // Either one gets its transform reset under PlanterRoot and a random yaw.
        if ( resources.PreviewPrefab != null )
        {
            spawned = Instantiate( resources.PreviewPrefab, PlanterRoot );
            spawned.transform.Reset();
            spawned.transform.localRotation = Quaternion.Euler( 0, GameMath.Random.NextFloat( 360 ), 0 );
        }
        else
        {
            spawned = Instantiate( resources.Prefab, PlanterRoot );
            spawned.transform.Reset();
            spawned.transform.localRotation = Quaternion.Euler( 0, GameMath.Random.NextFloat( 360 ), 0 );
        }

        CropDefinition crop = item as CropDefinition;
        if ( crop != null )
        {
            // Crops are scaled uniformly by ScaleAsDecoration; for example, 0.5 halves the model
            // on every axis. Other items keep the scale left by Reset.
            spawned.transform.localScale = new Vector3( crop.ScaleAsDecoration, crop.ScaleAsDecoration, crop.ScaleAsDecoration );
        }
        return spawned;
    }
}
