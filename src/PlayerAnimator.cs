/*
 * Drives the player's character animator, and any ridden vehicle's animator, from PlayerScript
 * state and events. Start subscribes to the player's events and applies the current vehicle and
 * gesture state once. Event handlers adjust IK, props and the animator's integer parameters, and
 * Update pushes speed, turn, state and sound volume every frame. With no stage instance, Update
 * instead runs gesture phases from timing alone. When the player mounts or dismounts, the body is
 * reparented and then eased to a zero local offset over later frames, with hand IK weights faded
 * in a coroutine.
 */
using LibTwitch.PubSub;
using UnityEngine;
using RootMotion.FinalIK;
using Lorrevia;
using Pathfinding.Util;
using System.Collections;

public class PlayerAnimator : CharacterAnimator
{
    /// <summary>
    /// Stays null when no PlayerScript is on the object; the event wiring and the player-driven
    /// branches of Update are then skipped.
    /// </summary>
    private PlayerScript player;

    protected override void Start()
    {
        base.Start();

        player = GetComponent<PlayerScript>();
        if(player != null)
        {
            // OnVehicleStateChanged is called right away so the mounted or unmounted setup matches
            // the player's state before any change event fires.
            player.OnVehicleStateChanged += this.OnVehicleStateChanged;
            OnVehicleStateChanged(player);

            player.OnStartWork += OnStartWork;
            player.OnCurrentGestureChange += SetCurrentGesture;
            player.OnGestureStart += PlayerOnGestureStart;
            player.OnGestureEnd += PlayerOnGestureEnd;
            player.OnStateChanged += PlayerStateChanged;
            player.OnTeleport += Player_OnTeleport;
            player.OnEndHouseTransition += Player_OnEndHouseTransition;

            // A player that is already mid-gesture when this component starts gets its gesture
            // applied here, since OnCurrentGestureChange will not fire for it.
            switch(player.State)
            {
                case PlayerScript.PlayerState.GestureStart:
                case PlayerScript.PlayerState.Gesture:
                case PlayerScript.PlayerState.GestureEnd:
                case PlayerScript.PlayerState.WorkGestureStart:
                case PlayerScript.PlayerState.WorkGesture:
                case PlayerScript.PlayerState.WorkGestureEnd:
                    SetCurrentGesture(player.CurrentGesture);
                    break;
            }
        }
    }

    private void PlayerOnGestureEnd()
    {
        // Only looped gestures that use a prop stop the prop animation here.
        if(props != null && currentGesture != null && currentGesture.IsLooped && currentGesture.Prop != CharacterProps.PropType.None)
        {
            props.StopAnim();
        }
    }

    private void PlayerOnGestureStart()
    {
        if(props != null)
        {
            props.StartEmoteAnim(currentGesture);
        }
    }

    private void Player_OnEndHouseTransition(PlayerScript arg1, bool arg2)
    {
        clearDynamics();
    }

    private void Player_OnTeleport(Vector3 arg1, Vector3 arg2)
    {
        clearDynamics();
    }

    private void PlayerStateChanged(PlayerScript.PlayerState state)
    {
        // IK weights depend on whether the current gesture is slotted, so they are rechecked on
        // every state change.
        checkIK();

        switch(state)
        {
            case PlayerScript.PlayerState.Idle:
                {
                    // Entering Idle zeroes both the smoothed speed and its SmoothDamp velocity, so
                    // the speed blend does not drift down from the old value.
                    speed = speedVel = 0;
                    clearDynamics();
                }break;
            case PlayerScript.PlayerState.SwitchingVehicle:
            case PlayerScript.PlayerState.GestureStart:
            case PlayerScript.PlayerState.Gesture:
            case PlayerScript.PlayerState.GestureEnd:
            case PlayerScript.PlayerState.HouseTransition:
            case PlayerScript.PlayerState.WorkGestureStart:
            case PlayerScript.PlayerState.WorkGesture:
            case PlayerScript.PlayerState.WorkGestureEnd:{
                clearDynamics();
            }break;
        }
    }

    public void SetCurrentGesture(ResourceEmoteDefinition res)
    {
        if(this.player == null) { return; }

        // Takes the body type from the player's avatar selection, so gestures can vary by body
        // type.
        this.SetCurrentGesture(res, this.player.PlayerSelection.Avatar.Selection.Body.BodyType);
    }

    private void OnStartWork(PlayerScript player)
    {
        var iaType = GetInteractionAnimation(player);

        if(this.props != null && !player.UsingVehicle) {
            this.props.StartWorkAnim(iaType);
        }

        // If the interaction or state integer already holds the value being set, the animator sees
        // no change. Both are set to 0, the animator is evaluated once with Update(0), and the
        // values are then restored, which makes the work transition play again.
        if(this.animator && this.animator.gameObject.activeInHierarchy)
        {
            this.animator.SetInteger(INTERACTION_HASH, (int)iaType);

            int interactionInt = animator.GetInteger(INTERACTION_HASH);
            int stateInt = animator.GetInteger(STATE_HASH);

            if(interactionInt == (int)iaType || stateInt == (int)player.State)
            {
                this.animator.SetInteger(INTERACTION_HASH, 0);
                this.animator.SetInteger(STATE_HASH, 0);
                this.animator.Update(0);
                this.animator.SetInteger(INTERACTION_HASH, (int)iaType);
                this.animator.SetInteger(STATE_HASH, (int)player.State);
            }
        }

        // The vehicle animator gets the same reset of its state integer, so a repeated work state
        // restarts there too.
        if(player.UsingVehicle && this.vehicle != null)
        {
            int stateInt = vehicle.Animator.GetInteger(STATE_HASH);
            if(stateInt == (int)player.State)
            {
                vehicle.Animator.SetInteger(STATE_HASH, 0);
                vehicle.Animator.Update(0);
                vehicle.Animator.SetInteger(STATE_HASH, (int)player.State);
            }
        }
    }

    private void setHandIkWeight(float weight)
    {
        var left = ikScript.solver.leftHandEffector;
        // With no left-hand target, both hands are forced to weight 0, so the right hand is never
        // pulled toward a vehicle on its own.
        if(left.target == null) { weight = 0; }
        left.positionWeight = weight;
        left.rotationWeight = weight;
        
        ikScript.solver.rightHandEffector.positionWeight = weight;
        ikScript.solver.rightHandEffector.rotationWeight = weight;
    }

    private Coroutine handIkCoroutine;
    private IEnumerator lerpHandIkWeight(float targetWeight, float startDelay = 0f, float lerpLength = 0.3f)
    {
        if(startDelay > 0f)
            yield return new WaitForSeconds(startDelay);
        
        var startTime = Time.time;
        // The current weight is taken as the complement of the target, not read back from the
        // solver. Fading to 1 starts from 0 and fading to 0 starts from 1.
        var sourceWeight = Mathf.Clamp01(1f - targetWeight); // current ik weight
        var lerpedWeight = sourceWeight; 
        setHandIkWeight(sourceWeight);

        if(lerpLength > 0f)
        {
            // Example with the defaults and a target of 1: the weight climbs from 0 to 1 over 0.3
            // s, at about 0.5 after 0.15 s.
            while(Time.time - startTime < lerpLength)
            {
                yield return null;
                lerpedWeight = Mathf.Lerp(sourceWeight, targetWeight, (Time.time - startTime) / lerpLength);
                setHandIkWeight(lerpedWeight);
            }
        }
        setHandIkWeight(targetWeight);
        
        // Cleared so OnVehicleStateChanged does not stop a coroutine that has already finished.
        handIkCoroutine = null;
    }

    private void checkIK()
    {
        bool doPosition = true;
        // A slotted gesture turns off both the full-body IK position weight and the grounder, and
        // any other state turns them on.
        doPosition &= !player.IsCurrentGestureSlotted;

        ikScript.solver.IKPositionWeight = doPosition ? 1 : 0;
        grounderScript.weight = doPosition ? 1 : 0;

        if(vehicle != null && vehicle.LeftHandIK != null && vehicle.RightHandIK != null)
        {
            // Vehicle hand targets are assigned only while the left target is unset, so existing
            // targets are kept.
            if(ikScript.solver.leftHandEffector.target == null)
            {
                ikScript.solver.leftHandEffector.target = vehicle.LeftHandIK.transform;
                ikScript.solver.rightHandEffector.target = vehicle.RightHandIK.transform;
            }
        }
    }

    private void OnVehicleStateChanged(PlayerScript player)
    {
        if(handIkCoroutine != null)
        {
            // Stops any running fade so that two fades cannot write the hand weights in turn.
            StopCoroutine(handIkCoroutine);
        }
        if(player.UsingVehicle)
        {
            // Mounting waits 0.5 s and then fades the hands onto the vehicle. Dismounting fades
            // them off over the default 0.3 s with no delay.
            handIkCoroutine = StartCoroutine(lerpHandIkWeight(1f, 0.5f));
        }
        else
        {
            handIkCoroutine = StartCoroutine(lerpHandIkWeight(0f, 0f));
        }

        checkIK();

        if(player.UsingVehicle && !vehicle.gameObject.activeSelf)
        {
            vehicle.gameObject.SetActive(true);
        }

        CharacterBody ownerBody = GetComponent<CharacterBody>();
        // The body field is also the flag that makes Update ease the body toward a zero local
        // position.
        this.body = ownerBody.BodyInstance;
        
        if(vehicle != null)
        {
            if(player.UsingVehicle)
            {
                // When mounting, the body is parented to the driver socket with the negated socket
                // offset, so Update slides it into the seat instead of snapping it there.
                body.transform.parent = vehicle.DriverSocket.transform;
                body.transform.localPosition = -vehicle.DriverSocket.transform.localPosition;
            }
            else
            {
                body.transform.parent = transform;
                // When dismounting, the body starts at the socket's offset under this transform
                // and Update eases it back to the origin.
                body.transform.localPosition = vehicle.DriverSocket.transform.localPosition;
            }

            if(!vehicle.AllowBackpack)
            {
                // Vehicles that do not allow a backpack hide it while the player rides and show it
                // again on dismount.
                ownerBody.ShowBackpack(!player.UsingVehicle);
            }
        }

        body.transform.localRotation = Quaternion.identity;
        body.transform.localScale = Vector3.one;
    }
    
    // Update is called once per frame
    protected override void Update()
    {
        if(body != null)
        {
            // Moves about 6 × deltaTime of the remaining distance each frame, for example about
            // 10% per frame at 60 fps. Once the squared distance falls under 0.005, the body is
            // snapped to the origin and released.
            body.transform.localPosition = Vector3.Lerp(body.transform.localPosition, Vector3.zero, Time.deltaTime * 6);
            if(body.transform.localPosition.sqrMagnitude < 0.005f)
            {
                body.transform.localPosition = Vector3.zero;
                body = null;
            }
        }

        if(this.animator && this.animator.gameObject.activeInHierarchy)
        {
            if(BaseStageScript.HasInstance)
            {
                if(player != null)
                {
                    if(StageScript.Instance.IsPlaying)
                    {
                        // Speed and lean are smoothed over 0.15 s, and only while the stage is
                        // playing. The lean follows the vehicle's turn while riding and returns to
                        // 0 on foot.
                        speed = Mathf.SmoothDamp(speed, controller.Speed, ref speedVel, 0.15f);
                        animator.SetFloat(SPEED_HASH, speed);
                        
                        float leanValue = player.UsingVehicle && vehicle != null ? vehicle.Turn : 0;
                        turn = Mathf.SmoothDamp(turn, leanValue, ref turnVel, 0.15f);
                        animator.SetFloat(TURN_HASH, turn);
                    }

                    animator.SetBool(VEHICLE_HASH, player.UsingVehicle);

                    animator.SetInteger(STATE_HASH, (int)player.State);
                    // lerping sound, might not be desired
                    switch(player.State)
                    {
                        case PlayerScript.PlayerState.GestureStart:
                        case PlayerScript.PlayerState.WorkGestureStart:
                            animEvents.Volume = player.AnimationProgress;
                            break;
                        case PlayerScript.PlayerState.Gesture:
                        case PlayerScript.PlayerState.WorkGesture:
                            animEvents.Volume = 1f;
                            break;
                        case PlayerScript.PlayerState.GestureEnd:
                        case PlayerScript.PlayerState.WorkGestureEnd:
                            animEvents.Volume = 1f - player.AnimationProgress;
                            break;
                    }
                }
            }
            else if(currentGesture != null) // gestures handled by player script during gameplay
            {
                // An end animation with no frames counts as 1 s for the loop reset below.
                var startLength = currentGesture.StartAnim.TimeLength;
                var endLength = currentGesture.EndAnim.FrameCount <= 0 ? 1f : currentGesture.EndAnim.TimeLength;
                // A gesture with a start clip but no middle frames stays in the middle state after
                // its start and never resets the timer.
                var doesntHaveMiddle = currentGesture.MiddleAnim.FrameCount <= 0 && currentGesture.StartAnim.BodyClip != null;
                var looping = (Time.time - lastGestureChangeTime);

                // Example with start 1 s, middle 2 s and end 0.5 s: the state is 4 before 1 s, 5
                // until 3 s, and 6 until just past 3.5 s, when the timer resets and the cycle
                // repeats.
                if(looping < startLength)
                {
                    if(currentGesture.StartAnim.BodyClip != null)
                    {
                        animator.SetInteger(STATE_HASH, 4); // start
                    }
                    else
                    {
                        animator.SetInteger(STATE_HASH, 0);
                    }
                }
                else if(doesntHaveMiddle || looping < startLength + currentGesture.MiddleAnim.TimeLength)
                {
                    animator.SetInteger(STATE_HASH, 5); // middle
                }
                else if(currentGesture.EndAnim.BodyClip != null)
                {
                    animator.SetInteger(STATE_HASH, 6); // end
                }
                else
                {
                    animator.SetInteger(STATE_HASH, 0);
                }

                if(!doesntHaveMiddle && looping > startLength + endLength + currentGesture.MiddleAnim.TimeLength)
                {
                    lastGestureChangeTime = Time.time;
                }
            }
        }

        if(this.vehicle != null)
        {
            if(player != null)
            {
                if(player.State == PlayerScript.PlayerState.SwitchingVehicle)
                {
                    // During a vehicle switch, the vehicle's volume jumps to 1 when riding and to
                    // 0 when not.
                    vehicle.Volume = player.UsingVehicle ? 1 : 0;
                }
                // The vehicle object is hidden only after the switch state ends, so the dismount
                // can still play on it.
                if(player.UsingVehicle == false && vehicle.gameObject.activeSelf && player.State != PlayerScript.PlayerState.SwitchingVehicle)
                {
                    vehicle.gameObject.SetActive(false);
                }

                if(vehicle.gameObject.activeSelf && vehicle.Animator != null)
                {
                    // Copies vehicle flag, state, turn and speed into the vehicle's animator so it
                    // follows the rider.
                    vehicle.Animator.SetBool(CharacterAnimator.VEHICLE_HASH, player.UsingVehicle);
                    vehicle.Animator.SetInteger(STATE_HASH, (int)player.State);
                    
                    vehicle.Animator.SetFloat(TURN_HASH, this.turn);
                    vehicle.Animator.SetFloat(SPEED_HASH, this.speed);
                }
            }
            else // We assume its the selection screen (no playerscript exists)
            {
                vehicle.Animator.SetBool(CharacterAnimator.VEHICLE_HASH, true);
            }
        }
    }
}
