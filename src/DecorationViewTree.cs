/*
 * Gives a tree decoration a random orientation and a random scale from TreeView after the base
 * setup. When no building is given, everything is skipped, including base Init.
 */
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;

class DecorationViewTree : DecorationView
{
    public override void Init(FarmDataView farmDataView, BaseBuilding building)
    {
        if (building == null)
        {
            return;
        }

        base.Init(farmDataView, building);

        Int2 size = building.Definition.Size;
        // A square footprint can take any yaw. This line sets the rotation outright, replacing any
        // turn added by the base Init.
        if (size.x == size.y)
        {
            transform.localRotation = Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);
        }
        else if (GameMath.Random.NextBool())
        {
            gameObject.transform.localRotation *= Quaternion.AngleAxis( 180, Vector3.up ) ;
        }

        transform.localScale = TreeView.GetRandomTreeScale();
    }
}
