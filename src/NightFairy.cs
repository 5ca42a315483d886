using Logic;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Moves around a stage object, used for the night fairy
/// </summary>
public partial class NightFairy : MonoBehaviour
{
    private Vector3 targetPos;
    public Transform Target;

    private const float BaseHeight = 1.75f;
    private const float HeightVariation = 0.5f;
    private const float TimeMultiplier = 0.45f;

    bool reverse;

    // Use this for initialization
    void Start()
    {
        // Half the fairies swap X and Z, which reverses their circling direction.
        reverse = Random.value < 0.5f;
    }

    // Update is called once per frame
    void Update()
    {
        if (Target == null)
        {
            // go up
            targetPos += new Vector3(0, Time.deltaTime * 1.2f, 0);
        }
        else
        {
            targetPos = Target.position;
        }
        var tiled = GameMath._XZ(transform.position);
        var height = new Vector3();

        // calculate height

        if (Target != null)
            height.y = BaseHeight + Mathf.Lerp(-HeightVariation, HeightVariation, Mathf.PerlinNoise(tiled.x, tiled.y));

        // calculate X/Z offsets
        float r = Mathf.Lerp(1, 2, Mathf.PerlinNoise(Time.time, 0));
        // Circle radius wobbles between 1 and 2 around the target.
        height.x = r * Mathf.Cos(Time.time * TimeMultiplier);
        height.z = r * Mathf.Sin(Time.time * TimeMultiplier);
        // reverse coords
        if (reverse)
        {
            var tmp = height.x;
            height.x = height.z;
            height.z = tmp;
        }
        var finalTarget = targetPos + height;
        var finalRot = Quaternion.LookRotation(finalTarget - transform.position);

        transform.position = Vector3.Lerp(transform.position, finalTarget, Time.deltaTime * 1.25f);
        transform.rotation = Quaternion.Lerp(transform.rotation, finalRot, Time.deltaTime * 1.5f);

        // self-destroy if up too high
        if (Target == null)
        {
            var pos = transform.position;
            if (pos.y > 30f)
                Destroy(gameObject);
        }
    }
}
