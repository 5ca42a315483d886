/*
 * Each frame, places this object ahead of the camera's target along the camera's horizontal
 * forward direction, as a reference point for the AutoDisabler. The distance is (EnableRadius −
 * margin) × 0.6, and the margin depends on the camera mode. For example, EnableRadius 30 in
 * TopDown gives (30 − 5) × 0.6 = 15 units.
 */
using UnityEngine;

class PlayerAutoDisablerRefTransform : MonoBehaviour
{
    private LocalPlayerScript player;
    private AutoDisabler autoDisabler;

    /// <summary>
    /// Must be called before the first Update, which dereferences both fields.
    /// </summary>
    public void Initialize(LocalPlayerScript player, AutoDisabler autoDisabler)
    {
        this.autoDisabler = autoDisabler;
        this.player = player;
    }

    void Update()
    {
        float margin = 0f;
        switch(player.Controller.ThirdPersonCamera.CameraMode)
        {
            case MilkThirdPersonCamera.CameraModes.ThirdPerson: margin = 2.5f; break;
            case MilkThirdPersonCamera.CameraModes.TopDown: margin = 5f; break;
            case MilkThirdPersonCamera.CameraModes.Iso: margin = 7.5f; break;
        }

        var distanceMinusMargin = (autoDisabler.EnableRadius - margin) * 0.6f;

        var forward = player.Controller.ThirdPersonCamera.transform.forward;
        // The flattened forward vector is not normalized again, so a steeper camera pitch shortens
        // the offset.
        forward.y = 0f;
        this.transform.position = player.Controller.ThirdPersonCamera.CurrentTargetPosition + (forward * distanceMinusMargin);
    }
}
