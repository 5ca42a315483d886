/*
 * Shows a sign decoration's item as a sprite on every renderer in SignList. Init draws the current
 * SignContents and subscribes to data changes for the Sign interaction. OnDataChange forwards sign
 * data to OnSignChange, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;

class DecorationViewSign : DecorationView
{
    [Header( "Decoration Sign Properties" )]
    public List<SpriteRenderer> SignList;

    public override void Init(FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding building)
    {
        base.Init(farmDataView, building);

        Logic.Farm.Buildings.Decoration decoration = building as Logic.Farm.Buildings.Decoration;
        if (decoration != null)
        {
            switch (decoration.Definition.Interaction)
            {
                case DecorationDefinition.DecorationInteractionTypes.Sign:
                    OnSignChange(decoration.SignContents);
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
            case DecorationDefinition.DecorationInteractionTypes.Sign:
                // Data of another kind casts to null and is ignored.
                OnSignChange( decorationData as Logic.Farm.Buildings.Decoration.SignData );
                break;
        }
    }

    void OnSignChange( Logic.Farm.Buildings.Decoration.SignData signData )
    {
        // Missing data or a missing item keeps the sprites already shown.
        if ( signData == null || signData.Item == null )
        {
            return;
        }

        foreach ( var sr in SignList )
        {
            if ( sr == null )
            {
                continue;
            }

            // Every listed renderer gets the same sprite, looked up by the item's SpriteId; null
            // list entries are skipped.
            sr.sprite = SpriteLibrary.GetSprite( signData.Item.SpriteId );
        }
    }
}
