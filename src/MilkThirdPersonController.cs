/*
 * A character controller that turns input from a MilkThirdPersonInput on the same object into
 * movement relative to the camera's horizontal facing. It smooths that movement by Responsiveness
 * and turns the character toward it. Start disables the component unless a stage is playing,
 * registers itself with the input component, and finds a camera: the assigned one, else
 * Camera.main, else the first camera carrying MilkThirdPersonCamera. pollRotation and pollSprint
 * read the lastMovement and rawMovement values that pollMovement stores.
 */
using System;
using UnityEngine;
using Lorrevia.Utils;
public class MilkThirdPersonController : MilkCharacterController
{
    private Camera mainCam;
    private MilkThirdPersonCamera tpCamera;
    public MilkThirdPersonCamera ThirdPersonCamera
    {
        get
        {
            return tpCamera;
        }
        set
        {
            tpCamera = value;
            // Assigning the camera also caches its Camera component, which
            // GetMovementRelativeToCamera uses.
            mainCam = tpCamera.GetComponent<Camera>();
        }
    }

    public Camera Camera { get { return mainCam; } }
    private MilkThirdPersonInput thirdPersonInput;
    
    [Header("3rd Person Properties")]
    public bool EnableInput = true;
    [Range(0f, 1f)]
    public float Responsiveness = 0.8f;
    [Range(0f, 1f)]
    public float LookAtSpeed = 0.8f;
    
    private float lastRot = 90;
    protected override void Start()
    {
        base.Start();
        // Without a playing stage the controller turns itself off before touching input or
        // cameras.
        if( !BaseStageScript.HasInstance || !StageScript.Instance.IsPlaying)
        {
            enabled = false;
            return;
        }

        thirdPersonInput = GetComponent<MilkThirdPersonInput>();
        thirdPersonInput.Controller = this;
        if (tpCamera == null)
        {
            mainCam = Camera.main;
            if (mainCam != null)
            {
                tpCamera = mainCam.GetComponent<MilkThirdPersonCamera>();
            }

            if (tpCamera == null)
            {
                Debug.Log("Manually checking MilkThirdPersonCamera");
                for (int i = 0, count = Camera.allCamerasCount; i < count; i++)
                {
                    Camera c = Camera.allCameras[i];
                    if (c != null)
                    {
                        tpCamera = c.GetComponent<MilkThirdPersonCamera>();
                        if (tpCamera != null)
                        {
                            mainCam = c;
                            break;
                        }
                    }
                }

                if (tpCamera == null)
                {
                    Debug.LogWarning("MilkThirdPersonCamera not found!");
                }
            }
        }
    }

    /// <summary>
    /// Camera forward and right are flattened onto XZ and normalized, so the camera's pitch does
    /// not change speed. Input x maps to right and y to forward: with the camera facing +x, (0, 1)
    /// gives (1, 0, 0).
    /// </summary>
    public Vector3 GetMovementRelativeToCamera(Vector2 movement)
    {
        Vector3 cameraForward = mainCam.transform.forward;
        cameraForward.y = 0;
        cameraForward.Normalize();
        Vector3 cameraRight = mainCam.transform.right;
        cameraRight.y = 0;
        cameraRight.Normalize();

        Vector3 camMovement = cameraRight * movement.x + cameraForward * movement.y;
        return camMovement;
    }
    
    public void ResetSpeed()
    {
        lastMovement = Vector3.zero;
        lastMovementDamp = Vector3.zero;
        currentVelocity = Vector3.zero;
        currentVelocityLerp = Vector3.zero;
        targetSpeed = 0f;
    }

    public void GetSpeed(out Vector3 lastMovement, out Vector3 velocity)
    {
        lastMovement = this.lastMovement;
        velocity = currentVelocity;
    }
    
    /// <summary>
    /// Restores the movement and velocity but clears both damping velocities, so smoothing restarts
    /// from the restored values.
    /// </summary>
    public void SetSpeed(Vector3 movement, Vector3 velocity)
    {
        lastMovement = movement;
        lastMovementDamp = Vector3.zero;
        currentVelocity = velocity;
        currentVelocityLerp = Vector3.zero;
    }

    protected override Vector2 pollMovement()
    {
        // The raw value is kept for pollSprint, which must see input before smoothing.
        rawMovement = EnableInput ? GetMovementRelativeToCamera(thirdPersonInput.Movement) : Vector3.zero;
        if (Responsiveness < 1)
        {
            // The smooth time runs from 5/60 s at Responsiveness 0 to 1/60 s at 1; the default 0.8
            // gives 1.8/60 = 0.03 s.
            lastMovement = Vector3.SmoothDamp(lastMovement, rawMovement, ref lastMovementDamp, Mathf.Lerp(5f/60f, 1f/60f, Responsiveness), 100, Time.deltaTime);
        }

        else
        {
            lastMovementDamp = Vector3.zero;
            lastMovement = rawMovement;
        }

        return lastMovement._XZ();
    }

    protected override float pollRotation()
    {
        // The squared speed is compared with MinSpeed; below it the last yaw is kept, so the
        // character does not snap to a zero-length direction.
        if (lastMovement.sqrMagnitude < MinSpeed)
        {
            return lastRot;
        }
        
        Quaternion oldRot = Quaternion.LookRotation(transform.forward);
        Quaternion newRot = Quaternion.LookRotation(lastMovement);
        // The blend factor per frame is deltaTime × 14 × LookAtSpeed: about 0.187 at 60 fps with
        // 0.8. Lerp clamps the factor at 1.
        Quaternion lerpRot = Quaternion.Lerp(oldRot, newRot, Time.deltaTime * 14 * LookAtSpeed);
        lastRot = lerpRot.eulerAngles.y;
        return lastRot;
    }

    public override void SetRotation(float rotation)
    {
        base.SetRotation(rotation);
        // Keeping lastRot in sync stops the next idle frame from returning the old yaw.
        lastRot = rotation;
    }

    protected override bool pollSprint()
    {
        // Sprint requires both the Run button and nonzero raw input.
        return thirdPersonInput.Run && rawMovement.sqrMagnitude > 0;
    }
}
