/*
 * Numbers and colors a teleport building's view. Labels show the one-based teleport index, and
 * every child mesh is tinted with the color TeleportPanel gives for that index.
 */
using UnityEngine;
using TMPro;

class BuildingViewTeleport : BuildingView
{
    [Header("Teleport Properties")]
    public TextMeshPro[] IdLabels;

    public override void Init( FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding baseBuilding )
    {
        base.Init( farmDataView, baseBuilding );

        Logic.Farm.Buildings.Building building = (Logic.Farm.Buildings.Building)baseBuilding;
        if ( building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport )
        {
            // Index 0 shows as "1".
            uint id = building.TeleportIndex + 1;
            string idString = id.ToString();

            foreach ( TextMeshPro labelD in IdLabels )
            {
                labelD.text = idString;
            }
        }

        // The tint is applied whatever the interaction type, unlike the labels.
        Color color = TeleportPanel.GetColor( (int) building.TeleportIndex );
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach ( var rend in renderers )
        {
            rend.material.color = color;
        }
    }
}
