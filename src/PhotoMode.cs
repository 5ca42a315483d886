/*
 * Runs a free-orbit photo camera for one local player and takes screenshots from it. Init must
 * supply the player before Start runs. Start takes over the player's third-person camera, switches
 * off the other local players' cameras, builds the input groups, points the farm's auto-disabler
 * at a helper transform and then starts the per-frame coroutine. UpdateCoroutine reads input,
 * moves a clamped target center and orbit, smooths the camera toward them, pulls the camera in
 * when a sphere cast hits geometry, and lets local players gesture or turn toward the camera.
 * After the frame ends it can save a PNG and raise OnPictureTaken, and OnDestroy undoes Start's
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Input;
using Lorrevia.Utils;
using Config;
using UnityEngine;
using System;

public partial class PhotoMode : MonoBehaviour
{
    /// <summary>
    /// Orbit pivot the camera looks at. centerPosition trails targetCenterPosition through
    /// SmoothDamp, and centerPositionLerp holds that damping's velocity between frames.
    /// </summary>
    private Vector3 centerPosition;
    private Vector3 targetCenterPosition;
    private Vector3 centerPositionLerp;
    /// <summary>
    /// Raised with the full path of each screenshot file as soon as the capture is requested.
    /// </summary>
    public event Action<string> OnPictureTaken;

    private enum PhotoInputActions
    {
        Movement,
        UpDown,
        Aim,
        ZoomIn,
        ZoomOut,
        LookHere,
        ToggleHUD,
        TakePicture
    }

    public Vector3 CenterPosition => centerPosition;

    private GameObject _camera;

    /// <summary>
    /// defaultFOV keeps the camera's field of view from Start so OnDestroy can put it back.
    /// </summary>
    private float defaultFOV;
    private float currentFOV;
    private float targetFOV;
    private float fovLerp;
    private const float MinFOV = 20f;
    private const float MaxFOV = 90f;

    const float CastRadius = 0.2f;
    const float MaxPlayerDistance = 15f;

    const float SmoothTime = 0.15f;
    /// <summary>
    /// Time.time stamps of when movement and zoom input last went idle; the time elapsed since them
    /// drives the speed ramps in UpdateCoroutine.
    /// </summary>
    float speedStartTime;
    float zoomStartTime;

    /// <summary>
    /// Yaw in x and pitch in y, in degrees; orbitAngle eases toward desiredOrbitAngle, with the
    /// Lerp fields holding the SmoothDampAngle velocities. orbitDistance follows
    /// desiredOrbitDistance the same way, except that a sphere cast can shorten it at once.
    /// </summary>
    Vector2 orbitAngle;
    Vector2 desiredOrbitAngle;
    Vector2 orbitAngleLerp;
    float orbitDistance;
    float desiredOrbitDistance;
    float orbitDistanceLerp;

    private LocalPlayerScript player;
    private Lorrevia.Input.InputGroup inputGroup;

    public LocalPlayerScript Player => player;

    private GameObject targetTransform;
    private AutoDisabler autoDisabler;

    /// <summary>
    /// Auto-disabler settings from before Start changed them, restored in OnDestroy.
    /// </summary>
    private float baseUpdateRate;
    private int baseActivationsPerFrame;

    /// <summary>
    /// Auto-disabler enable radius at 1.25 times the farm's value for the current number of local
    /// players. Each frame the reference point is set along backwardDir._X0Z() at -orbitDistance +
    /// 0.9 × enableRadius from the center; with a radius of 20 and a distance of 3, that is 15
    /// units toward the look direction.
    /// </summary>
    private float enableRadius;

    /// <summary>
    /// Read through ShowHUD; toggled by input and forced off while a screenshot is taken.
    /// </summary>
    private bool showHUD = true;
    public bool ShowHUD => showHUD;

    /// <summary>
    /// A single group reused for every local player in turn, by switching its gamepad index each
    /// frame.
    /// </summary>
    private Lorrevia.Input.InputGroup emoteGroup;

    /// <summary>
    /// Must be called before Start, since Start and UpdateCoroutine dereference player.
    /// </summary>
    public void Init(LocalPlayerScript player)
    {
        this.player = player;
    }

    public void Start()
    {
        // The controlling camera component is disabled further down so only this component moves
        // the camera; OnDestroy re-enables it.
        _camera = player.Controller.ThirdPersonCamera.gameObject;
        _camera.GetComponent<CameraScript>().SetPhotoMode(true);
        Camera photoCamera = _camera.GetComponent<Camera>();
        // The other local players' cameras are switched off so only the photo view renders;
        // OnDestroy turns them back on.
        foreach (var localPlayer in StageScript.Instance.LocalPlayers)
        {
            if (localPlayer != player)
            {
                localPlayer.Controller.Camera.GetComponent<CameraScript>().SetCameraEnabled(false);
            }
        }
        StageScript.Instance.SetPhotoMode(true, this);
        targetFOV = currentFOV = defaultFOV = photoCamera.fieldOfView;
        // The camera's own field of view is saved first, and then the current and target values
        // start at 45 degrees.
        targetFOV = currentFOV = 45f;
        // The orbit starts centered 1 unit above the player's position, 3 units away.
        centerPosition = targetCenterPosition = player.transform.position + new Vector3(0, 1f, 0);
        orbitDistance = desiredOrbitDistance = 3f;

        player.Controller.ThirdPersonCamera.enabled = false;
        // Movement and UpDown each accept gamepad and keyboard input. Aim is gamepad-only here,
        // because the mouse is added directly in UpdateCoroutine. Zoom uses the triggers or mouse
        // buttons 0 and 1.
        inputGroup = InputManager.Instance.CreateInputGroup();
        inputGroup.AddInput<Axis2InputState>((int)PhotoInputActions.Movement, new GamepadAxis2Input(Stick.Left));
        inputGroup.AddInput<Axis2InputState>((int)PhotoInputActions.Movement, new KeyboardAxis2Input(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W));
        inputGroup.AddInput<AxisInputState>((int)PhotoInputActions.UpDown, new KeyboardAxisInput(KeyCode.Q, KeyCode.E));
        inputGroup.AddInput<AxisInputState>((int)PhotoInputActions.UpDown, new GamepadButtonAxisInput(Buttons.LB, Buttons.RB));
        inputGroup.AddInput<Axis2InputState>((int)PhotoInputActions.Aim, new GamepadAxis2Input(Stick.Right));

        inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomIn, new GamepadTriggerInput(Trigger.Right));
        inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomIn, new MouseButton2TriggerInput(0));
        inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomOut, new GamepadTriggerInput(Trigger.Left));
        inputGroup.AddInput<TriggerInputState>((int)PhotoInputActions.ZoomOut, new MouseButton2TriggerInput(1));
        inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.ToggleHUD, new KeyboardButtonInput(KeyCode.Space));
        inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.ToggleHUD, new GamepadButtonInput(Buttons.X));
        inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.TakePicture, new KeyboardButtonInput(KeyCode.Return));
        inputGroup.AddInput<ButtonInputState>((int)PhotoInputActions.TakePicture, new GamepadButtonInput(Buttons.Start));

        InputManager.Instance.AddInputGroup(inputGroup);

        emoteGroup = InputManager.Instance.CreateInputGroup();
        emoteGroup.AddInput<ButtonInputState>((int)PhotoInputActions.LookHere, new GamepadButtonInput(Buttons.RightStick));
        emoteGroup.AddInput<ButtonInputState>((int)PhotoInputActions.LookHere, new KeyboardButtonInput(KeyCode.Z));

        // Child object whose position alone feeds the auto-disabler while photo mode runs, in
        // place of the players.
        targetTransform = new GameObject("TargetTransform");
        targetTransform.transform.parent = this.transform;

        autoDisabler = StageScript.Instance.FarmScript.FarmDataView.AutoDisabler;
        autoDisabler.SetRefTransform(targetTransform.transform);

        enableRadius = autoDisabler.EnableRadius = StageScript.Instance.FarmScript.FarmDataView.GetEnableRadius(StageScript.Instance.LocalPlayers.Count) * 1.25f;

        // An update rate of 1 and 25 activations per frame are set while the camera roams; the
        // previous values are kept so they can be restored later.
        baseUpdateRate = autoDisabler.UpdateRate;
        autoDisabler.UpdateRate = 1f;

        baseActivationsPerFrame = autoDisabler.MaxActivationsPerFrame;
        autoDisabler.MaxActivationsPerFrame = 25;

        StartCoroutine(UpdateCoroutine());
    }

    /// <summary>
    /// Undoes Start only when _camera was assigned. Each component and the StageScript singleton is
    /// null-checked before use.
    /// </summary>
    private void OnDestroy()
    {
        if (_camera != null)
        {
            MilkThirdPersonCamera tpc = _camera.GetComponent<MilkThirdPersonCamera>();
            if (tpc != null)
            {
                tpc.enabled = true;
            }

            CameraScript cs = _camera.GetComponent<CameraScript>();
            if (cs != null)
            {
                cs.SetPhotoMode(false);
            }

            Camera cam = _camera.GetComponent<Camera>();
            if (cam != null)
            {
                cam.fieldOfView = defaultFOV;
            }

            if (StageScript.Instance != null)
            {
                foreach (var localPlayer in StageScript.Instance.LocalPlayers)
                {
                    if (localPlayer != player)
                    {
                        localPlayer.Controller.Camera.GetComponent<CameraScript>().SetCameraEnabled(true);
                    }
                }

                StageScript.Instance.SetPhotoMode(false, null);

                if (autoDisabler != null)
                {
                    if (StageScript.Instance.Player != null)
                    {
                        // Hands the auto-disabler back one reference transform per local player,
                        // and its enable radius without the 1.25 factor.
                        List<Transform> refs = new List<Transform>(StageScript.Instance.LocalPlayers.Count);

                        for (int i = 0; i < StageScript.Instance.LocalPlayers.Count; i++)
                        {
                            refs.Add(StageScript.Instance.LocalPlayers[i].transform);
                        }

                        autoDisabler.SetRefTransforms(refs);
                    }

                    if (StageScript.Instance.FarmScript != null && StageScript.Instance.FarmScript.FarmDataView != null)
                    {
                        autoDisabler.EnableRadius = StageScript.Instance.FarmScript.FarmDataView.GetEnableRadius(StageScript.Instance.LocalPlayers.Count);
                    }

                    autoDisabler.UpdateRate = baseUpdateRate;
                    autoDisabler.MaxActivationsPerFrame = baseActivationsPerFrame;
                }
            }

            InputManager im = InputManager.Instance;

            // Casting to object compares the plain reference, bypassing any overloaded ==
            // operator.
            if ((object)im != null)
            {
                im.RemoveGroup(inputGroup);
            }
        }
    }

    /// <summary>
    /// Loops for the component's life. Input handling, camera placement and player gestures run
    /// before the end of the frame. A requested screenshot runs after it over several more frames,
    /// and camera updates pause meanwhile.
    /// </summary>
    private IEnumerator UpdateCoroutine()
    {
        // Starts this object at the camera's current pose.
        transform.position = _camera.transform.position;
        transform.rotation = _camera.transform.rotation;

        while (true)
        {
            if (inputGroup.IsPressed((int)PhotoInputActions.ToggleHUD))
            {
                showHUD = !showHUD;
            }

            Vector2 movementDelta = inputGroup.GetAxis2Value((int)PhotoInputActions.Movement);
            Vector2 aim = inputGroup.GetAxis2Value((int)PhotoInputActions.Aim);
            // Gamepad turn rate in degrees per second, from about 68.8 to 257.8 depending on
            // GamepadSensitivity. Mathf.Lerp clamps the setting to 0..1, so 0.5 gives about 163.
            float speed = Mathf.Lerp(1.2f * Mathf.Rad2Deg, 4.5f * Mathf.Rad2Deg, GameConfig.GameConfigSection.GamepadSensitivity);

            aim *= speed * Time.unscaledDeltaTime;

            float zoomInValue = inputGroup.GetTriggerValue((int)PhotoInputActions.ZoomIn);
            float zoomOutValue = inputGroup.GetTriggerValue((int)PhotoInputActions.ZoomOut);

            float upDownValue = inputGroup.GetAxisValue((int)PhotoInputActions.UpDown);

            // Mouse deltas are added without Time.unscaledDeltaTime, since they already measure
            // movement since the last frame.
            aim.x += Input.GetAxisRaw("Mouse X") * GameConfig.GameConfigSection.MouseSensitivity;
            aim.y += Input.GetAxisRaw("Mouse Y") * GameConfig.GameConfigSection.MouseSensitivity;

            // Idle players start a gesture on gesture input, and the same input ends a looped
            // gesture.
            foreach (var localPlayer in StageScript.Instance.LocalPlayers)
            {
                switch (localPlayer.State)
                {
                    case PlayerScript.PlayerState.Idle:
                        if (localPlayer.Input.Gesture(out GestureIndex gesture))
                        {
                            localPlayer.StartGesture(gesture);
                        }
                        break;
                    case PlayerScript.PlayerState.Gesture:
                        if (localPlayer.CurrentGesture.IsLooped && localPlayer.Input.Gesture(out gesture))
                        {
                            localPlayer.EndGesture();
                        }
                        break;
                }
            }

            // The movement speed ramp restarts whenever the stick is below 0.85 magnitude and
            // up/down is released, so only near-full input accelerates.
            if (movementDelta.magnitude < 0.85f && upDownValue == 0)
            {
                speedStartTime = Time.time;
            }

            if (zoomInValue == 0 && zoomOutValue == 0)
            {
                zoomStartTime = Time.time;
            }

            // Aim is halved and its y is negated, so pushing up lowers the pitch value; pitch
            // stays within -10..60 degrees.
            desiredOrbitAngle += Vector2.Scale(aim, new Vector2(0.5f, -0.5f));
            desiredOrbitAngle.y = Mathf.Clamp(desiredOrbitAngle.y, -10f, 60f);

            // Ramp from 0.8 that grows by 1.2 per second to a cap of 20, reached after 16 s, times
            // a 0.8..1.2 factor from orbit distance over 0.6..25. After 2 s at distance 3: (0.8 +
            // 2.4) × (0.8 + 0.4 × 0.098) ≈ 2.69 units per second.
            float movementSpeed = Mathf.Min(0.8f + (Time.time - speedStartTime) * 1.2f, 20f) * Mathf.Lerp(0.8f, 1.2f, Mathf.InverseLerp(0.6f, 25f, orbitDistance));
            Vector3 movement = new Vector3(movementDelta.x, upDownValue, movementDelta.y) * Time.unscaledDeltaTime * movementSpeed;
            // Zoom ramps from 0.8 by 1.6 per second up to 8, reached after 4.5 s. Zooming out adds
            // distance and zooming in removes it.
            float zoomSpeed = Mathf.Min(0.8f + (Time.time - zoomStartTime) * 1.6f, 8f);

            desiredOrbitDistance += (zoomOutValue - zoomInValue) * Time.unscaledDeltaTime * zoomSpeed;
            orbitAngle.x = Mathf.SmoothDampAngle(orbitAngle.x, desiredOrbitAngle.x, ref orbitAngleLerp.x, SmoothTime);
            orbitAngle.y = Mathf.SmoothDampAngle(orbitAngle.y, desiredOrbitAngle.y, ref orbitAngleLerp.y, SmoothTime);
            Quaternion rot = Quaternion.Euler(orbitAngle.y, orbitAngle.x, 0);
            // Goes by the code rather than the name: this is the camera's look direction, because
            // the camera is placed opposite it from the center and rotated by rot.
            Vector3 backwardDir = rot * Vector3.forward;
            Vector3 rightDir = rot * Vector3.right;
            Vector3 upDir = Vector3.up;

            // Horizontal forward from the yaw alone, so pitch does not make planar movement climb
            // or sink; only UpDown changes height.
            Vector3 forwardDir = Vector3.Cross(rightDir, upDir).normalized;

            targetCenterPosition += upDir * movement.y;
            targetCenterPosition += rightDir * movement.x;
            targetCenterPosition += forwardDir * movement.z;

            // The clamps apply to the target before smoothing, so the visible center eases into
            // the limits. On the farm, x and z stay inside the world size, and y stays between
            // 0.25 above the tile height under the target and 6.
            if (!player.IsInHouse)
            {
                targetCenterPosition.x = Mathf.Clamp(targetCenterPosition.x, 0f, GameGlobals.FarmWorldSize.x);
                targetCenterPosition.z = Mathf.Clamp(targetCenterPosition.z, 0f, GameGlobals.FarmWorldSize.y);

                FarmTileId tilePos = Logic.Farm.FarmData.GetPosToTile(targetCenterPosition);
                float minHeight = StageScript.Instance.FarmData.GetTileHeight(tilePos) + 0.25f;
                targetCenterPosition.y = Mathf.Clamp(targetCenterPosition.y, minHeight, 6f);
                desiredOrbitDistance = Mathf.Clamp(desiredOrbitDistance, 0.6f, 20f);
            }
            else
            {
                // Inside a house, the center is kept within the chunk of the player's house slot
                // at heights between 0.25 and 2, with a shorter zoom range.
                int houseSlot = player.HouseSlot;
                Vector3 chunkBase = GameGlobals.House_BaseChunkPosition(houseSlot);
                targetCenterPosition.x = Mathf.Clamp(targetCenterPosition.x, chunkBase.x, chunkBase.x + player.House.HouseData.ChunkDefinition.Size.x * 1f);
                targetCenterPosition.z = Mathf.Clamp(targetCenterPosition.z, chunkBase.z, chunkBase.z + player.House.HouseData.ChunkDefinition.Size.y * 1f);
                targetCenterPosition.y = Mathf.Clamp(targetCenterPosition.y, 0.25f, 2f);

                desiredOrbitDistance = Mathf.Clamp(desiredOrbitDistance, 0.6f, 5f);
            }

            centerPosition = Vector3.SmoothDamp(centerPosition, targetCenterPosition, ref centerPositionLerp, SmoothTime);
            orbitDistance = Mathf.SmoothDamp(orbitDistance, desiredOrbitDistance, ref orbitDistanceLerp, SmoothTime);


            // Sweeps a sphere of radius 0.2 from the center toward the camera over the full
            // desired distance, against the default and water layers. A nearer hit snaps
            // orbitDistance in without damping, and later SmoothDamp calls ease it back out once
            // the path is clear.
            if (Physics.SphereCast(centerPosition, CastRadius, -backwardDir, out RaycastHit hit, desiredOrbitDistance, 1 << GameGlobals.LayerDefault | 1 << GameGlobals.LayerWater))
            {
                if (orbitDistance > hit.distance)
                {
                    orbitDistance = hit.distance;
                }
            }

            //Move target transform for autodisabler
            targetTransform.transform.position = centerPosition + (backwardDir._X0Z() * (-orbitDistance + enableRadius * 0.9f));

            // Places the camera orbitDistance behind the center along the look direction, then
            // copies the pose to the real camera.
            transform.position = centerPosition - backwardDir * orbitDistance;
            transform.rotation = rot;

            _camera.transform.position = transform.position;
            _camera.transform.rotation = transform.rotation;

            // emoteGroup is pointed at each player's gamepad, or at none for a keyboard player,
            // then reset and updated so GetButtonValue reads that player's input.
            foreach (LocalPlayerScript p in StageScript.Instance.LocalPlayers)
            {
                if (p.PlayerSelection.GamepadIndex.HasValue)
                {
                    emoteGroup.SetGamepadIndex(p.PlayerSelection.GamepadIndex.Value);
                }
                else
                {
                    emoteGroup.ClearGamepadIndex();
                }
                emoteGroup.Reset();
                emoteGroup.Update();

                // While LookHere is held, a player without a slotted gesture turns 20% of the
                // remaining angle per frame toward the camera's position.
                if (emoteGroup.GetButtonValue((int)PhotoInputActions.LookHere) && !p.IsCurrentGestureSlotted)
                {
                    Vector3 diff = transform.position - p.transform.position;
                    float angle = 90 - GameMath.VectorAngle(diff._XZ()) * Mathf.Rad2Deg;
                    float lerped = Mathf.LerpAngle(p.Controller.Rotation, angle, 0.2f);
                    p.Controller.SetRotation(lerped);
                }
            }

            // The screenshot check runs only after rendering has finished for this frame.
            yield return new WaitForEndOfFrame();

            if (inputGroup.IsPressed((int)PhotoInputActions.TakePicture))
            {
                bool prevShowHUD = showHUD;
                // Effects settings and quality level 4 are applied and the HUD is hidden. One
                // frame plus 0.05 real seconds passes before the capture.
                _camera.GetComponent<CameraEffects>().ApplySettings(true);
                int prev = QualitySettings.GetQualityLevel();

                QualitySettings.SetQualityLevel(4, true);

                showHUD = false;

                yield return null;

                yield return new WaitForSecondsRealtime(0.05f);

                string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + Application.productName + "/";

                // The name combines the product name with the local short date and long time, and
                // every character invalid in a file name becomes '-'.
                string time = Application.productName + "-" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ".png";
                var invalids = System.IO.Path.GetInvalidFileNameChars();

                for (int i = 0; i < invalids.Length; i++)
                {
                    char c = invalids[i];

                    time = time.Replace(c, '-');
                }

                // The product-name folder under Documents is created if it is absent, and the
                // capture uses a size multiplier of 1.
                System.IO.Directory.CreateDirectory(folder);
                ScreenCapture.CaptureScreenshot(folder + time, 1);

                if (OnPictureTaken != null)
                {
                    OnPictureTaken(folder + time);
                }

                // Quality and effects are restored a frame later and the HUD one frame after that,
                // before the loop resumes camera updates.
                yield return null;

                _camera.GetComponent<CameraEffects>().ApplySettings(false);
                QualitySettings.SetQualityLevel(prev, true);

                yield return null;

                showHUD = prevShowHUD;
            }
        }
    }
}
