/*
 * Inspector-set batching options with no behavior of their own. lastSavedAsset is serialized but
 * hidden in the inspector, and can only be read through LastSavedAsset.
 */
using UnityEngine;

public class MilkSimpleBatch : MonoBehaviour {
    public string LastSavedAsset {
        get {
            return lastSavedAsset;
        }
    }

    [SerializeField]
    [HideInInspector]
    string lastSavedAsset;

    public bool MeshCompression;
    [Range(0f, 1f)]
    public float LodValue = 0.05f;
    public float MilkLodDistance = 30f;

    public bool UseMilkLOD = true;
    public bool UseMilkLODAuto = true;
    public bool AllowFurtherMerge;
    public bool UseUnityLOD = true;
    public bool RemoveColliders;
    public bool SaveToDisk = true;
}
