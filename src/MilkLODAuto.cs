using UnityEngine;

/// <summary>
/// Marks the root of a level-of-detail group whose static meshes MilkStaticCombine merges into one.
/// </summary>
public class MilkLODAuto : MonoBehaviour
{
}
