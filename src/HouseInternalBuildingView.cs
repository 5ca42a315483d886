/*
 * Furniture view that exposes its model as HouseInternalBuilding, or null otherwise.
 */
using Logic.Farm.House.Furniture;

class HouseInternalBuildingView : BaseFurnitureView
{
    public HouseInternalBuilding InternalBuilding
    {
        get => BaseFurniture as HouseInternalBuilding;
    }


}
