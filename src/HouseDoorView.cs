/*
 * Shows the door model for the room of the HouseInternalBuildingView on the same GameObject. Start
 * subscribes to the room's OnMaterialChanged event and applies the door once. On each change, if
 * the door definition differs from the one last shown, the old model is destroyed and the exit or
 * normal door prefab from the door resources is spawned as a child with its local transform reset.
 */
using UnityEngine;

class HouseDoorView : MonoBehaviour
{
    #region Public variables

    /// <summary>
    /// Chooses the exit prefab instead of the normal door prefab.
    /// </summary>
    public bool IsExitDoor;

    #endregion

    #region Private Variables

    private HouseInternalBuildingView internalBuildingView;
    private GameObject doorModel;

    private Logic.Farm.House.HouseRoom room;

    private HouseRoomDoorDefinition doorDefinition;
    #endregion

    #region Unity Methods

    private void Awake()
    {
        internalBuildingView = GetComponent<HouseInternalBuildingView>();
    }

    void Start()
    {
        // InternalBuilding is null until Init has run on the sibling view; in that case no door is
        // shown and no event is subscribed.
        if(internalBuildingView.InternalBuilding != null)
        {
            room = internalBuildingView.InternalBuilding.Room;

            room.OnMaterialChanged += Room_OnMaterialChanged;

            Room_OnMaterialChanged(room);
        }
    }

    private void OnDestroy()
    {
        if(room != null)
        {
            room.OnMaterialChanged -= Room_OnMaterialChanged;

        }
    }
    #endregion


    private void Room_OnMaterialChanged(Logic.Farm.House.HouseRoom room )
    {
        // The check reads the door of the event's room argument, while the new definition and
        // resources come from the room stored in Start.
        if (room.Door != doorDefinition)
        {
            doorDefinition = this.room.Door;

            var resources = ShopManager.GetResources<HouseRoomDoorResourceDefinition>(this.room.Door);

            if (doorModel != null)
            {
                Destroy(doorModel);
            }

            if (resources == null)
            {
                Debug.LogError("Door Resource is null!" + this.room.Door.Id);
            }

            doorModel = Instantiate<GameObject>(IsExitDoor ? resources.DoorExitPrefab : resources.DoorPrefab, transform);
            Lorrevia.Utils.SceneUtils.Reset(doorModel.transform);
        }
    }
}
