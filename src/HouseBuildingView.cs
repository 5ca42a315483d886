/*
 * Shows the construction stage of a house by swapping in a per-step prefab from the house's
 * resources. Init subscribes to step-completion and payment events and shows the current step. A
 * payment shows the paid step and plays building effects, while a completion redraws only once all
 * steps are done. Start plays the effects for a fresh house, and ShowStep replaces stepInstance
 * each time.
 */
using System;
using Logic.Farm.Buildings;
using UnityEngine;
using Lorrevia.Utils;

class HouseBuildingView : BaseBuildingView
{
    GameObject stepInstance;

    public HouseBuilding House { get { return BaseBuilding as HouseBuilding; } }

    public override void Init(FarmDataView farmDataView, BaseBuilding building)
    {
        base.Init(farmDataView, building);

        HouseBuilding hb = building as HouseBuilding;
        hb.OnStepComplete += OnStepComplete;
        hb.OnPayNextStep += OnPayNextStep;

        // In ReadyToUpgrade the view shows one step back from the completed count.
        if (hb.State == HouseBuilding.HouseConstructionState.ReadyToUpgrade)
        {
            ShowStep(hb, Math.Max(0, hb.CompletedConstructionSteps - 1));
        }
        else
        {
            ShowStep(hb, hb.CompletedConstructionSteps);
        }
    }

    protected override void Start()
    {
        base.Start();

        var housebuilding = ( BaseBuilding as HouseBuilding );
        // Effects play only for a house with no completed steps and no wait progress.
        if ( housebuilding.CompletedConstructionSteps == 0 && housebuilding.WaitProgress < float.Epsilon )
        {
            showBuildingEffects();
        }
    }

    void showBuildingEffects()
    {
        // An inactive object gets no fades and no spawned effect.
        if ( !gameObject.activeInHierarchy )
        {
            return;
        }

        AlphaFader[] faders = gameObject.GetComponentsInChildren<AlphaFader>();
        if ( faders != null && faders.Length > 0 )
        {
            foreach ( AlphaFader fader in faders )
            {
                // Every AlphaFader under the view fades, including those on the current step
                // prefab.
                fader.Fade( 3, 0.05f, 1.0f );
            }
        }

        HouseBuilding houseBuilding = ( BaseBuilding as HouseBuilding );
        if ( houseBuilding == null )
        {
            return;
        }

        var resources = ShopManager.GetResources<HouseBuildingResourceDefinition>( houseBuilding.Definition );
        if ( resources == null )
        {
            return;
        }
        // The harvest effect prefab is reused here as the building effect.
        GameObject prefab = resources.HarvestFxPrefab;
        if ( prefab == null )
        {
            return;
        }

        GameObject.Instantiate( prefab, transform.position, transform.rotation );
    }

    void OnPayNextStep(HouseBuilding hb, uint stepsComplete)
    {
        // The redraw comes before the effects, so the fader search finds the new step prefab.
        ShowStep(hb, stepsComplete);

        showBuildingEffects();
    }

    void ShowStep(HouseBuilding hb, uint stepsComplete)
    {
        if (stepInstance != null)
        {
            // Destroy takes effect at the end of the frame. Unparenting first keeps the old step
            // out of GetComponentsInChildren calls made this frame, such as the fader search in
            // showBuildingEffects.
            stepInstance.transform.parent = null;
            Destroy(stepInstance);
        }

        HouseBuildingResourceDefinition resources = ShopManager.GetResources<HouseBuildingResourceDefinition>(hb.Definition);
        // The prefab follows the stepsComplete argument, which also decides the wobble.
        GameObject prefab = resources.GetConstructionPrefab(stepsComplete);
        stepInstance = Instantiate(prefab, transform);
        stepInstance.transform.Reset();

        if ( gameObject.activeInHierarchy )
        {
            // Steps 0 and 4 reset the scale to one before wobbling.
            if ( stepsComplete == 0 || stepsComplete == 4 )
            {
                transform.localScale = Vector3.one;
                DoWobbles( true );
            }
            CheckPlayerCollision();
        }
    }

    void OnStepComplete(HouseBuilding hb, uint stepsComplete)
    {
        // Any count below ConstructionSteps keeps the current model. Example: with 4 steps, counts
        // 1 to 3 do nothing here and 4 redraws.
        if (stepsComplete >= hb.Definition.ConstructionSteps)
        {
            ShowStep(hb, stepsComplete);
        }
    }

    protected override void OnDestroy()
    {
        // Base cleanup runs first; BaseBuilding is read afterwards to find the house to
        // unsubscribe from.
        base.OnDestroy();

        HouseBuilding hb = BaseBuilding as HouseBuilding;
        if (hb != null)
        {
            hb.OnStepComplete -= OnStepComplete;
            hb.OnPayNextStep -= OnPayNextStep;
        }
    }
}
