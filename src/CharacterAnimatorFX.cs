/*
 * Plays the particle, sound and gamepad vibration effects for one player character in response to
 * events raised by its PlayerScript and by the stage. Start subscribes the handlers and creates
 * one 3D AudioSource that every sound shares. Most handlers first check distance to the nearest
 * local player and whether the local player is in the same house, then spawn a prefab, play a
 * ClipGroup or start a vibration coroutine. Work effects go from Player_OnStartWork through
 * updateBigBuildingTiles, which fills shared bounds fields, into DelayedAnimFX, which picks a
 * WorkEffectDefinition and plays its parts either at once or after the animation's trigger delay.
 * At most one vibration coroutine runs at a time, and Update adds vehicle rumble only while none
 * is running.
 */
using System;
using System.Collections;
using Logic.Farm;
using Logic.Farm.Contents;
using Logic.Farm.House;
using Logic.Farm.House.Contents;
using Lorrevia;
using Lorrevia.Input;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;

public class CharacterAnimatorFX : MonoBehaviour
{
    /// <summary>
    /// Motor strengths are multiplied by VibrationCurve, which is sampled over normalized time from
    /// 0 to 1 as real time runs through Length seconds.
    /// </summary>
    [Serializable]
    public class VibrationEffectDefinition
    {
        [Range(0, 1)]
        public float LeftVibration;
        [Range(0, 1)]
        public float RightVibration;
        public float Length;
        public AnimationCurve VibrationCurve;
    }

    public AudioMixerGroup MixerGroup;
    [Header("Work FX")]
    public WorkEffectDefinition PlowFX;
    public WorkEffectDefinition PlantFX;
    public WorkEffectDefinition BuildFX;
    public WorkEffectDefinition BuildFenceFX;
    public WorkEffectDefinition BuildFurnitureFX;
    public WorkEffectDefinition FeedFX;
    public WorkEffectDefinition FishFX;
    public WorkEffectDefinition WaterFX;
    public WorkEffectDefinition ResourcesFX;
    public WorkEffectDefinition HarvestCropFX;
    public WorkEffectDefinition HarvestTreeFX;
    [Header("Vehicle FX")]
    public WorkEffectDefinition VehicleInteractFX;
    public WorkEffectDefinition VehicleWaterFX;
    public GameObject VehicleAppearFXPrefab;
    public GameObject VehicleDisappearFXPrefab;
    [Header("Vehicle Vibration")]
    public VibrationEffectDefinition VehicleAppearVibration;
    public VibrationEffectDefinition VehicleDisappearVibration;
    /// <summary>
    /// Base motor strengths for vehicle rumble; Update multiplies them by the idle or moving value
    /// below.
    /// </summary>
    [Range(0, 1)]
    public float Vibration_LeftVibration;
    [Range(0, 1)]
    public float Vibration_RightVibration;
    [Range(0, 1)]
    public float Vibration_VehicleIdle_Value;
    [Range(0, 1)]
    public float Vibration_VehicleMoving_Value;
    [Header("Jump Fence")]
    public ClipGroup JumpFenceSound;
    public VibrationEffectDefinition JumpVibration;
    [Header("Deco Emote Switch")]
    public ClipGroup DecoEmoteSwitchSound;
    public GameObject DecoEmoteSwitchFX;
    public VibrationEffectDefinition DecoEmoteSwitchVibration; 
    [Header("Other FX")]
    public GameObject TeleportFXPrefab;
    public GameObject EnterHouseFXPrefab;
    public ClipGroup EnterHouseSfx;

    private PlayerScript player;
    /// <summary>
    /// Null when no gamepad was assigned at Start; Vibrate then sends to every player index.
    /// GamepadIndex.None means this character never vibrates.
    /// </summary>
    private GamepadIndex? vibrationGamepadIndex;
    /// <summary>
    /// Created in Start, so playback before Start has run has no source. Every sound goes through
    /// it, so each play sets the mixer group again, because playPlayerFX can switch it to an
    /// override group.
    /// </summary>
    private AudioSource _audio;
    private CharacterFootsteps footsteps;

    private void Start()
    {
        player = GetComponent<PlayerScript>();
        footsteps = GetComponentInChildren<CharacterFootsteps>(true);

        if (player != null)
        {
            player.OnStartWork += Player_OnStartWork;
            player.OnVehicleStateChanged += Player_OnVehicleStateChanged;

            player.OnStateChanged += StateChanged;

            if (!player.IsRemote)
            {
                // Only the locally controlled character makes its footsteps vibrate; the chained
                // assignment below gives footsteps and this component the same pad.
                footsteps.EnableVibration = true;

                // Only track vibration gamepad index for local player                    
                LocalPlayerScript localPlayerScript = player as LocalPlayerScript;
                if (localPlayerScript != null)
                {
                    footsteps.VibrationGamepadIndex = vibrationGamepadIndex = localPlayerScript.PlayerSelection.GamepadIndex;
                }
            }

            player.OnTeleport += Player_OnTeleport;
            player.OnBeginHouseTransition += Player_OnBeginHouseTransition;

            // Remote players also get the end-of-transition handler, because whether the local
            // viewer should see them depends on which side of the door they end up on.
            if (player.IsRemote)
            {
                player.OnEndHouseTransition += Player_OnEndHouseTransition;
            }
        }

        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnPlayerAdded += StageScript_OnPlayerJoinsOrQuits;
            StageScript.Instance.OnPlayerRemoved += StageScript_OnPlayerJoinsOrQuits;
        }       

        // Positional sound with linear falloff between 1 and 15 units and no Doppler pitch shift.
        _audio = gameObject.AddComponent<AudioSource>();
        _audio.outputAudioMixerGroup = MixerGroup;
        _audio.spatialBlend = 1.0f;
        _audio.rolloffMode = AudioRolloffMode.Linear;
        _audio.minDistance = 1.0f;
        _audio.maxDistance = 15.0f;
        _audio.priority = 100;
        _audio.dopplerLevel = 0.0f;
    }

    /// <summary>
    /// Uses squared horizontal (XZ) distance to the nearest local player, so height is ignored and
    /// no square root is taken. The limit of 36 * 36 = 1296 means within 36 units. For example, an
    /// offset of (30, 5, 20) gives 900 + 400 = 1300, so the result is false. With no stage or no
    /// local player it returns false, which suppresses every effect gated on it.
    /// </summary>
    public static bool isCloseToLocalPlayer(Vector3 pos)
    {
        if (!BaseStageScript.HasInstance || !StageScript.Instance.HasLocalPlayer)
        {
            return false;
        }

        float distance = float.MaxValue;

        for (int i = 0, l = StageScript.Instance.LocalPlayers.Count; i < l; ++i)
        {
            float dist = (pos._XZ() - StageScript.Instance.LocalPlayers[i].transform.position._XZ()).sqrMagnitude;
            distance = Math.Min(distance, dist);
        }

        return distance < 36 * 36;
    }

    private void playClipGroup(ClipGroup clip)
    {
        if (clip == null)
        {
            return;
        }

        // Restores the default group in case playPlayerFX left an override group set.
        _audio.outputAudioMixerGroup = MixerGroup;
        clip.Play(_audio, 1f, 1f);
    }

    /// <summary>
    /// Runs only for remote players. Entering shows the effect when the local player is inside that
    /// same house. Leaving shows it when the local player is outdoors. In both cases the remote
    /// player appears on the side where the local viewer is.
    /// </summary>
    private void Player_OnEndHouseTransition(PlayerScript player, bool isEntering)
    {
        if (!player.IsRemote || !StageScript.Instance.HasLocalPlayer)
        {
            return;
        }       

        if ((isEntering && StageScript.Instance.LocalPlayer.House == player.House) ||
            (!isEntering && !StageScript.Instance.LocalPlayer.IsInHouse))
        {
            StartCoroutine(EnterHouseEffectDelayed());
            playClipGroup(EnterHouseSfx);
        }
    }

    /// <summary>
    /// The local character always shows the effect at the start. A remote one shows it when it
    /// leaves the viewer's current space: entering while the viewer is outdoors, or leaving the
    /// viewer's house. The 0.45 s delay is applied to that remote effect.
    /// </summary>
    private void Player_OnBeginHouseTransition(PlayerScript player, bool isEntering)
    {
        if (!StageScript.Instance.HasLocalPlayer)
        {
            return;
        } 

        if (!player.IsRemote)
        {
            StartCoroutine(EnterHouseEffectDelayed());
            playClipGroup(EnterHouseSfx);
        }
        // If remote player, only play sound if different house than the one we're in.
        else if ((isEntering && !StageScript.Instance.LocalPlayer.IsInHouse) ||
            (!isEntering && StageScript.Instance.LocalPlayer.House == player.House))
        {
            StartCoroutine(EnterHouseEffectDelayed(0.45f));
            playClipGroup(EnterHouseSfx);
        }
    } 

    /// <summary>
    /// The delay is honoured only for remote characters. Waiting until the end of the frame means
    /// position and distance are read after this frame's updates, and the prefab is spawned at that
    /// position.
    /// </summary>
    private IEnumerator EnterHouseEffectDelayed(float delayTime = 0)
    {
        if (player.IsRemote && delayTime > 0)
        {
            yield return new WaitForSeconds(delayTime);
        } 

        yield return new WaitForEndOfFrame();

        if (isCloseToLocalPlayer(player.transform.position))
        {            
            GameObject.Instantiate(EnterHouseFXPrefab, player.transform.position, Quaternion.identity);
        }        
    }

    /// <summary>
    /// Detaches the stage handlers so the stage does not keep calling into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnPlayerAdded -= StageScript_OnPlayerJoinsOrQuits;
            StageScript.Instance.OnPlayerRemoved -= StageScript_OnPlayerJoinsOrQuits;
        }
    }

    /// <summary>
    /// When another player joins or leaves, shows the teleport effect at their position if they
    /// share the local player's indoor state and house and are within range.
    /// </summary>
    void StageScript_OnPlayerJoinsOrQuits(PlayerScript player)
    {
        if (player == this.player)
        {
            // Not needed for ourselves.
            return;
        }

        if (StageScript.Instance.LocalPlayer.IsInHouse == player.IsInHouse &&
            StageScript.Instance.LocalPlayer.House == player.House &&
            isCloseToLocalPlayer(player.transform.position))
        {
            Instantiate(TeleportFXPrefab, player.transform.position, Quaternion.identity);
        }            
    }

    /// <summary>
    /// The two positions are tested independently, so the effect can appear at the departure point,
    /// the arrival point, both or neither.
    /// </summary>
    void Player_OnTeleport(Vector3 posNew, Vector3 posOld)
    {
        if (TeleportFXPrefab != null)
        {
            if (isCloseToLocalPlayer(posNew))
            {
                Instantiate(TeleportFXPrefab, posNew, Quaternion.identity);
            }

            if (isCloseToLocalPlayer(posOld))
            {
                Instantiate(TeleportFXPrefab, posOld, Quaternion.identity);
            }
        }
    }

    /// <summary>
    /// Gesture start and end states show the switch effect only for slotted gestures that allow
    /// transition effects, and only when this character is in the same place as the local player. A
    /// fence jump always plays its sound; audio falloff alone limits how far it is heard. Vibration
    /// is reserved for the local character.
    /// </summary>
    void StateChanged(PlayerScript.PlayerState state)
    {
        switch (state)
        {
            case PlayerScript.PlayerState.GestureStart:
            case PlayerScript.PlayerState.GestureEnd:
            case PlayerScript.PlayerState.WorkGestureStart:
            case PlayerScript.PlayerState.WorkGestureEnd:
                if (player.IsCurrentGestureSlotted && player.CurrentGesture.AllowTransitionFx)
                {
                    // Breaking here leaves the switch with no effect when this character and the
                    // local player are in different places.
                    if (StageScript.Instance.LocalPlayer.IsInHouse != player.IsInHouse || 
                        StageScript.Instance.LocalPlayer.House != player.House)
                    {
                        break;
                    }

                    if (DecoEmoteSwitchFX != null)
                    {
                        Instantiate(DecoEmoteSwitchFX, player.transform.position, Quaternion.identity);
                    }
                    playClipGroup(DecoEmoteSwitchSound);

                    if (!player.IsRemote && DecoEmoteSwitchVibration != null)
                    {
                        StartVibrationEffect(DecoEmoteSwitchVibration);
                    }
                    break;
                }
                break;

            case PlayerScript.PlayerState.JumpingFence:
                playClipGroup(JumpFenceSound);

                if (!player.IsRemote && JumpVibration != null)
                {
                    StartVibrationEffect(JumpVibration);
                }
                break;
        }
    }

    /// <summary>
    /// The prefabs are parented to this character so they follow it. UsingVehicle already holds the
    /// new state, so true means mounting and false means dismounting. If the appear prefab is
    /// missing while mounting, the else branch also fails because UsingVehicle is true, so nothing
    /// plays.
    /// </summary>
    private void Player_OnVehicleStateChanged(PlayerScript player)
    {
        if (!isCloseToLocalPlayer(player.transform.position))
        {
            return;
        }

        if (VehicleAppearFXPrefab != null && player.UsingVehicle)
        {
            Instantiate(VehicleAppearFXPrefab, transform);

            if (!player.IsRemote && VehicleAppearVibration != null)
            {
                StartVibrationEffect(VehicleAppearVibration);
            }
        }
        else if (!player.UsingVehicle && VehicleDisappearFXPrefab != null)
        {
            Instantiate(VehicleDisappearFXPrefab, transform);

            if (!player.IsRemote && VehicleDisappearVibration != null)
            {
                StartVibrationEffect(VehicleDisappearVibration);
            }
        }
    }

    /// <summary>
    /// Sets isBigBuilding and the inclusive tile bounds that playTileFX loops over. It leaves
    /// isBigBuilding false when the work item is a farm item that is not a building, or a house
    /// item that is not furniture. Otherwise it reads only the first farm tile and the first house
    /// tile. A footprint larger than one tile on either axis, such as 2x1, fills the bounds from
    /// the top-left tile and the rotation.
    /// </summary>
    private void updateBigBuildingTiles()
    {
        isBigBuilding = false;

        switch (player.WorkState.WorkSite)
        {
            case PlayerScript.WorkStateInfo.WorkSites.Farm:
                if (player.WorkState.WorkItemDefinition != null && !(player.WorkState.WorkItemDefinition is BaseBuildingDefinition))
                {
                    return;
                }
                break;

            case PlayerScript.WorkStateInfo.WorkSites.House:
                if (player.WorkState.WorkHouseItemDefinition != null && !(player.WorkState.WorkHouseItemDefinition is HouseFurnitureDefinition))
                {
                    return;
                }
                break;
        }

        var farmTiles = player.WorkState.WorkTiles;

        if (farmTiles.Count > 0 && farmTiles[0].Contents != null && farmTiles[0].Contents.IsBaseBuilding)
        {
            var contents = farmTiles[0].Contents as BaseBuildingTileContents;
            var definition = contents.ShopItemDefinition as BaseBuildingDefinition;
            if (definition.Size.x > 1 || definition.Size.y > 1)
            {
                isBigBuilding = true;
                FarmData.GetBuildingBounds(definition, contents.BaseBuilding.TopLeftTile, contents.BaseBuilding.Rotation, out minBuildingId, out maxBuildingId);
            }            
        }

        // The house check runs after the farm check and can also set isBigBuilding, so both sets
        // of bounds can be valid at once.
        var houseTiles = player.WorkState.HouseTiles;

        if (houseTiles.Count > 0 && houseTiles[0].ContentsAny != null)
        {
            var contents = houseTiles[0].ContentsAny;
            var furnitureDefinition = contents.Definition;
            if (furnitureDefinition.Size.x > 1 || furnitureDefinition.Size.y > 1)
            {
                isBigBuilding = true;
                HouseData.GetFurnitureBounds(furnitureDefinition, contents.BaseFurniture.TopLeftTile, contents.BaseFurniture.Rotation, out minFurnitureBounds, out maxFurnitureBounds);
            }            
        }
    }

    /// <summary>
    /// Inclusive bounds from the latest updateBigBuildingTiles call; they are meaningful only while
    /// isBigBuilding is true.
    /// </summary>
    private FarmTileId minBuildingId;
    private FarmTileId maxBuildingId; 

    private Int2 minFurnitureBounds;
    private Int2 maxFurnitureBounds;

    private bool isBigBuilding;

    /// <summary>
    /// House work is shown only if some local player is inside that same house. Farm work has no
    /// such check. The effect is then scheduled only when the worker is within range.
    /// </summary>
    private void Player_OnStartWork(PlayerScript player)
    {
        if (!BaseStageScript.HasInstance || player == null)
        {
            return;
        }

        // For house, only show if it's for the house we are currently in.
        if (player.WorkState.WorkSite == PlayerScript.WorkStateInfo.WorkSites.House)
        {
            bool isInHouse = false;
            for (int i = 0; i < StageScript.Instance.LocalPlayers.Count && !isInHouse; ++i)
            {
                LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayers[i];
                if (localPlayer.IsInHouse && localPlayer.House == player.House)
                {
                    isInHouse = true;
                }
            }

            if (!isInHouse)
            {
                return;
            }
        }

        CharacterAnimator.InteractionAnimation anim = CharacterAnimator.GetInteractionAnimation(player);

        float animationSpeed = 0.0f;
        // Only the delay until the animation's trigger point is used; the speed output is ignored.
        float animDelay = CharacterAnimator.GetInteractionTime(anim, out animationSpeed);
        
        // Bounds are captured when the work starts; playTileFX refreshes them again for Place work
        // when it runs.
        updateBigBuildingTiles();

        // Optimize the effects that are too far away from the 
        // local player to ever matter. Avoid doing any particle effects on those.
        if (isCloseToLocalPlayer(player.transform.position))
        {
            StartCoroutine(DelayedAnimFX(anim, animDelay, player.WorkState.WorkItemDefinition));
        }
    }

    /// <summary>
    /// The effect is parented to the character. When UsePlayerScale is off, the inverse of the x
    /// scale cancels the parent's scale and the offset is divided to match. For example, scale 2
    /// gives invScale 0.5, so an offset of (0, 1, 0) becomes local (0, 0.5, 0), which is still 1
    /// unit in world space. Only x is read, so this assumes uniform scale.
    /// </summary>
    private void playPlayerFX(WorkEffectDefinition def)
    {
        if (def.FxPrefab != null)
        {
            var fx = GameObject.Instantiate(def.FxPrefab, transform) as GameObject;
            if (!def.UsePlayerScale)
            {
                float invScale = 1.0f / transform.localScale.x;
                fx.transform.localScale = new Vector3(invScale, invScale, invScale);
                fx.transform.localPosition = def.Offset * invScale;
            }
            else
            {
                fx.transform.localPosition = def.Offset;
            }
        }

        if (def.Sound != null && def.Sound.HasClips)
        {
            if (def.OverrideMixerGroup != null)
            {
                _audio.outputAudioMixerGroup = def.OverrideMixerGroup;
            }
            else
            {
                _audio.outputAudioMixerGroup = MixerGroup;
            }

            def.Sound.Play(_audio, 1f, 1f);
        }

        // Only the locally controlled character drives the gamepad.
        if (!player.IsRemote && def.Vibration != null)
        {
            StartVibrationEffect(def.Vibration);
        }
    }

    /// <summary>
    /// Holds the running vibration. While it is non-null, Update skips vehicle rumble.
    /// PerformVibrationEffect clears it when it finishes.
    /// </summary>
    private IEnumerator vibrationCoroutine;
    /// <summary>
    /// A running effect is stopped before the checks, so a new request always cancels the old one,
    /// even when the new one is then skipped.
    /// </summary>
    private void StartVibrationEffect(VibrationEffectDefinition def)
    {
        if (vibrationCoroutine != null)
        {
            StopCoroutine(vibrationCoroutine);
        }
        
        if (!Gamepad.VibrationEnabled)
        {
            return;
        }

        // With an assigned index, None blocks vibration. Without one, vibration waits until some
        // player index has a gamepad.
        if (vibrationGamepadIndex != null)
        {
            // Attached gamepad index but as "none", so do not vibrate whatsoever.
            if (vibrationGamepadIndex == GamepadIndex.None)
            {
                return;
            }
        }
        else // Apparently not in use yet so wait until one connects
        if (!InputManager.PlayerIndicesHasGamepad)
        {
            return;
        }

        vibrationCoroutine = PerformVibrationEffect(def);
        StartCoroutine(vibrationCoroutine);
    }

    /// <summary>
    /// Samples the curve every frame at elapsed / Length using real time, so time scale and pauses
    /// do not stretch it. For example, with Length 0.5, LeftVibration 0.8 and a curve value of 0.5
    /// at t = 0.25, the left motor gets 0.4. Each call lasts 0.1 s, which keeps the motor running
    /// between frames. If Length is 0 or less, the loop is skipped and only the final zero is sent.
    /// </summary>
    private IEnumerator PerformVibrationEffect(VibrationEffectDefinition def)
    {
        float startTime = Time.realtimeSinceStartup;
        int l = def.VibrationCurve.length;

        float t = 0;
        while (t < def.Length)
        {
            float curveValue = def.VibrationCurve.Evaluate(t / def.Length);

            Vibrate(def.LeftVibration * curveValue, def.RightVibration * curveValue, 0.1f);
            yield return null;
            t = Time.realtimeSinceStartup - startTime;
        }

        Vibrate(0.0f, 0.0f, 0.1f);
        vibrationCoroutine = null;
    }

    /// <summary>
    /// An assigned pad is vibrated unless it is None. Without an assignment, every gamepad in
    /// PlayerIndices is vibrated.
    /// </summary>
    private void Vibrate(float leftVal, float rightVal, float time)
    {        
        if (vibrationGamepadIndex != null)
        {
            if (vibrationGamepadIndex != GamepadIndex.None)
            {
                Gamepad.Instance(vibrationGamepadIndex.Value)
                .vibrateFor(leftVal, rightVal, time);
            }
        }
        else
        {
            Gamepad.VibrateFor(InputManager.PlayerIndices,
                leftVal, rightVal, time);
        }
    }

    /// <summary>
    /// Spawns TileFxPrefab on each house work tile and then on each farm work tile. When
    /// isBigBuilding is true, every listed tile spawns one copy per tile in the whole bounds
    /// rectangle instead of one at itself. House positions are offset by the house's slot, and slot
    /// is 0 when the character is outdoors.
    /// </summary>
    private void playTileFX(WorkEffectDefinition def)
    {
        if (def.TileFxPrefab == null)
        {
            return;
        }

        if (player == null)
        {
            return;
        }

        if (player.WorkState.WorkType == WorkType.Place)
        {
            updateBigBuildingTiles();
        }

        int slot = 0;
        if (player.IsInHouse)
        {
            slot = StageScript.Instance.GetHouseSlot(player.House);
        }

        foreach (var tile in player.WorkState.HouseTiles)
        {
            if (isBigBuilding)
            {
                for (int x = minFurnitureBounds.x; x <= maxFurnitureBounds.x; ++x)
                {
                    for (int y = minFurnitureBounds.y; y <= maxFurnitureBounds.y; ++y)
                    {
                        var pos = GameGlobals.House_BaseChunkPosition(slot) + GameGlobals.House_GetTilePosition(new Int2(x, y));
                        int rotation = player.WorkState.WorkRotation;
                        // House effects face 180 + 90 * rotation degrees about Y; rotation 1 gives
                        // 270.
                        GameObject.Instantiate(def.TileFxPrefab, pos, Quaternion.AngleAxis(180f + 90f * rotation, Vector3.up));
                    }
                }
            }
            else
            {
                int rotation = player.WorkState.WorkRotation;
                GameObject.Instantiate(def.TileFxPrefab, tile.WorldPosition(slot), Quaternion.AngleAxis(180f + 90f * rotation, Vector3.up));
            }
        }

        foreach (var tile in player.WorkState.WorkTiles)
        {
            if (isBigBuilding)
            {
                for (int x = minBuildingId._TileX; x <= maxBuildingId._TileX; ++x)
                {
                    for (int y = minBuildingId._TileY; y <= maxBuildingId._TileY; ++y)
                    {
                        var id = new FarmTileId(new Int2(x, y));
                        var pos = GameGlobals.GetTilePosition(id, tile.FloorHeight);
                        // Big farm buildings use the same 180-degree base as house tiles, while
                        // single farm tiles use 90 * rotation without it.
                        GameObject.Instantiate(def.TileFxPrefab, pos, Quaternion.AngleAxis(180f + 90f * player.WorkState.WorkRotation, Vector3.up));
                    }
                }
            }
            else
            {
                int rotation = player.WorkState.WorkRotation;
                // Special case here for fences: decode the rotation from the border flip value.
                if (player.WorkState.WorkItemDefinition is FenceDefinition)
                {
                    bool tmpFlip;
                    // For fences, WorkRotation holds a border-flip encoding, so the real rotation
                    // is decoded from it and the flip flag is discarded.
                    rotation = (int)BorderHelper.DecodeBorderFlip(player.WorkState.WorkRotation, out tmpFlip);
                }
                GameObject.Instantiate(def.TileFxPrefab, tile.WorldPosition, Quaternion.AngleAxis(90f * rotation, Vector3.up));
            }
        }
    }

    /// <summary>
    /// Maps the animation to a WorkEffectDefinition. Build picks the fence or the general effect by
    /// shop category. RefillGas and BuySellResources use the furniture effect indoors unless the
    /// work is a harvest. Recipe animations take the stage of the tool's current recipe that
    /// matches its completed steps. Unmatched animations play nothing.
    /// </summary>
    private IEnumerator DelayedAnimFX(CharacterAnimator.InteractionAnimation anim, float delay, FarmItemDefinition def = null)
    {
        WorkEffectDefinition fxDefinition = null;

        switch (anim)
        {
            case CharacterAnimator.InteractionAnimation.Plow:
                fxDefinition = PlowFX;
                break;

            case CharacterAnimator.InteractionAnimation.Plant:
                fxDefinition = PlantFX;
                break;

            case CharacterAnimator.InteractionAnimation.Build:
                {
                    if (player.WorkState.WorkItemDefinition != null && player.WorkState.WorkItemDefinition.Category == ShopItemType.Fence)
                    {
                        fxDefinition = BuildFenceFX;
                    }
                    else
                    {
                        fxDefinition = BuildFX;
                    }
                }

                break;

            case CharacterAnimator.InteractionAnimation.FeedAnimal:
                fxDefinition = FeedFX;
                break;

            case CharacterAnimator.InteractionAnimation.HarvestFish:
                fxDefinition = FishFX;
                break;

            case CharacterAnimator.InteractionAnimation.HarvestCrop:
                fxDefinition = HarvestCropFX;
                break;

            case CharacterAnimator.InteractionAnimation.HarvestTree:
                fxDefinition = HarvestTreeFX;
                break;

            case CharacterAnimator.InteractionAnimation.Water:
                fxDefinition = WaterFX;
                break;

            case CharacterAnimator.InteractionAnimation.RefillGas:
            case CharacterAnimator.InteractionAnimation.BuySellResources:
                {
                    if (player.IsInHouse && player.WorkState.WorkType != WorkType.Harvest)
                    {
                        fxDefinition = BuildFurnitureFX;
                    }
                    else
                    {
                        fxDefinition = ResourcesFX;
                    }
                }

                break;

            case CharacterAnimator.InteractionAnimation.VehicleInteract:
                fxDefinition = VehicleInteractFX;
                break;

            case CharacterAnimator.InteractionAnimation.VehicleWater:
                fxDefinition = VehicleWaterFX;
                break;

            case CharacterAnimator.InteractionAnimation.Recipe_Cook:
            case CharacterAnimator.InteractionAnimation.Recipe_Song:
            case CharacterAnimator.InteractionAnimation.Recipe_Paint:
                if (player.WorkState.HouseTiles.Count > 0)
                {
                    HouseTileContents contents = player.WorkState.HouseTiles[0].ContentsMid;
                    if (contents != null && contents.Category == HouseTileContentsType.Tool)
                    {
                        HouseToolTileContents tool = contents as HouseToolTileContents;
                        RecipeResourceDefinition resourceDef = ShopManager.GetResources(tool.Tool.CurrentRecipe);
                        if (resourceDef.WorkEffectStages != null && resourceDef.WorkEffectStages.Length > 0)
                        {
                            // The step count is clamped to the last stage. For example, with 3
                            // stages and 5 completed steps, index 2 is used.
                            fxDefinition = resourceDef.WorkEffectStages[Mathf.Clamp((int)tool.Tool.CompletedSteps, 0, resourceDef.WorkEffectStages.Length - 1)];
                        }
                    }
                }
                break;
        }
        
        // Play all the things that are supposed to play on start.
        if (fxDefinition != null)
        {
            // Parts not flagged for the trigger play at the start of the animation. Flagged parts
            // wait the trigger delay below, after footsteps are reset.
            if (!fxDefinition.PlayOnTrigger)
            {
                playPlayerFX(fxDefinition);
            }

            if (!fxDefinition.TilePlayOnTrigger)
            {
                playTileFX(fxDefinition);
            }

            if (fxDefinition.AnyPlayOnTrigger)
            {            
                if (delay > 0)
                {
                    yield return new WaitForSeconds(delay);
                }

                if (footsteps != null)
                {
                    footsteps.Reset();
                }

                // If either one play on trigger, play the one set to play on trigger
                if (fxDefinition.PlayOnTrigger)
                {
                    playPlayerFX(fxDefinition);
                }

                if (fxDefinition.TilePlayOnTrigger)
                {
                    playTileFX(fxDefinition);
                }
            }
        }
    }

    private void Update()
    {
        // Do vehicle idle vibrations - if a vibration effect isn't already running
        if (player != null && !player.IsRemote && player.UsingVehicle && vibrationCoroutine == null)
        {
            // Above 0.1 speed the moving intensity is used, otherwise the idle one. For example,
            // left 0.5 × moving 0.6 gives 0.3, re-sent every frame as a 0.1 s pulse.
            float percent = player.Controller.Speed > 0.1f ? Vibration_VehicleMoving_Value : Vibration_VehicleIdle_Value;
            Vibrate(Vibration_LeftVibration * percent, Vibration_RightVibration * percent, 0.1f);
        }
    }
}
