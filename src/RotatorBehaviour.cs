/*
 * Rotates its transform in one of two ways: continuously at a per-axis speed, or as a per-axis
 * sine swing around the rotation recorded in Start. Start optionally adds a random starting twist
 * (continuous mode only), records that rotation and picks the effective speeds. Update then
 * applies one of the two modes each frame.
 */
using UnityEngine;

public partial class RotatorBehaviour : MonoBehaviour
{
    private Quaternion startRotation;
    public bool SpeedVariation;
    public bool RandomStartX = true;
    public bool RandomStartY = true;
    public bool RandomStartZ = true;
    public bool SineRotation;
    [Range(0f, 180f)]
    public float StartVariationX = 180f;
    [Range(0f, 180f)]
    public float StartVariationY = 180f;
    [Range(0f, 180f)]
    public float StartVariationZ = 180f;
    public float SpeedX = 4f;
    public float SpeedY = 4f;
    public float SpeedZ = 4f;
    public bool IgnoreTimescale;
    private float realSpeedX, realSpeedY, realSpeedZ;
    void Start()
    {
        if (RandomStartX || RandomStartY || RandomStartZ)
        {
            if (!SineRotation)
            {
                if (RandomStartX)
                {
                    // Multiplying on the right rotates about local axes, in X, then Y, then Z
                    // order.
                    transform.localRotation *= Quaternion.AngleAxis(Random.Range(-StartVariationX, StartVariationX), Vector3.right);
                }

                if (RandomStartY)
                {
                    transform.localRotation *= Quaternion.AngleAxis(Random.Range(-StartVariationY, StartVariationY), Vector3.up);
                }

                if (RandomStartZ)
                {
                    transform.localRotation *= Quaternion.AngleAxis(Random.Range(-StartVariationZ, StartVariationZ), Vector3.forward);
                }
            }
        }
        
        // The sine mode swings around this recorded rotation.
        startRotation = transform.localRotation;

        // With variation on, the speed has an even chance of either sign at 40–100% of its size:
        // SpeedX 4 gives 1.6 to 4, or −1.6 to −4.
        realSpeedX = SpeedVariation
            ? Random.value > 0.5f
                ? Random.Range(0.4f * SpeedX, SpeedX)
                : Random.Range(0.4f * -SpeedX, -SpeedX)
            : SpeedX;

        realSpeedY = SpeedVariation
            ? Random.value > 0.5f
                ? Random.Range(0.4f * SpeedY, SpeedY)
                : Random.Range(0.4f * -SpeedY, -SpeedY)
            : SpeedY;

        realSpeedZ = SpeedVariation
            ? Random.value > 0.5f
                ? Random.Range(0.4f * SpeedZ, SpeedZ)
                : Random.Range(0.4f * -SpeedZ, -SpeedZ)
            : SpeedZ;
    }

    void Update()
    {
        if (SineRotation)
        {
            // realtimeSinceStartup ignores timeScale. StartVariation is the swing amplitude in
            // degrees: speed 4 gives a period of 2π/4 ≈ 1.57 s.
            var time = IgnoreTimescale ? Time.realtimeSinceStartup : Time.time;
           
            Quaternion rotation = startRotation;
            rotation *= Quaternion.AngleAxis(Mathf.Sin(time * realSpeedX) * StartVariationX, Vector3.right);
            rotation *= Quaternion.AngleAxis(Mathf.Sin(time * realSpeedY) * StartVariationY, Vector3.up);
            rotation *= Quaternion.AngleAxis(Mathf.Sin(time * realSpeedZ) * StartVariationZ, Vector3.forward);
            transform.localRotation = rotation;
        }
        else
        {
            // Classic rotation
            float dt = Time.deltaTime;
            // Speeds are degrees per second, scaled by deltaTime.
            transform.localRotation *= Quaternion.AngleAxis(realSpeedX * dt, Vector3.right);
            transform.localRotation *= Quaternion.AngleAxis(realSpeedY * dt, Vector3.up);
            transform.localRotation *= Quaternion.AngleAxis(realSpeedZ * dt, Vector3.forward);
        }
    }
}
