/*
 * Each LateUpdate, places the camera at Distance from Target with a fixed Pitch, facing it. The
 * yaw either turns steadily at RotationSpeed degrees per second or, with UseRotationRange, swings
 * back and forth between RangeMin and RangeMax.
 */
using UnityEngine;

/// <summary>
/// Simple orbit camera, rotates around its target
/// </summary>
public class OrbitCamera : MonoBehaviour
{
    public Transform Target;
    public float Distance = 10f;
    public float Pitch = -20f;
    public float RotationSpeed = 30f;
    public float RangeMin = -90;
    public float RangeMax = 90f;
    public bool Realtime = false;
    public bool UseRotationRange = false;

    float currentRotation;

    void LateUpdate()
    {
        var rotation = transform.localRotation.eulerAngles;

        // budge up or down
        if(!UseRotationRange || RotationSpeed == 0f)
        {
            rotation.y += RotationSpeed * (Realtime ? Time.unscaledDeltaTime : Time.deltaTime);
        }
        else
        {
            float time = (Realtime ? Time.unscaledTime : Time.time);

            var range = RangeMax - RangeMin;
            // The sine factor runs from 0 to 1, so one sweep across the range takes range /
            // RotationSpeed seconds; from -90 to 90 at 30 that is 6 seconds.
            range *= 0.5f + Mathf.Sin(time * Mathf.PI / (range / RotationSpeed)) * 0.5f;

            rotation.y = RangeMin + range;
        }

        // set independent rotation
        rotation.x = Pitch;
        rotation.z = 0f;

        transform.localRotation = Quaternion.Euler(rotation);

        // set position
        transform.position = Target.position - transform.forward * Distance;
    }
}
