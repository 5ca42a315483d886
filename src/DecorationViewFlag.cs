/*
 * Shows a flag decoration's chosen flag texture on one of two renderers. Init draws the current
 * FlagContents and subscribes to data changes for the Flag interaction. Later changes arrive
 * through OnDataChange, and OnDestroy unsubscribes. Country flags use the flipped renderer and
 * other flags use the normal one, with the other renderer hidden.
 */
using UnityEngine;

class DecorationViewFlag : DecorationView
{
    [Header( "Flag Sign Properties" )]
    public MeshRenderer Flag;
    public MeshRenderer FlagFlipped;

    public override void Init(FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding building)
    {
        base.Init(farmDataView, building);

        Logic.Farm.Buildings.Decoration decoration = building as Logic.Farm.Buildings.Decoration;
        if (decoration != null)
        {
            switch (decoration.Definition.Interaction)
            {
                case DecorationDefinition.DecorationInteractionTypes.Flag:
                    OnFlagChange(decoration.FlagContents);
                    decoration.OnDataChange += OnDataChange;
                    break;
            }
        }
    }

    protected override void OnDestroy()
    {
        if (Decoration != null)
        {
            Decoration.OnDataChange -= OnDataChange;
        }
        base.OnDestroy();
    }

    void OnDataChange(Logic.Farm.Buildings.Decoration.DecorationData decorationData)
    {
        switch (Decoration.Definition.Interaction)
        {
            case DecorationDefinition.DecorationInteractionTypes.Flag:
                // The cast yields null for data of another kind, and OnFlagChange ignores null.
                OnFlagChange(decorationData as Logic.Farm.Buildings.Decoration.FlagData);
                break;
        }
    }

    void OnFlagChange(Logic.Farm.Buildings.Decoration.FlagData flagData)
    {
        // Missing data or missing resources leave the flag as it was rather than clearing it.
        if (flagData == null || flagData.Flag == null)
        {
            return;
        }

        FlagResourceDefinition resources = ShopManager.GetResources(flagData.Flag);
        if (resources == null)
        {
            return;
        }

        MeshRenderer shown;
        MeshRenderer hidden;
        // One renderer is chosen and the other is hidden, so only one flag is visible after each
        // change.
        if (flagData.Flag.IsCountryFlag)
        {
            shown = FlagFlipped;
            hidden = Flag;
        }
        else
        {
            shown = Flag;
            hidden = FlagFlipped;
        }

        if (hidden != null)
        {
            hidden.gameObject.SetActive(false);
        }

        if (shown != null)
        {
            // Reading material gives this renderer its own copy, so the texture change does not
            // spread to other objects sharing the material asset.
            shown.material.mainTexture = resources.Texture;
            shown.gameObject.SetActive(true);
        }
    }
}
