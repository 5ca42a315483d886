/*
 * A camera that each LateUpdate orbits a target at an eased distance, yaw and pitch, shifts itself
 * by a mode-specific offset, and then adjusts the result. The adjustments are: collision pull-in
 * (ThirdPerson mode only), a height blend when the camera is horizontally close to the target, and
 * placement of a child AudioListener. Gamepad input arrives through the Aim property and is scaled
 * by deltaTime; raw mouse axes are added per frame. Both feed targetRotation and Pitch, which the
 * current values chase with SmoothDamp. Start needs Target assigned, because it reads the target's
 * facing, and it loads input settings and the default mode from GameConfig.
 */
using Lorrevia.Utils;
using Config;
using UnityEngine;

// Easy third person camera to follow a character
//  - Collision, keeps the camera reasonably close to the character model so the character model doesn't get out of sight
[RequireComponent(typeof(Camera))]
public partial class MilkThirdPersonCamera : MonoBehaviour
{
    public enum CameraModes
    {
        ThirdPerson,
        TopDown,
        Iso,
        Count,
    }
    #region Variables (public)
    [Header("Common Properties")]
    public bool EnableInput = true;
    
    /// <summary>
    /// Starts at Count so that, unless CameraMode is itself Count, the first LateUpdate with a
    /// target sees a mismatch and runs updateCameraMode.
    /// </summary>
    private CameraModes lastCameraMode = CameraModes.Count;
    public CameraModes CameraMode;
    public GameObject Target;
    
    [Range(1,20)]
    public float ThirdPersonDistance = 2.5f;

    /// <summary>
    /// Target pitch in degrees that currentPitch eases toward; Start and updateCameraMode overwrite
    /// the inspector value.
    /// </summary>
    [Range(-89,89)]
    public float Pitch = 35.0f;
    [Range(-89,89)] public float MaxPitch = 89f;
    [Range(-89,89)] public float MinPitch = -89f;

    [Range(-89,89)] public float MaxPitch_TopDown = 89f, MinPitch_TopDown = -89f;
    [Range(-89,89)] public float MaxPitch_Iso = 89f, MinPitch_Iso = -89f;
    /// <summary>
    /// Sets the easing time per mode: in ThirdPerson, 0 gives 0.3 s and 1 gives 0.01 s; the default
    /// 0.7 gives 0.3 − 0.29 × 0.7 ≈ 0.097 s.
    /// </summary>
    [Range(0,1)]
    public float RotationLerp = 0.7f;
    /// <summary>
    /// Yaw in degrees that input adds to; MaintainRotationBounds wraps it to [0, 360) every frame.
    /// </summary>
    private float targetRotation = 45f;
    
    /// <summary>
    /// Multiplies the orbit distance every frame, and also scales the pitch set when the mode
    /// changes.
    /// </summary>
    private float overallDistanceFactor = 1f;
    public bool invertY = true;

    [Header("Other Properties")]
    [Range(1,20)]
    public float TopDownDistance = 8f;
    [Range(1,20)]
    public float IsoDistance = 12f;
    [Range(1,20)] public float ListenerMaxDistance = 5f;
    
    public Vector3 TargetOffset, TopDownOffset, IsoOffset;
    /// <summary>
    /// Only x is read here, as the pitch applied on entering TopDown or Iso; the Vector3 literals
    /// lose z when stored as Vector2.
    /// </summary>
    private Vector2 topDownAngle = new Vector3(50f, 90f);
    private Vector2 isoAngle = new Vector3(45f, 135f);
    #endregion Variables (public)
    
    #region Variables (private)
    /// <summary>
    /// Each *Vel field is the velocity SmoothDamp carries from frame to frame for its partner
    /// value, so it must persist between calls.
    /// </summary>
    private float currentRotation, currentRotationVel;
    private float currentPitch, currentPitchVel;
    private AudioListener listener;
    private float currentDistance, currentDistanceVel;
    private const float basePitch = 25.0f;
    private const float baseRotation = 90.0f;

    /// <summary>
    /// These scale both the gamepad and the mouse deltas, but only in Iso and TopDown modes.
    /// </summary>
    private const float Sensitivity_Iso = 0.6f;
    private const float Sensitivity_TopDown = 0.8f;
    [Header("Collision Properties")]
    public LayerMask CameraCollisionMask;
    public float CameraCollisionOffset = 0.2f;

    private float mouseSensitivity = 0f;
    private float gamepadSensitivity = 0f;
    private bool gamepadInvertX = false;
    private bool gamepadInvertY = false;

    private Vector2 aim;
    public float CurrentRotation { get { return currentRotation; } }
    public float CurrentPitch { get { return currentPitch; } }
    public float OverallDistanceFactor { get { return overallDistanceFactor; } set { overallDistanceFactor = value; } }
    public float CurrentDistance { get { return currentDistance; } }
    public Vector2 Aim { get { return aim; } set { aim = value; } }
    
    [Header("Overhead Properties")]
    public float OverheadDistance = 1.5f;
    public float OverheadHeight = 0.75f;

    private bool useMouse = true;
    /// <summary>
    /// idealCamPos is the offset camera position before collision; safeTarget and safeCamPos hold
    /// the collision-adjusted pair that the gizmos draw.
    /// </summary>
    private Vector3 smoothTargetPos, smoothTargetPosVel, currentTarget, currentOffset, currentOffsetVel, idealCamPos, safeTarget, safeCamPos;
    #endregion Variables (private)
    private void Start()
    {
        // A listener on the camera's own GameObject is dropped, so only a listener on a child
        // object gets moved separately.
        listener = GetComponentInChildren<AudioListener>();
        if (listener != null && listener.gameObject == gameObject)
        {
            listener = null;
        }
        currentDistance = ThirdPersonDistance;
        
        // The target's horizontal facing, with x negated, gives the starting yaw; the angle from
        // VectorAngle is converted from radians.
        Vector2 v = GameMath._XZ(Target.transform.forward);
        v.x *= -1;
        targetRotation = GameMath.VectorAngle(v) * Mathf.Rad2Deg;

        Pitch = basePitch;
        
        // Copying the targets into the current values makes the first frame start in place instead
        // of easing in.
        currentRotation = targetRotation;
        currentPitch = Pitch;
        
        mouseSensitivity = Config.GameConfig.GameConfigSection.MouseSensitivity;
        // Lerp clamps the config value to 0–1, so the result runs from the lower to the upper
        // constant; 0.5 gives about 163.29. It is multiplied by aim and deltaTime, making gamepad
        // turning a rate per second.
        gamepadSensitivity = Mathf.Lerp(68.75494f, 257.83102f, Config.GameConfig.GameConfigSection.GamepadSensitivity);
        gamepadInvertX = Config.GameConfig.GameConfigSection.InvertX;
        gamepadInvertY = Config.GameConfig.GameConfigSection.InvertY;

        // lastCameraMode is still Count here, so this mode is applied on the first LateUpdate.
        CameraMode = Config.GameConfig.GameConfigSection.DefaultCamera;
    }

    /// <summary>
    /// Reloads the same input settings as Start, but leaves CameraMode untouched.
    /// </summary>
    private void OnSettingsChanged()
    {
        mouseSensitivity = Config.GameConfig.GameConfigSection.MouseSensitivity;
        gamepadSensitivity = Mathf.Lerp(68.75494f, 257.83102f, Config.GameConfig.GameConfigSection.GamepadSensitivity);
        gamepadInvertX = Config.GameConfig.GameConfigSection.InvertX;
        gamepadInvertY = Config.GameConfig.GameConfigSection.InvertY;
    }
    
    /// <summary>
    /// Snaps the smoothed target to the real one and clears its velocity, so the next frame does
    /// not glide from a stale position.
    /// </summary>
    public void Reset()
    {
        if (Target == null)
        {
            return;
        }

        smoothTargetPos = Target.transform.position;
        smoothTargetPosVel = Vector3.zero;
    }

    public void SetRotation(float rotation)
    {
        // Setting both values makes the yaw jump at once; SetTargetRotation sets only the target,
        // so the camera eases there.
        targetRotation = currentRotation = rotation;
    }

    public void SetTargetRotation(float rotation)
    {
        targetRotation = rotation;
    }
    public Vector3 CurrentTargetPosition { get { return currentTarget; } }

    public bool UseMouse { get { return useMouse; } set { useMouse = value; } }

    private void LateUpdate()
    {
        if (Target == null)
        {
            return;
        }
        
        if (lastCameraMode != CameraMode)
        {
            updateCameraMode();
            lastCameraMode = CameraMode;
        }
        
        // Follows the target with a 0.1 s smooth time and a 5000 cap that rarely binds.
        smoothTargetPos = Vector3.SmoothDamp(smoothTargetPos, Target.transform.position, ref smoothTargetPosVel, 0.1f, 5000f, Time.deltaTime);

        // These defaults remain if CameraMode is Count: no case matches, so the result is
        // third-person distance, a 1 s ease and no offset.
        float d = ThirdPersonDistance;
        float smoothTime = 1f;
        Vector3 offset = Vector3.zero;

        switch (CameraMode)
        {
            case CameraModes.ThirdPerson:
                smoothTime = Mathf.Lerp(0.3f, 0.01f, RotationLerp);
                offset = TargetOffset;
                // EnableInput gates only the mouse term; gamepad aim is always applied. The mouse
                // axis is already a per-frame delta, so it is not scaled by deltaTime.
                float hor = aim.x * gamepadSensitivity * Time.deltaTime;
                if (useMouse)
                {
                    hor += EnableInput ? Input.GetAxisRaw("Mouse X") * mouseSensitivity : 0f;
                }
                // gamepadInvertX flips the combined gamepad and mouse delta, not only the stick.
                hor *= gamepadInvertX ? -1 : 1;

                targetRotation += hor;
                
                float ver = aim.y * gamepadSensitivity * Time.deltaTime;
                if (useMouse)
                {
                    ver += EnableInput ? Input.GetAxisRaw("Mouse Y") * mouseSensitivity : 0f;
                }

                ver *= gamepadInvertY ? -1 : 1;
                // Both flags flip vertical input, so with gamepadInvertY and invertY both true
                // they cancel out.
                ver *= invertY ? -1 : 1;
                Pitch = Mathf.Clamp(Pitch + ver, MinPitch, MaxPitch);
                
                break;
            case CameraModes.TopDown:
                // TopDown and Iso differ from ThirdPerson only in distance, offset, a 0.5 s slow
                // end for easing, the sensitivity scale and the pitch clamps.
                d = TopDownDistance;
                smoothTime = Mathf.Lerp(0.5f, 0.01f, RotationLerp);
                offset = TopDownOffset;
            
                hor = aim.x * gamepadSensitivity * Time.deltaTime;
                if (useMouse)
                {
                    hor += EnableInput ? Input.GetAxisRaw("Mouse X") * mouseSensitivity : 0f;
                }
                hor *= gamepadInvertX ? -1 : 1;
                hor *= Sensitivity_TopDown;
                targetRotation += hor;
                
                ver = aim.y * gamepadSensitivity * Time.deltaTime;
                if (useMouse)
                {
                    ver += EnableInput ? Input.GetAxisRaw("Mouse Y") * mouseSensitivity : 0f;
                }
                ver *= Sensitivity_TopDown;
                ver *= gamepadInvertY ? -1 : 1;
                ver *= invertY ? -1 : 1;
                
                Pitch = Mathf.Clamp(Pitch + ver, MinPitch_TopDown, MaxPitch_TopDown);
                break;
            
            case CameraModes.Iso:
                d = IsoDistance;
                offset = IsoOffset;
                
                smoothTime = Mathf.Lerp(0.5f, 0.01f, RotationLerp);
                
                hor = aim.x * gamepadSensitivity * Time.deltaTime;
                if (useMouse)
                {
                    hor += EnableInput ? Input.GetAxisRaw("Mouse X") * mouseSensitivity : 0f;
                }
                hor *= gamepadInvertX ? -1 : 1;
                hor *= Sensitivity_Iso;
                targetRotation += hor;
                
                ver = aim.y * gamepadSensitivity * Time.deltaTime;
                if (useMouse)
                {
                    ver += EnableInput ? Input.GetAxisRaw("Mouse Y") * mouseSensitivity : 0f;
                }
                ver *= Sensitivity_Iso;
                ver *= gamepadInvertY ? -1 : 1;
                ver *= invertY ? -1 : 1;
                
                Pitch = Mathf.Clamp(Pitch + ver, MinPitch_Iso, MaxPitch_Iso);
                break;
        }

        d *= overallDistanceFactor;
        // Mathf.SmoothDamp without a deltaTime argument uses Time.deltaTime.
        currentDistance = Mathf.SmoothDamp(currentDistance, d, ref currentDistanceVel, smoothTime);
        // SmoothDampAngle takes the short way across 0/360, so wrapping both angles afterwards
        // does not cause a full spin.
        currentRotation = Mathf.SmoothDampAngle(currentRotation, targetRotation, ref currentRotationVel, smoothTime);
        currentPitch = Mathf.SmoothDamp(currentPitch, Pitch, ref currentPitchVel, smoothTime);
        
        currentOffset = Vector3.SmoothDamp(currentOffset, offset, ref currentOffsetVel, smoothTime);
        MaintainRotationBounds();

        // Position the camera
        Vector3 desiredCameraPosition = new Vector3(currentDistance, 0, 0);
        // Euler applies the z (pitch) rotation before the y (yaw) rotation to (distance, 0, 0).
        // Positive pitch raises the point: with distance 2.5 and pitch 90 the result is (0, 2.5,
        // 0). Yaw 90 with pitch 0 gives (0, 0, −2.5).
        desiredCameraPosition = Quaternion.Euler(0, currentRotation, currentPitch) * desiredCameraPosition;
        desiredCameraPosition += smoothTargetPos;

        transform.position = desiredCameraPosition;
        transform.LookAt(smoothTargetPos);
        
        // Signed yaw of the camera's view about world up, measured from world forward; a camera
        // facing +x gives atan2(1, 0) = 90°.
        float camAngle = Mathf.Atan2(
            Vector3.Dot(Vector3.up, Vector3.Cross(Vector3.forward, transform.forward)), 
            Vector3.Dot(Vector3.forward, transform.forward)
            ) * Mathf.Rad2Deg;
        // The offset is turned into camera-relative axes, and the target and camera are shifted
        // equally so the view direction set by LookAt is kept. For example, at camAngle 90 an
        // offset of (1, 0, 0) becomes (0, 0, −1), which is the camera's right.
        currentTarget = smoothTargetPos + Quaternion.AngleAxis(camAngle, Vector3.up) * currentOffset;
        transform.position = transform.position + Quaternion.AngleAxis(camAngle, Vector3.up) * currentOffset;
        // Captured before collision; updateCameraCollision starts from it and the gizmos draw it.
        idealCamPos = transform.position;
        
        // So we know below the camera's angle if it fits within the dist amount
        if (CameraMode == CameraModes.ThirdPerson)
        {
            updateCameraCollision();
        }
        
        //Overhead cam
        Vector3 overheadDist = Target.transform.position - transform.position;
        overheadDist.y = 0f;
        Vector3 overheadCamPos = Target.transform.position;
        overheadCamPos.y = transform.position.y;
        Vector3 oCamPosNorm = overheadCamPos - (overheadDist.normalized * OverheadDistance);
        Vector3 mCamTarget = Target.transform.position;
        mCamTarget.y += OverheadHeight + offset.y;
        
        float camDist = overheadDist.magnitude;
        if (camDist <= OverheadDistance)
        {
            // Example: OverheadDistance 1.5 and gap 0.75 give ratio 0.5, halfway between the two
            // heights. oCamPosNorm.y always equals the camera's current y, since overheadDist has
            // no y.
            float ratio = (camDist / OverheadDistance);
            desiredCameraPosition = transform.position;
            desiredCameraPosition.y = Mathf.Lerp(mCamTarget.y, oCamPosNorm.y, ratio);
            transform.position = desiredCameraPosition;
        }

        if (listener != null)
        {
            Vector3 listenerDist = transform.position - currentTarget;
            // The listener sits on the target-to-camera line, capped at ListenerMaxDistance: a
            // camera 8 units away with a cap of 5 puts the listener 5 units from currentTarget,
            // rotated like the camera.
            float dist = Mathf.Clamp(listenerDist.magnitude, 0f, ListenerMaxDistance);
            listener.transform.rotation = transform.rotation;
            listener.transform.position = currentTarget + (listenerDist.normalized * dist);
        }
    }

    private void updateCameraMode()
    {
        // Clearing the distance velocity keeps leftover motion from the old mode from carrying
        // into the new distance.
        currentDistanceVel = 0f;
        switch(CameraMode)
        {
            case CameraModes.ThirdPerson:
                resetCollisionValues();
                // The pitch is scaled by overallDistanceFactor; with factor 1, ThirdPerson starts
                // at 25°, TopDown at 50° and Iso at 45°.
                Pitch = basePitch * overallDistanceFactor;
                break;
            case CameraModes.TopDown:
                Pitch = topDownAngle.x * overallDistanceFactor;
                break;
            case CameraModes.Iso:
                Pitch = isoAngle.x * overallDistanceFactor;
                break;
        }
    }
    
    /// <summary>
    /// Seeds the collision easing from the previous frame's target-to-camera distance, so entering
    /// ThirdPerson starts from the current view instead of from zero.
    /// </summary>
    private void resetCollisionValues()
    {
        safeTargetLength = 0f;
        safeCameraDist = (currentTarget - transform.position).magnitude;
        safeTargetLengthVel = 0f;
        safeCameraDistVel = 0f;
    }

    private float safeTargetLength,  safeTargetLengthVel;
    private float safeCameraDist, safeCameraDistVel;
    /// <summary>
    /// First pass: from tCntr (the target's center at the offset target's height), cast out to the
    /// offset target point and ease safeTargetLength to the free length. The camera is then shifted
    /// by the same amount. Second pass: cast from that safe target toward the camera and ease
    /// safeCameraDist to the free distance.
    /// </summary>
    private void updateCameraCollision()
    {
        safeTarget = currentTarget;
        safeCamPos = idealCamPos;
            
        RaycastHit r;
            
        //Collision with target position first
        Vector3 norm;
        Vector3 tCntr = new Vector3(smoothTargetPos.x, currentTarget.y, smoothTargetPos.z);
        norm = (currentTarget - tCntr);
        float maxTargetDist = norm.magnitude;
        norm.Normalize();

        // The ray cast below runs only when the sphere cast reports nothing. In that case the
        // offset is subtracted, leaving room for the camera radius.
        if (Physics.SphereCast(tCntr, CameraCollisionOffset, norm, out r, maxTargetDist + CameraCollisionOffset, CameraCollisionMask))
        {
            float stl = Mathf.Max(0f, r.distance);
            safeTargetLength = Mathf.SmoothDamp(safeTargetLength, stl, ref safeTargetLengthVel, 0.2f);
        }
        else if (Physics.Raycast(tCntr, norm, out r, maxTargetDist + CameraCollisionOffset, CameraCollisionMask))
        {
            float stl = Mathf.Max(0f, r.distance - CameraCollisionOffset);
            safeTargetLength = Mathf.SmoothDamp(safeTargetLength, stl, ref safeTargetLengthVel, 0.2f);
        }
        else
        {
            safeTargetLength = Mathf.SmoothDamp(safeTargetLength, maxTargetDist, ref safeTargetLengthVel, 0.2f);
        }
            
        // Moving the camera by the same shift the target point took keeps their relative
        // direction.
        safeTarget = tCntr + (norm * safeTargetLength);
        safeCamPos += (safeTarget - currentTarget);

        norm = (safeCamPos - safeTarget);
        float maxDist = norm.magnitude;
        norm.Normalize();

        //Collision between target point and ideal cam pos second
        if (Physics.SphereCast(safeTarget, CameraCollisionOffset - 0.02f, norm, out r, ThirdPersonDistance, CameraCollisionMask))
        {
            maxDist = Mathf.Max(0.01f, r.distance);
            safeCameraDist = Mathf.SmoothDamp(safeCameraDist, maxDist, ref safeCameraDistVel, 0.12f);
        }
        else if (Physics.Raycast(safeTarget, norm, out r, ThirdPersonDistance, CameraCollisionMask))
        {
            maxDist = Mathf.Max(0.01f, r.distance - CameraCollisionOffset);
            safeCameraDist = Mathf.SmoothDamp(safeCameraDist, maxDist, ref safeCameraDistVel, 0.12f);
        }
        else
        {
            // With no hit, the distance eases back to the full length: quickly (0.06 s) when it is
            // too long and slowly (0.16 s) when it is growing back out.
            safeCameraDist = Mathf.SmoothDamp(safeCameraDist, maxDist, ref safeCameraDistVel, safeCameraDist > maxDist ? 0.06f : 0.16f);
        }
        
        // If safeCamPos equals safeTarget, norm is zero and the camera sits on safeTarget.
        transform.position = safeTarget + (norm * safeCameraDist);
    }

    private void OnDrawGizmosSelected()
    {
        // Green marks the ideal pose, magenta the listener, and yellow the collision-adjusted
        // target and camera.
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(idealCamPos, CameraCollisionOffset);
        if (Target != null)
        {
            Gizmos.DrawWireSphere(currentTarget, CameraCollisionOffset);
            Gizmos.DrawLine(currentTarget, idealCamPos);
        }

        if (listener != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(listener.transform.position, CameraCollisionOffset);
        }

        if (CameraMode == CameraModes.ThirdPerson)
        {
            Gizmos.color = Color.yellow;
            
            Gizmos.DrawWireSphere(safeTarget, CameraCollisionOffset);
            Gizmos.DrawLine(safeTarget, transform.position);
            
            Gizmos.DrawWireSphere(transform.position, CameraCollisionOffset);
        }
    }

    void MaintainRotationBounds()
    {
        // Repeat wraps into [0, 360): −10 becomes 350 and 370 becomes 10.
        targetRotation = Mathf.Repeat(targetRotation, 360f);
        currentRotation = Mathf.Repeat(currentRotation, 360f);
    }
}
