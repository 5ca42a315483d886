using UnityEngine;

/// <summary>
/// One wheel of a vehicle: steers by the turn value (-1 to 1) times its angle limit and rolls by
/// the distance travelled over its radius.
/// </summary>
public class VehicleWheel
{
    private readonly Transform wheel;
    private readonly float radius;
    private readonly float angleLimit;
    private float roll;

    public VehicleWheel(GameObject wheel, float radius, float angleLimit)
    {
        this.wheel = wheel != null ? wheel.transform : null;
        this.radius = radius;
        this.angleLimit = angleLimit;
    }

    public void Update(float turn, float distance)
    {
        if (wheel == null)
        {
            return;
        }

        if (radius > 0f)
        {
            roll = (roll + distance / radius * Mathf.Rad2Deg) % 360f;
        }
        wheel.localRotation = Quaternion.Euler(roll, turn * angleLimit, 0f);
    }
}

