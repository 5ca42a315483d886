using UnityEngine;

namespace Logic.Farm.House
{
    /// <summary>
    /// The view of an appliance standing in a slot of a surface decoration.
    /// </summary>
    public class HouseApplianceView : MonoBehaviour
    {
        private HouseAppliance appliance;

        public HouseAppliance Appliance => appliance;

        /// <summary>
        /// The appliance's prefab (an empty object when it has none) in its slot of the view,
        /// turned by its own rotation.
        /// </summary>
        internal static HouseApplianceView Create(HouseDecorationView decorationView, HouseAppliance appliance)
        {
            GameObject prefab = ShopManager.GetPrefab(appliance.Definition);
            Transform slot = decorationView.GetApplianceSlot(appliance.SlotIndex).transform;
            GameObject instance = prefab != null ? Instantiate(prefab, slot) : new GameObject(appliance.Definition.FullId);
            instance.transform.SetParent(slot, false);
            instance.transform.localRotation = Quaternion.AngleAxis(appliance.Rotation * (appliance.Definition.AllowQuarterRotation ? 90 : 180), Vector3.up);
            HouseApplianceView view = instance.GetComponent<HouseApplianceView>() ?? instance.AddComponent<HouseApplianceView>();
            view.appliance = appliance;
            return view;
        }
    }
}
