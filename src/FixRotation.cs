/*
 * Pins the world rotation captured on each enable, reapplying it in LateUpdate after each frame's
 * other updates.
 */
using UnityEngine;

public partial class FixRotation : MonoBehaviour
{
    private Quaternion rotation;
    private void OnEnable()
    {
        rotation = transform.rotation;
    }

    void LateUpdate()
    {
        transform.rotation = rotation;  
    }

}
