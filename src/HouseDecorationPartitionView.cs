/*
 * Shows a partition that wears its room's wall material. After the base Init or a move, checkRoom
 * subscribes to the current room's OnMaterialChanged, moving the subscription off any earlier
 * room, and then updateMaterial repaints. updateMaterial builds a new Material from the wall
 * resource of the room, passes it to FarmWall.SetFarmWall, and assigns it to every renderer under
 * MeshRoot, or under the whole object if MeshRoot is unset.
 */
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using UnityEngine;

class HouseDecorationPartitionView : HouseDecorationView
{
    #region Exposed Variables

    [Header("Partition Properties")]
    public GameObject MeshRoot;
    #endregion

    #region Public Methods

    protected override void Building_OnMoved(BaseFurniture building)
    {
        base.Building_OnMoved(building);

        // The room is rechecked first because the move may have put the partition in a different
        // room.
        checkRoom();
        updateMaterial();
    }

    public override void Init(HouseDataView farmDataView, BaseFurniture building)
    {
        base.Init(farmDataView, building);

        checkRoom();
        updateMaterial();
    }

    #endregion

    #region Private Variables

    /// <summary>
    /// The room whose event is subscribed, compared with BaseFurniture.Room to detect a change of
    /// room.
    /// </summary>
    private HouseRoom room;
    #endregion

    #region Private Methods

    private void checkRoom()
    {
        // Needs BaseFurniture and its Room to be non-null.
        if(room != BaseFurniture.Room)
        {
            if(room != null)
            {
                room.OnMaterialChanged -= OnMaterialChanged;
            }

            BaseFurniture.Room.OnMaterialChanged += OnMaterialChanged;

            room = BaseFurniture.Room;
        }
    }

    void OnMaterialChanged(HouseRoom obj)
    {
        updateMaterial();
    }

    protected override void OnDestroy()
    {
        if(room != null)
        {
            room.OnMaterialChanged -= OnMaterialChanged;
        }

        base.OnDestroy();
    }

    private void updateMaterial()
    {
        var resources = ShopManager.GetResources<HouseRoomWallResourceDefinition>(BaseFurniture.Room.Wall);

        // Constructing a new Material copies the resource material, so changes on this copy don't
        // reach the shared asset.
        Material roomMaterial = new Material(resources.WallMaterial);

        FarmWall.SetFarmWall(roomMaterial, true);

        Renderer[] renderers = null;

        if (MeshRoot == null)
        {
            renderers = GetComponentsInChildren<Renderer>();
        }
        else
        {
            renderers = MeshRoot.GetComponentsInChildren<Renderer>();
        }

        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].material = roomMaterial; 
        }
    }
    #endregion
}
