/*
 * Serialized per-object merge settings with no behavior; LODValue is limited to 0 to 1.
 */
using UnityEngine;

public class MilkMergeObject : MonoBehaviour {
    public bool ApplyLOD;

    [Range(0f, 1f)]
    [Conditional("ApplyLOD", true)]
    public float LODValue = 0.03f;
    public bool AllowExtraMerges;

    public string[] CachedData;
}
