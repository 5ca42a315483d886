/*
 * Shows decorations, including surfaces that hold appliances. For a surface definition, Init
 * creates one empty "Slot" child per appliance slot, placed at the decoration's offset for that
 * slot. It then builds views for the appliances already present and follows the add and remove
 * events to create or destroy HouseApplianceView objects. Non-kinematic rigidbodies under the view
 * get a zero sleep threshold.
 */
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using System.Collections.Generic;
using UnityEngine;


class HouseDecorationView : BaseFurnitureView
{
    #region Public Properties
    public HouseDecoration Decoration
    {
        // Null when the furniture is not a HouseDecoration.
        get => BaseFurniture as HouseDecoration;
    }
    #endregion


    #region Public Methods

    public override void Init(HouseDataView farmDataView, BaseFurniture building)
    {
        base.Init(farmDataView, building);

        HouseDecoration decoration = building as HouseDecoration;

        // Non-surface decorations leave applianceSlots and appliances null and don't subscribe to
        // appliance events.
        if (decoration != null && decoration.Definition.IsSurface)
        {
            decoration.OnApplianceAdded += Decoration_OnApplianceAdded;
            decoration.OnApplianceRemoved += Decoration_OnApplianceRemoved;

            applianceSlots = new GameObject[decoration.Definition.ApplianceSlots.Length];

            for (int i = 0; i < applianceSlots.Length; i++)
            {
                GameObject obj = new GameObject("Slot");
                obj.transform.parent = transform;

                var offset = decoration.GetApplianceOffset(i); ;

                obj.transform.localPosition = offset.PositionOffset;
                obj.transform.localScale = Vector3.one;
                // Each slot's offset Rotation is in degrees around Y; for example 90 turns the
                // slot a quarter turn.
                obj.transform.localRotation = Quaternion.AngleAxis(offset.Rotation, Vector3.up);

                applianceSlots[i] = obj;
            }

            appliances = new List<HouseApplianceView>(decoration.Definition.ApplianceSlots.Length);

            // Empty slots hold null and are skipped. Each occupied slot goes through the same
            // handler that live additions use.
            foreach (HouseAppliance appliance in decoration.ApplianceSlots)
            {
                if (appliance == null)
                {
                    continue;
                }

                Decoration_OnApplianceAdded(appliance, appliance.SlotIndex);
            }
        }

        var rigids = GetComponentsInChildren<Rigidbody>();

        if(rigids != null && rigids.Length > 0)
        {
            foreach(var r in rigids)
            {
                /// keep non-kinematic items from going to sleep
                if (!r.isKinematic)
                {
                    // A threshold of zero keeps these bodies from sleeping.
                    r.sleepThreshold = 0f;
                }
            }
        }
    }

    protected override void OnDestroy()
    {
        if (Decoration != null)
        {
            Decoration.OnApplianceAdded -= Decoration_OnApplianceAdded;
            Decoration.OnApplianceRemoved -= Decoration_OnApplianceRemoved;
        }

        base.OnDestroy();
    }
    #endregion


    #region Private Variables

    private GameObject[] applianceSlots;

    List<HouseApplianceView> appliances;
    #endregion

    #region Public Methods
    /// <summary>
    /// No bounds or null check: this throws for a non-surface decoration or an index outside the
    /// slot count.
    /// </summary>
    public GameObject GetApplianceSlot(int index)
    {
        return applianceSlots[index];
    }
    #endregion

    #region Private Methods

    private void Decoration_OnApplianceAdded(HouseAppliance arg1, int slotIndex)
    {
        appliances.Add(HouseApplianceView.Create(this, arg1));
    }

    /// <summary>
    /// Matches views by model reference. If several match, the last one found is removed and its
    /// GameObject is destroyed; if none match, nothing happens.
    /// </summary>
    private void Decoration_OnApplianceRemoved(HouseAppliance arg1, int slotIndex)
    {
        HouseApplianceView element = null;

        foreach (HouseApplianceView appliance in appliances)
        {
            if (appliance.Appliance == arg1)
            {
                element = appliance;
            }
        }

        if (element != null)
        {
            appliances.Remove(element);

            var name = element.gameObject;
            Destroy(name);
        }
    }

    #endregion
}
