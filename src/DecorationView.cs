/*
 * Base view for decorations that can add a random yaw around the up axis on top of the current
 * rotation, once at Init and again after every move.
 */
using UnityEngine;
using Logic.Farm.Buildings;

class DecorationView : BaseBuildingView
{
    [Header("Decoration Properties")]
    [Range(0,180)]
    public float RotationVariation = 0;


    public Decoration Decoration { get { return BaseBuilding as Decoration; } }

    void rotate()
    {
        if ( RotationVariation > 0 && BaseBuilding != null )
        {
            // Example: RotationVariation 30 and Random.value 0.25 give Lerp(-30, 30, 0.25) = -15
            // degrees. Multiplying keeps the turns from earlier calls.
            gameObject.transform.rotation *= Quaternion.AngleAxis( Mathf.Lerp( -RotationVariation, RotationVariation, UnityEngine.Random.value ) , Vector3.up );
        }
    }

    public override void Init(FarmDataView farmDataView, BaseBuilding building)
    {
        base.Init(farmDataView, building);
        rotate();
    }

    protected override void Building_OnMoved(BaseBuilding building)
    {
        base.Building_OnMoved(building);
        rotate();
    }
}
