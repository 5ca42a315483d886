/*
 * SetVehicle replaces whatever vehicle this object holds and keeps its shown or hidden state.
 * Spawn makes each selected part into an instance under a given parent. Without a body prefab, the
 * vehicle stays empty.
 */
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Builds a character's vehicle from a VehicleSelection: the body prefab tinted with the chosen
/// colours, and the antenna in the body's antenna socket.
/// </summary>
public class VehicleBody : MonoBehaviour
{
    private GameObject vehicleInstance;

    public GameObject VehicleInstance => vehicleInstance;

    public void SetVehicle(VehicleSelection selection)
    {
        // A hidden vehicle stays hidden after a change; the first vehicle starts active.
        bool wasActive = vehicleInstance == null || vehicleInstance.activeSelf;
        if (vehicleInstance != null)
        {
            // Destroy takes effect at the end of the frame, so the old instance still exists this
            // frame.
            Destroy(vehicleInstance);
        }

        vehicleInstance = Spawn(selection.Body, transform);
        if (vehicleInstance == null)
        {
            // Leaves no antenna and no tint; vehicleInstance is now null.
            return;
        }
        vehicleInstance.SetActive(wasActive);

        var characterVehicle = vehicleInstance.GetComponent<CharacterVehicle>();
        if (characterVehicle != null && characterVehicle.AntennaSocket != null)
        {
            Spawn(selection.Antenna, characterVehicle.AntennaSocket.transform);
        }

        Color primary = VehicleManager.GetColor(selection.PrimaryColor).ColorA;
        Color secondary = VehicleManager.GetColor(selection.SecondaryColor).ColorA;
        foreach (var meshRenderer in vehicleInstance.GetComponentsInChildren<Renderer>(true))
        {
            // Renderer.material gives each renderer, inactive ones too, its own material copy to
            // tint.
            ColorTintDefinition.Apply(meshRenderer.material, primary, secondary);
        }
    }

    private static GameObject Spawn(VehicleItemDefinition definition, Transform parent)
    {
        var resources = definition != null ? VehicleManager.GetResources<ResourcePrefabDefinition>(definition) : null;
        if (resources == null || resources.Prefab == null)
        {
            return null;
        }

        GameObject instance = Instantiate(resources.Prefab, parent);
        instance.transform.Reset();
        return instance;
    }
}
