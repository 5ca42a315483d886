// Stand-in for Dynamic Bone (outside library): the bone physics keeps its culling settings and simulates nothing.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public bool m_DistantDisable;
    public Transform m_ReferenceObject;
    public float m_DistanceToObject = 20;
}
