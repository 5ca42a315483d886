/*
 * Drives the locally controlled player. When the player is idle, each frame Update reads input,
 * refreshes the farm or house tile under the player, and sends at most one button press to its
 * handler: shop, quest log, teleport, vehicle, recycle, move or pause. It then evaluates the
 * contextual action, which records in availableAction what interacting would do and, when asked,
 * starts work, opens a dialog or switches vehicle. Work is timed: StartWorking or
 * StartWorkingHouse fills workState, and Update later calls PerformWork and then EndWork. Move and
 * mass-recycle targets are gathered in moveItems. When online, actions are also sent through
 * NetworkLogic, and for work the send replaces the local data call.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UI;
using UnityEngine;
using Logic.Farm.Contents;
using Logic.Farm.Buildings;
using Logic.Farm;
using Logic.Farm.House.Furniture;
using Logic.Farm.House.Contents;
using Logic.Farm.House;
using static Logic.Farm.Pond;

public class LocalPlayerScript : PlayerScript
{
    /// <summary>
    /// Backing field for ControlState. Assign it through the property so that OnControlStateChanged
    /// fires; the move and recycle pickers only read it directly.
    /// </summary>
    private ControlStates controlState;
    /// <summary>
    /// Filled as an out argument on every contextual evaluation, including the one Update runs each
    /// idle frame, so it always describes the last evaluation rather than a confirmed action.
    /// </summary>
    private PlayerAvailableAction availableAction;
    /// <summary>
    /// Created or found in Awake; its Input object is cached in input and read every frame, so the
    /// component must exist before the first Update.
    /// </summary>
    private FWFThirdPersonInput fwfThirdPersonInput;
    protected CharacterInput input;

    // Farm logic
    private FarmTileId currentTileId = FarmTileId.Zero;
    /// <summary>
    /// Farm tile under the player's feet. It is null inside the house or outside every chunk, and
    /// it is written through CurrentTile so that speed and listeners follow changes.
    /// </summary>
    private Logic.Farm.FarmTile currentTile;
    private Logic.Farm.FarmChunk currentChunk;
    /// <summary>
    /// Unlike the farm tile id, this comes from HousePlacementPosition, a point slightly ahead of
    /// the player, so house actions target the tile being faced.
    /// </summary>
    private Int2 currentHouseTileId = Int2.Zero;
    private Logic.Farm.House.HouseTile currentHouseTile;
    /// <summary>
    /// Set by ChangeSelectedItem; a non-null value puts ControlState into Planting and the farm
    /// Planting branch of the contextual action reads its Category.
    /// </summary>
    private FarmItemDefinition selectedShopItem;
    /// <summary>
    /// House counterpart of selectedShopItem, set by ChangeHouseSelectedItem and read by the house
    /// Planting branch.
    /// </summary>
    private HouseItemDefinition selectedHouseShopItem;
    /// <summary>
    /// While true, Update skips idle input and gesture handling and disables controller input. Only
    /// Busy sets it and only Resume clears it.
    /// </summary>
    private bool isBusy;
    /// <summary>
    /// Keeps the last value passed to Busy even after Resume, so read it together with isBusy.
    /// </summary>
    private BusyStates busyState;
    /// <summary>
    /// Records that a recycle press started, so a later recycle can tell a long hold from a tap. It
    /// is cleared each time the recycle branch runs.
    /// </summary>
    private bool recyclePressed;
    /// <summary>
    /// Real time (unscaled) of the last recycle press, compared against the 0.4 s hold threshold in
    /// Update.
    /// </summary>
    private float recyclePressedTime;

    // Fence jump
    private float walkDistance;
    /// <summary>
    /// Tiles the next farm work applies to. UpdateFarmTiles rebuilds it whenever tiles are
    /// refreshed, and the StartMoving overloads reuse it to hold a [from, to] pair, so its contents
    /// are only valid until the next refresh.
    /// </summary>
    private List<Logic.Farm.FarmTile> workableTiles = new ();
    /// <summary>
    /// Set by SwitchVehicle(true). When the vehicle is left, EndedVehicleSwitch replays the
    /// interaction the vehicle had blocked.
    /// </summary>
    private bool performContextualActionAfterVehicleSwitch;

    // Navigation state
    private float lastFailedAction;

    // Move logic
    private int extraRotation;

    // Move or delete logic
    List<MoveItemData> moveItems = new();

    // Multiple Player logic
    private int houseSlot;

    // ================ PROPERTIES ================
    public override bool IsRemote => false;

    /// <summary>
    /// Raised only when ControlState actually changes value, not on every assignment.
    /// </summary>
    public event Action<ControlStates> OnControlStateChanged;
    public event Action<FarmItemDefinition> OnSelectedShopItemChanged;
    public event Action<HouseItemDefinition> OnSelectedHouseShopItemChanged;
    /// <summary>
    /// Raised with the item and a recycle flag when the first item enters an empty moveItems list,
    /// and again from EndWork with the next item while moving.
    /// </summary>
    public event Action<MoveItemData, bool> OnStartMovingOrDeletingItem;
    public event Action OnAddMovingItem;
    public event Action OnEndMovingItems;
    /// <summary>
    /// Raised only for failures that pass the 0.6 s throttle in FailedAction.
    /// </summary>
    public event Action<FailedActionReason> OnFailedAction;
    public event Action<Logic.Farm.FarmTile> OnCurrentTileChanged;
    public event Action<Logic.Farm.House.HouseTile> OnCurrentHouseTileChanged;
    /// <summary>
    /// Busy always raises this, even when the player is already busy; Resume raises it only when
    /// the player was busy.
    /// </summary>
    public event Action<bool, BusyStates> OnBusyStateChanged;
    /// <summary>
    /// Raised only when a decoration's Interact returns true, on the farm or in the house.
    /// </summary>
    public event Action<IGestureLocation> OnDecorationInteract;
    public event Action OnGuestbookSigned;

    /// <summary>
    /// Leaving the vehicle is always allowed outside the house; entering needs Fuel above 1. For
    /// example, Fuel 1 refuses, matching EndWork's automatic exit at Fuel &lt;= 1.
    /// </summary>
    public bool CanSwitchVehicle => !IsInHouse && (UsingVehicle || Fuel > 1);
    public ControlStates ControlState
    {
        get => controlState;
        // Setting the same value is a no-op, so listeners are never told of a state they already
        // have.
        protected set
        {
            var changed = controlState != value;
            if (changed)
            {
                controlState = value;
                OnControlStateChanged?.Invoke(controlState);
            }
        }
    }

    /// <summary>
    /// Both picking modes share moveItems and its event subscriptions, so most cleanup tests this
    /// rather than a single state.
    /// </summary>
    private bool IsMovingOrDeleting => ControlState == ControlStates.Moving || ControlState == ControlStates.MassRecycle;

    public PlayerAvailableAction AvailableAction => availableAction;

    /// <summary>
    /// Null when the assigned selection is not a LocalPlayerSelection.
    /// </summary>
    public LocalPlayerSelection PlayerSelection => selection as LocalPlayerSelection;

    public List<Logic.Farm.FarmTile> WorkableTiles => workableTiles;

    public CharacterInput Input => input;

    // ================ MONOBEHAVIORS ================

    protected override void Awake()
    {
        base.Awake();
        // Adds the input component if the GameObject lacks one, so input is never left unassigned
        // after Awake.
        fwfThirdPersonInput = SceneUtils.AddMissingComponent<FWFThirdPersonInput>(gameObject);
        input = fwfThirdPersonInput.Input;
    }

    protected void Start()
    {
        // Seeds previousPosition so that the first frame's walk distance counts only movement
        // since Start.
        previousPosition = transform.position;
    }

    public override void SetSelection(PlayerSelection selection)
    {
        base.SetSelection(selection);

        // A gamepad index is forwarded only when the selection is local and carries one; otherwise
        // the input component keeps its current index.
        LocalPlayerSelection localPlayer = selection as LocalPlayerSelection;
        if (localPlayer != null && localPlayer.GamepadIndex != null)
        {
            fwfThirdPersonInput.SetGamepadIndex(localPlayer.GamepadIndex);
        }
    }

    // ================ FARM LOGIC ================

    public FarmTileId CurrentTileId => currentTileId;

    /// <summary>
    /// Facing plus the extra rotations from the move button, wrapped to 0..3. For example,
    /// OrientationRotation 3 with extraRotation 2 gives 5 % 4 = 1.
    /// </summary>
    public int PlacementRotation => (OrientationRotation + extraRotation) % 4;

    /// <summary>
    /// Uses only the extra rotations, ignoring which way the player faces.
    /// </summary>
    public int AppliancePlacementRotation => extraRotation % 4;

    /// <summary>
    /// An odd number of extra rotations flips a fence: 1 or 3 presses flip it, 0 or 2 do not.
    /// </summary>
    public bool PlacementFenceFlip => (extraRotation % 2) == 1;

    public Logic.Farm.FarmTile CurrentTile
    {
        get => currentTile;
        protected set
        {
            // The field is always assigned, but speed is recomputed and listeners are told only
            // when the reference differs.
            var changed = currentTile != value;
            currentTile = value;
            if (changed)
            {
                updateCharacterControllerParameters();
                OnCurrentTileChanged?.Invoke(currentTile);
            }
        }
    }
    public Logic.Farm.FarmChunk CurrentChunk => currentChunk;

    public Int2 CurrentHouseTileId => currentHouseTileId;

    public Logic.Farm.House.HouseTile CurrentHouseTile
    {
        get => currentHouseTile;
        protected set
        {
            // Unlike CurrentTile, a change here does not touch controller speed.
            var changed = currentHouseTile != value;
            currentHouseTile = value;
            if (changed)
            {
                OnCurrentHouseTileChanged?.Invoke(currentHouseTile);
            }
        }
    }

    /// <summary>
    /// Items are handled oldest first, so index 0 is the next one placed. The result is null when
    /// the list is empty.
    /// </summary>
    public MoveItemData? GetNextMoveItem()
    {
        if (moveItems.Count > 0)
        {
            return moveItems[0];
        }
        return null;
    }

    public List<MoveItemData> MoveItems => moveItems;

    public FarmItemDefinition SelectedShopItem => selectedShopItem;

    public HouseItemDefinition SelectedHouseShopItem => selectedHouseShopItem;

    public bool IsBusy => isBusy;

    public BusyStates BusyState => busyState;

    /// <summary>
    /// Records the state before raising the event so that handlers reading BusyState see the new
    /// value.
    /// </summary>
    public void Busy(BusyStates busyState)
    {
        this.busyState = busyState;
        isBusy = true;
        OnBusyStateChanged?.Invoke(isBusy, busyState);
    }

    public void Resume()
    {
        if (IsBusy)
        {
            isBusy = false;
            OnBusyStateChanged?.Invoke(isBusy, busyState);
        }
    }

    /// <summary>
    /// Ends any move or mass recycle first, which unsubscribes every tracked item before the state
    /// changes. A non-null definition enters Planting with the extra rotation reset to 0; null
    /// returns to Default.
    /// </summary>
    public void ChangeSelectedItem(FarmItemDefinition def, bool resume = false)
    {
        selectedShopItem = def;

        if (resume)
        {
            // Only callers that pass resume ask the stage to resume; the Cancel path in Update
            // passes false.
            StageScript.Instance.Resume();
        }

        if (IsMovingOrDeleting)
        {
            EndMoveOrRecycle();
        }

        if (def != null)
        {
            ControlState = ControlStates.Planting;
            extraRotation = 0;
        }
        else
        {
            ControlState = ControlStates.Default;
        }

        OnSelectedShopItemChanged?.Invoke(selectedShopItem);
    }

    /// <summary>
    /// Unlike the farm version, this always asks the stage to resume before changing state.
    /// </summary>
    public void ChangeHouseSelectedItem(HouseItemDefinition def)
    {
        selectedHouseShopItem = def;

        StageScript.Instance.Resume();

        if (IsMovingOrDeleting)
        {
            EndMoveOrRecycle();
        }

        if (def != null)
        {
            ControlState = ControlStates.Planting;
            extraRotation = 0;
        }
        else
        {
            ControlState = ControlStates.Default;
        }

        OnSelectedHouseShopItemChanged?.Invoke(selectedHouseShopItem);
    }

    /// <summary>
    /// Nothing happens unless FarmData allows abandoning. Online, the quest goes to the network as
    /// quest.Length; offline, FarmData abandons it directly.
    /// </summary>
    public void AbandonQuest(Quest quest)
    {
        if (StageScript.Instance.FarmData.CanAbandonQuest(this, out FailedActionReason _))
        {
            if (StageScript.Instance.IsOnline)
            {
                StageScript.Instance.NetworkLogic.SendAbandonQuest(this, quest.Length);
            }
            else
            {
                StageScript.Instance.FarmData.AbandonQuest(quest);
            }
        }
    }

    /// <summary>
    /// Unpinning is gated by the same CanPinQuests check that pinning uses.
    /// </summary>
    public void DoUnpinQuest()
    {
        if (StageScript.Instance.FarmData.CanPinQuests(this, out FailedActionReason _))
        {
            if (StageScript.Instance.IsOnline)
            {
                StageScript.Instance.NetworkLogic.SendUnpinQuest(this);
            }
            else
            {
                StageScript.Instance.FarmData.UnpinQuest();
            }
        }
    }

    /// <summary>
    /// Online, the quest is sent as quest.Length; offline, FarmData pins the object.
    /// </summary>
    public void PinQuest(Quest quest)
    {
        if (StageScript.Instance.FarmData.CanPinQuests(this, out FailedActionReason _))
        {
            if (StageScript.Instance.IsOnline)
            {
                StageScript.Instance.NetworkLogic.SendPinQuest(this, quest.Length);
            }
            else
            {
                StageScript.Instance.FarmData.PinQuest(quest);
            }
        }
    }

    /// <summary>
    /// Runs the per-state logic first, then sets controller input, adds walk distance and calls the
    /// base Update. The order matters because the state handlers can change State or isBusy within
    /// the same frame.
    /// </summary>
    protected override void Update()
    {
        switch (State)
        {
            case PlayerState.Idle:
            {
                // A busy player (shop, dialog or pause open) gets no idle input, tile refresh or
                // contextual evaluation.
                if (isBusy)
                {
                    break;
                }

                // Update current tile we are standing on
                UpdateTiles();

                // Context action state
                bool contextualAction = false;
                // pressed, held and released are tracked separately: pressed and held let the
                // contextual action perform work, released opens shops and dialogs, and only
                // pressed reports failures.
                bool contextualActionStatus = false;
                bool contextualActionReleased = false;

                // Some actions are buggy when performed on UpdateTiles, this flag let us know if the recycle button was pressed
                if (input.RecyclePress)
                {
                    // The press time is recorded on every frame, even when another button wins the
                    // else-if chain below.
                    recyclePressed = true;
                    recyclePressedTime = Time.realtimeSinceStartup;
                }

                // ========== KEYBOARD INPUT ===========
                // Interact with the player's current tile always go through the contextual action
                if (input.Interact)
                {
                    // The chain below handles at most one button per frame, in the order written,
                    // so Interact shadows every button after it.
                    contextualAction = true;
                }
                else if (input.InteractStatus)
                {
                    contextualActionStatus = true;
                }

                else if (input.Cancel)
                {
                    // In Planting, Cancel drops the selection without resuming the stage; in move
                    // or recycle mode, it pops only the most recently added item.
                    if (ControlState == ControlStates.Planting)
                    {
                        ChangeSelectedItem(null, resume: false);
                    }
                    else if (IsMovingOrDeleting)
                    {
                        CancelMoveOrRecycle();
                    }
                }

                // Shops
                else if (input.Shop)
                {
                    // Inside the house the furniture shop opens; outside, the farm shop opens on
                    // its default category.
                    if (IsInHouse)
                    {
                        ShopHouse();
                    }
                    else
                    {
                        Shop(false);
                    }
                }

                // QuestLog
                else if (input.QuestLog)
                {
                    QuestLog();
                }

                // Teleport
                else if (input.Map)
                {
                    if (!IsInHouse)
                    {
                        // The map key is ignored inside the house.
                        ShowTeleportDialog();
                    }
                }

                // Vehicle mode
                else if (input.Vehicle)
                {
                    if (!IsInHouse)
                    {
                        if (CanSwitchVehicle)
                        {
                            // Refused switches are reported as an empty fuel tank whatever the
                            // cause; CanSwitchVehicle already excludes the house case.
                            SwitchVehicle();
                        }
                        else
                        {
                            FailedAction(FailedActionReason.FuelTankIsEmpty);
                        }
                    }
                }

                // Recycle
                else if (input.Recycle)
                {

                    // Outside mass recycle, a recycle reported more than 0.4 s after a recorded
                    // press starts mass selection. For example, a press at 10.0 with the recycle
                    // reported at 10.5 gives 0.5 > 0.4, so the tile is added; at 10.2 the single
                    // Recycle path runs instead.
                    if (ControlState != ControlStates.MassRecycle)
                    {
                        if (ControlState != ControlStates.Moving && recyclePressed && Time.realtimeSinceStartup - recyclePressedTime > 0.4f)
                        {
                            if (!IsInHouse && currentTile != null)
                            {
                                AddToMoveItemData(true);
                            }
                            else if (IsInHouse && currentHouseTile != null)
                            {
                                AddToMoveItemDataHouse(true);
                            }
                        }
                        // Recycle bug happens when recycle contextual action is performed on the same frame the UpdateTiles is called
                        else if (!IsInHouse && currentTile != null)
                        {
                            Recycle();
                        }
                        else if (IsInHouse && currentHouseTile != null)
                        {
                            RecycleHouse();
                        }
                    }
                    else if (!IsInHouse && currentTile != null)
                    {
                        AddToMoveItemData(true);
                    }
                    else if (IsInHouse && currentHouseTile != null)
                    {
                        AddToMoveItemDataHouse(true);
                    }

                    // Cleared after every recycle so that the next hold is measured from a fresh
                    // press.
                    recyclePressed = false;
                }

                // Move content
                else if (input.MoveContent)
                {
                    // Move is ignored during mass recycle so that the two picking modes are not
                    // mixed by this button.
                    if (ControlState != ControlStates.MassRecycle)
                    {
                        if (!IsInHouse && currentTile != null)
                        {
                            MoveItem();
                        }
                        else if (IsInHouse && currentHouseTile != null)
                        {
                            MoveItemHouse();
                        }
                    }
                }

                else if (input.Pause)
                {
                    Pause();
                }

                else
                {
                    // ================ END ===============

                    var gesture = default(GestureIndex);
                    // Gestures are only offered on foot. InteractReleased is read only when no
                    // earlier button and no gesture fired this frame.
                    if (!UsingVehicle && input.Gesture(out gesture))
                    {
                        StartGesture(gesture);
                    }
                    else
                    {
                        // When this frame takes this branch, the contextual action below receives
                        // the release and can open shops or dialogs on it.
                        contextualActionReleased = input.InteractReleased;
                    }
                }

                // Contextual action
                ContextualAction(contextualAction, contextualActionStatus, contextualActionReleased);

                // --- JUMP FENCE ---
                UpdateJumpFence();
                // The contextual action and the fence jump run after the button chain on every
                // idle frame, even when a button above was handled.
                break;
            }

            // WorkGesture shares the Working timing, so recipe gestures started by
            // StartWorkingHouse also reach PerformWork and EndWork.
            case PlayerState.Working:
            case PlayerState.WorkGesture:
            {
                var startTime = workState.StartTime;

                // workPerformed keeps PerformWork to one call per work. For example, with
                // StartTime 5.0, Duration 1.2 and AnimationDuration 2.0, the work is applied on
                // the first frame after 6.2 and EndWork runs on the first frame after 7.0.
                if (Time.time > startTime + workState.Duration && !workPerformed)
                {
                    PerformWork();
                }

                if (Time.time > startTime + workState.AnimationDuration)
                {
                    EndWork();
                }
                break;
            }

            case PlayerState.Gesture:
                // A busy player stays in the gesture; stick movement, release and Cancel are
                // ignored until Resume.
                if (isBusy)
                {
                    break;
                }
                else if ((Time.time - animationStartTime > 0.3f && input.Movement.magnitude > 0.5f) // Special case for slotted locations
                    || input.InteractReleased || input.Cancel)
                {
                    // Only gestures without a middle animation loop are ended here; any other
                    // gesture is left running by this branch.
                    if (CurrentGesture.MiddleAnim.FrameCount == 0)
                    {
                        EndGesture();
                    }
                }
                else if (input.QuestLog)
                {
                    QuestLog();
                }
                else if (input.Pause)
                {
                    Pause();
                }
                break;
        }

        // Movement input is live only when idle and not busy, so work, gestures and open dialogs
        // freeze the character.
        controller.EnableInput = State == PlayerState.Idle && !isBusy;

        // Only horizontal (XZ) movement is summed, so jumps and height changes add nothing to
        // WalkDistance.
        walkDistance += GameMath._XZ(transform.position - previousPosition).magnitude;
        previousPosition = transform.position;
        base.Update();
    }

    public float WalkDistance => walkDistance;

    /// <summary>
    /// Runs only on the farm, while a chunk is known. Stick input is turned into camera-relative
    /// movement, then into a border direction.
    /// </summary>
    private void UpdateJumpFence()
    {
        if (currentChunk != null)
        {
            // Movement is taken relative to the camera, so the jump border follows screen
            // direction rather than world axes.
            var moveDirection = controller.GetMovementRelativeToCamera(input.Movement);
            var optionalBorder = BorderHelper.GetDirection(GameMath._XZ(moveDirection));

            // No border is returned for input that maps to no direction, so standing still never
            // jumps.
            if (optionalBorder != null)
            {
                var border = optionalBorder.Value;
                var centralTilePos = currentChunk.GetPosInCell(transform.position, out _);
                // The position inside the cell must be valid for that border, so the jump only
                // triggers near the matching edge of the tile.
                if (BorderHelper.IsValidFenceJumpDirection(border, centralTilePos))
                {
                    FarmFence fence = StageScript.Instance.FarmData.GetFence(currentTileId, border);
                    // Holding move or recycle suppresses the jump, so the player can target a
                    // fence without jumping over it.
                    if (fence != null && fence.Definition.AllowJump && !input.MoveContentStatus && !input.RecycleStatus)
                    {
                        StartJumpFence(fence, border);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The network message is sent before the base call, and the same pattern holds for the other
    /// overrides below.
    /// </summary>
    public override void StartGesture(GestureIndex gesture)
    {
        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendStartGesture(this, gesture);
        }

        base.StartGesture(gesture);
    }
    /// <summary>
    /// slot and isWork are forwarded unchanged so that remote peers play the same location gesture.
    /// </summary>
    public override void StartLocationGesture(IGestureLocation d, int slot, bool isWork = false)
    {
        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendStartLocationGesture(this, d, slot, isWork);
        }

        base.StartLocationGesture(d, slot, isWork);
    }
    public override void EndGesture()
    {
        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendEndGesture(this);
        }

        base.EndGesture();
    }
    /// <summary>
    /// Both the fence and the border are sent, so peers can replay the same jump.
    /// </summary>
    public override void StartJumpFence(FarmFence fence, Border direction)
    {
        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendJumpFence(this, fence, direction);
        }

        base.StartJumpFence(fence, direction);
    }

    /// <summary>
    /// Only toggles the vehicle flag; the switch itself completes later and ends in
    /// EndedVehicleSwitch. A true argument queues the interaction to repeat once the player is on
    /// foot.
    /// </summary>
    private void SwitchVehicle(bool contextualActionAfter = false)
    {
        UsingVehicle = !UsingVehicle;
        performContextualActionAfterVehicleSwitch = contextualActionAfter;
    }

    /// <summary>
    /// Many contextual branches call SwitchVehicle(true) when an action needs the player on foot.
    /// This replays that action as a fresh press once the player has left the vehicle, and the flag
    /// is cleared first so it cannot repeat.
    /// </summary>
    protected override void EndedVehicleSwitch()
    {
        if (!UsingVehicle && performContextualActionAfterVehicleSwitch)
        {
            performContextualActionAfterVehicleSwitch = false;
            ContextualAction(true, false, false);
        }
    }

    /// <summary>
    /// forRecycle is passed through so that vehicle tile gathering can apply recycle-specific
    /// compatibility.
    /// </summary>
    private void UpdateTiles(bool forRecycle = false)
    {
        if (!IsInHouse)
        {
            UpdateFarmTiles(forRecycle);
        }
        else
        {
            UpdateHouseTiles(forRecycle);
        }
    }

    // Updates the tile containing the player feets position.
    private void UpdateFarmTiles(bool forRecycle)
    {
        // The chunk comes from the world position; a null chunk means the player stands outside
        // every loaded chunk.
        FarmData farmState = StageScript.Instance.FarmData;
        this.currentChunk = farmState.GetChunk(farmState.GetPosToChunk(transform.position));

        // Being on the farm means no house tile, so house listeners hear of a null tile here.
        CurrentHouseTile = null;

        // Rebuilt from scratch on every call; see workableTilesCopy in Recycle for code that needs
        // a stable list.
        workableTiles.Clear();

        // The unlocked chunks start at the center
        if (currentChunk == null)
        {
            CurrentTile = null;
        }
        else
        {
            // currentTileId is written directly, without an event, before CurrentTile fires its
            // change notification.
            currentTileId = FarmData.GetPosToTile(transform.position);
            CurrentTile = farmState.GetTile(currentTileId);
            // The tile under the feet always comes first, before any vehicle tiles are added.
            workableTiles.Add(currentTile);

            // Vehicle mode tiles
            if (UsingVehicle)
            {
                // The vehicle covers a size.x by size.y grid centred on the player. For size 3,
                // the offsets are -1, 0 and 1; times the 2.0 scale below, the samples are taken at
                // 2 world units to each side.
                var size = GameGlobals.VehicleToolSize;

                for (int x = 0; x < size.x; ++x)
                {
                    // Centres the grid. For an even size, such as 2, the offsets are -0.5 and 0.5,
                    // giving samples 1 unit to either side.
                    float src_x = x - (size.x - 1) * 0.5f;

                    for (int y = 0; y < size.y; ++y)
                    {
                        float src_y = y - (size.y - 1) * 0.5f;

                        // Offset the position in X and Z in 2 to pivot correctly the tile positions
                        // We use the tile width and height to decide the offset
                        FarmTileId nextTileId = FarmData.GetPosToTile(transform.position + new Vector3(src_x, 0, src_y) * 2.0f);

                        // Tiles in locked or missing chunks are skipped even when they lie inside
                        // the vehicle footprint.
                        FarmChunk otherChunk = farmState.GetChunk(nextTileId.Chunk);

                        // Locked chunk
                        if (otherChunk == null || !otherChunk.IsUnlocked)
                        {
                            continue;
                        }

                        FarmTile otherTile = farmState.GetTile(nextTileId);

                        if (otherTile == null)
                        {
                            continue;
                        }
                        else if (otherTile == currentTile)
                        {
                            // We already treated this tile
                            continue;
                        }
                        else if (!otherTile.IsVehicleCompatible(currentTile, forRecycle))
                        {
                            continue;
                        }

                        workableTiles.Add(otherTile);
                    }
                }
                
                // Each vehicle tile costs fuel, so the list is cut to the whole fuel amount. For
                // example, Fuel 4.7 with 9 tiles sorts nearest first and keeps (int)4.7 = 4; Fuel
                // below 1 truncates to 0 and empties the list.
                if (Fuel < workableTiles.Count)
                {
                    // Sort tiles so we can remove the furthest ones
                    workableTiles.Sort(SortWorkableTiles);

                    // Remove exceeding tiles
                    workableTiles.RemoveRange((int)Fuel, workableTiles.Count - (int)Fuel);
                }
            }
        }
    }

    /// <summary>
    /// In the house, the target point is 0.3 units ahead of the player, but only if a house tile
    /// exists there; otherwise it is the player's own position. Outside the house, the point ahead
    /// is always used.
    /// </summary>
    public Vector3 HousePlacementPosition
    {
        get
        {
            if (IsInHouse && house != null)
            {
                var exitPosition = transform.position + transform.forward * 0.3f;
                // houseSlot selects which instance of the house layout the position is mapped
                // into.
                Int2 tileId = HouseData.GetPosToTile(exitPosition, houseSlot);
                HouseTile tile = house.HouseData.GetTile(tileId);
                // Do not use the exit position if it is positioned outside the valid map (empty tiles)
                if (tile != null)
                {
                    return exitPosition;
                }
                else
                {
                    return transform.position;
                }
            }
            else
            {
                return transform.position + transform.forward * 0.3f;
            }
        }
    }

    /// <summary>
    /// With no house, the method returns before touching any state, so the tiles from the previous
    /// frame stay in place.
    /// </summary>
    private void UpdateHouseTiles(bool forRecycle)
    {

        if (House == null)
        {
            return;
        }

        HouseData houseState = House.HouseData;

        // Clearing the farm state means farm-only code, such as fence jumps and road speed, stops
        // reacting while indoors.
        currentChunk = null;
        CurrentTile = null;
        workableTiles.Clear();

        // Uses the point ahead of the player, so house actions target the tile being faced rather
        // than the one underfoot.
        currentHouseTileId = HouseData.GetPosToTile(HousePlacementPosition, houseSlot);

        // For house decoration, house rooms are the central starter rooms
        HouseTile ht = houseState.GetTile(currentHouseTileId);

        CurrentHouseTile = ht;
    }

    /// <summary>
    /// Runs on every change of CurrentTile. After the base call, both speeds are multiplied by 1.4
    /// on a road whose definition has SpeedUp; for example, a base speed of 5 becomes 7.
    /// </summary>
    protected override void updateCharacterControllerParameters()
    {
        base.updateCharacterControllerParameters();

        // Road speed up
        if (currentTile != null && currentTile.Contents is FarmRoad && ((FarmRoad)currentTile.Contents).Definition.SpeedUp)
        {
            controller.BaseSpeed *= 1.4f;
            controller.SprintSpeed *= 1.4f;
        }
    }

    /// <summary>
    /// Nearest first by Manhattan distance from the current tile; ties are broken by X and then by
    /// Y. For example, tiles at distance 1 with X 4 and X 6 sort as the X 4 tile first, and equal X
    /// values fall back to Y.
    /// </summary>
    private int SortWorkableTiles(Logic.Farm.FarmTile t1, Logic.Farm.FarmTile t2)
    {
        FarmTileId id1 = t1.TileId;
        FarmTileId id2 = t2.TileId;

        // First order by distance
        int ret = FarmTileId.ManhattanDistance(id1, currentTileId).CompareTo(FarmTileId.ManhattanDistance(id2, currentTileId));

        // In case of a draw, sort based on tile positions
        if (ret == 0)
        {
            ret = id1._TileX.CompareTo(id2._TileX);
        }

        if (ret == 0)
        {
            ret = id1._TileY.CompareTo(id2._TileY);
        }

        return ret;
    }

    private void Shop(bool goToPlantsCategory)
    {
        // The shop needs quest-level permission for opening the shop window, and the stage must
        // allow dialogs; either failure reason is reported.
        if (CheckPermissions(PlayerPermissions.Quests, SpecificPermissionActions.OpenShopWindow, out FailedActionReason failReason)
            && StageScript.Instance.CanOpenDialogs(this, out failReason))
        {
            // To prevent a bug where the click is performed once opened the window
            StageScript.Instance.Busy(this, BusyStates.Shop);

            // The panel opens one frame after the player is marked busy; the category is set
            // before Push so the window opens on crops.
            StartCoroutine(Coroutines.DelayOneFrame(() =>
            {
                if (goToPlantsCategory)
                {
                    FarmShopHud.SetCategory(ShopItemType.Crop);
                }
                FarmShopHud.Push(this);
            }));
        }
        else
        {
            FailedAction(failReason);
        }
    }

    private void ShopHouse()
    {
        // Unlike the farm shop, the house shop requires full permissions.
        if (CheckPermissions(PlayerPermissions.Full, out FailedActionReason failReason)
            && StageScript.Instance.CanOpenDialogs(this, out failReason))
        {
            // To prevent a bug where the click is performed once opened the window
            StageScript.Instance.Busy(this, BusyStates.Shop);

            StartCoroutine(Coroutines.DelayOneFrame(() =>
            {
                HouseShopHud.Push(this);
            }));
        }
        else
        {
            FailedAction(failReason);
        }
    }

    private void ShowTeleportDialog(BaseBuilding building = null)
    {
        // The index passed to the panel is -2 with no building, -1 for an internal building (such
        // as a spawn point), and the building's own TeleportIndex otherwise.
        var teleportIndex = -2;
        if (building is Building b) teleportIndex = (int)b.TeleportIndex;
        else if (building is InternalBuilding) teleportIndex = -1;

        if (!StageScript.Instance.CanOpenDialogs(this, out _))
        {
            return;
        }
        // Busy is set before the panel opens a frame later. The early return above leaves the
        // player free when dialogs are not allowed.
        StageScript.Instance.Busy(this, BusyStates.Dialog);

        StartCoroutine(Coroutines.DelayOneFrame(() =>
        {
            GameObject obj = StageScript.Instance.PushPanel("UI/Game/Teleport", this);

            TeleportPanel teleportPanel = obj.GetComponent<TeleportPanel>();
            teleportPanel.CurrentTeleportIndex = teleportIndex;
            teleportPanel.SetPlayer(this);
        }));
    }

    public override void TeleportTo(BaseBuilding b)
    {
        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendTeleport(this, b);
        }

        // The camera is reset only when the game configuration asks for it; the target rotation is
        // set before the base teleport moves the player.
        if (Config.GameConfig.GameConfigSection.ResetCameraOnTeleport)
        {
            controller.ThirdPersonCamera.SetTargetRotation(90);
        }

        base.TeleportTo(b);
        // Moving previousPosition to the destination keeps the teleport jump out of WalkDistance.
        previousPosition = transform.position;
    }

    private void ShowSellGoldDialog(Building building)
    {
        if (!StageScript.Instance.CanOpenDialogs(this, out _))
        {
            return;
        }
        StageScript.Instance.Busy(this, BusyStates.Dialog);

        // The panel receives the building, so it knows which building the gold is sold at.
        StartCoroutine(Coroutines.DelayOneFrame(() =>
        {
            GameObject obj = StageScript.Instance.PushPanel("UI/Game/SellGold", this);

            _Scripts.UI.Hud.SellGoldScreen sellGoldScreen = obj.GetComponent<_Scripts.UI.Hud.SellGoldScreen>();
            sellGoldScreen.SetBuilding(building, this);
        }));
    }

    private void Pause()
    {
        if (!StageScript.Instance.CanOpenDialogs(this, out _))
        {
            return;
        }
        StageScript.Instance.Busy(this, BusyStates.Pause);

        // Waits until the end of the frame instead of one frame; the player is already marked busy
        // with the Pause state.
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
        {
            StageScript.Instance.PushPanel("UI/Game/Pause", this);
        }));
    }

    private void QuestLog()
    {
        if (!StageScript.Instance.CanOpenDialogs(this, out _))
        {
            return;
        }
        StageScript.Instance.Busy(this, BusyStates.Dialog);

        StartCoroutine(Coroutines.DelayOneFrame(() =>
        {
            GameObject obj = StageScript.Instance.PushPanel("UI/Game/QuestLog", this);
            QuestLogScreen screen = obj.GetComponent<QuestLogScreen>();
            // Leaving the quest log resumes the stage at the end of the frame rather than inside
            // the back callback.
            screen.OnBack += () =>
            {
                StartCoroutine(Coroutines.DelayUntilEndOfFrame(StageScript.Instance.Resume));
            };
        }));
    }

    private void FailedAction(FailedActionReason reason)
    {
        // Throttles messages to one per 0.6 s of real time. For example, failures at 10.0, 10.5
        // and 10.7 show the first and the last; the one at 10.5 is dropped without moving the
        // timestamp.
        if (Time.realtimeSinceStartup - lastFailedAction < 0.6f)
        {
            return;
        }

        lastFailedAction = Time.realtimeSinceStartup;

        OnFailedAction?.Invoke(reason);
        // Fuel messages and tile-less failures float at the player; any other failure floats at
        // the current tile.
        if (reason == FailedActionReason.FuelTankIsEmpty || currentTile == null)
        {
            FloatingText.LogError(FarmHelper.Localize(reason), transform.position);
        }
        else
        {
            FloatingText.LogError(FarmHelper.Localize(reason), currentTile.WorldPosition);
        }
    }

    /// <summary>
    /// The entry point Update and EndWork use. pressed or status lets the chosen handler perform
    /// work; on the farm, released opens shops and dialogs. Only a fresh press with a real reason
    /// produces a failure message, so held and released frames stay quiet.
    /// </summary>
    public bool ContextualAction(bool pressed, bool status, bool released)
    {
        bool b;
        FailedActionReason failReason;
        // Mass recycle is handled before the farm or house split because its selection can contain
        // both kinds of items.
        if (ControlState == ControlStates.MassRecycle)
        {
            b = MassRecycleContextualAction((pressed || status), out availableAction, out failReason);
        }
        else if (!IsInHouse)
        {
            b = ContextualAction((pressed || status), released, out failReason, out availableAction);
        }
        else
        {
            b = HouseContextualAction((pressed || status), released, out failReason, out availableAction);
        }

        if (pressed && !b && failReason != FailedActionReason.None)
        {
            FailedAction(failReason);
            Debug.Log("Failed contextual action: " + failReason);
        }

        return b;
    }

    /// <summary>
    /// Items are removed from the end so that each is unsubscribed from its event through
    /// RemoveMoveItem. Listeners are told before the state returns to Default.
    /// </summary>
    private void EndMoveOrRecycle()
    {
        while (moveItems.Count > 0)
        {
            RemoveMoveItem(moveItems.Count - 1);
        }
        OnEndMovingItems?.Invoke();
        moveItems.Clear();
        ControlState = ControlStates.Default;
    }

    /// <summary>
    /// Undoes only the last pick; the mode stays active while items remain, and returns to Default
    /// when the list empties.
    /// </summary>
    private void CancelMoveOrRecycle()
    {
        if (moveItems.Count > 0)
        {
            RemoveMoveItem(moveItems.Count - 1);
        }

        if (moveItems.Count == 0)
        {
            ControlState = ControlStates.Default;
        }
    }

    /// <summary>
    /// Runs the recycle for real and reports any failure through the throttled message and the
    /// debug log.
    /// </summary>
    public bool Recycle()
    {
        bool b = Recycle(true, out FailedActionReason failReason);
        if (!b)
        {
            FailedAction(failReason);
            Debug.Log("Failed recycle action: " + failReason);

        }
        return b;
    }

    public bool RecycleHouse()
    {
        bool b = RecycleHouse(true, out FailedActionReason failReason);
        if (!b)
        {
            FailedAction(failReason);
            Debug.Log("Failed recycle action: " + failReason);
        }
        return b;
    }

    /// <summary>
    /// extraRotation only grows; each reader reduces it with % 4 or % 2, so only its remainder
    /// matters.
    /// </summary>
    private void RotateItemBeingPlaced()
    {
        extraRotation += 1;
    }

    public bool MoveItem()
    {
        return AddToMoveItemData(false);
    }

    /// <summary>
    /// Allowed only in Default, Moving or MassRecycle. A move press in Planting rotates the item
    /// being placed instead. A faced fence is tried before the tile's contents, and the selection
    /// holds at most 50 items.
    /// </summary>
    public bool AddToMoveItemData(bool isRecycle)
    {
        if (controlState != ControlStates.Default && controlState != ControlStates.Moving && controlState != ControlStates.MassRecycle)
        {
            if (!isRecycle && controlState == ControlStates.Planting)
            {
                RotateItemBeingPlaced();
            }
            return false;
        }

        if (!CheckPermissions(PlayerPermissions.Full, out FailedActionReason failReason))
        {
            FailedAction(failReason);
            return false;
        }

        // The border is picked using OrientationRotation alone, as fence placement and recycle do.
        // Picking up a fence therefore selects the border the player is facing.
        FarmTileId tileId = StageScript.Instance.FarmData.GetPosToBorder(transform.position, OrientationRotation, out Border border);

        FarmFence fence = StageScript.Instance.FarmData.GetFence(tileId, border);
        // A fence already picked, or a full list, does not stop the search: the tile contents are
        // tried next.
        if (fence != null && !CheckMoveItemsContains(fence, out _) && moveItems.Count < 50)
        {
            ControlState = isRecycle ? ControlStates.MassRecycle : ControlStates.Moving;
            // The subscription lets OnMoveFenceRecycle drop the fence if it is recycled elsewhere
            // while selected.
            fence.OnRecycle += OnMoveFenceRecycle;

            var moveItemData = new MoveItemData(fence);
            moveItems.Add(moveItemData);
            OnAddMovingItem?.Invoke();

            // Only the first pick resets rotation and announces the start of a move or recycle, so
            // later picks keep the rotation chosen so far.
            if (moveItems.Count == 1)
            {
                extraRotation = 0;
                OnStartMovingOrDeletingItem?.Invoke(moveItemData, isRecycle);
            }

            failReason = FailedActionReason.None;
            return true;
        }

        if (currentTile != null && !currentTile.IsEmpty)
        {
            // Recycling checks CanBeRecycled and moving checks CanBeMoved, so a tile can qualify
            // for one mode and not the other.
            if (isRecycle && currentTile.Contents.CanBeRecycled || !isRecycle && currentTile.Contents.CanBeMoved)
            {
                // Special block case : Player cannot pick up the main blocks of a farm
                if (isRecycle && currentTile.Contents is HouseBuildingTileContents)
                {
                    // Returns with no reason, so nothing is shown to the player.
                    failReason = FailedActionReason.None;
                    return false;
                }

                // A tile already selected, or a full list, falls through to the rotation and
                // TileEmpty result below.
                if (!CheckMoveItemsContains(currentTile, out _) && moveItems.Count < 50)
                {
                    ControlState = isRecycle ? ControlStates.MassRecycle : ControlStates.Moving;
                    var moveItemData = new MoveItemData(currentTile);
                    moveItems.Add(moveItemData);
                    OnAddMovingItem?.Invoke();

                    // The subscription removes the tile from the selection if its contents change
                    // before it is moved or recycled.
                    currentTile.OnChangeContents += OnMoveTileChangeContents;

                    if (moveItems.Count == 1)
                    {
                        extraRotation = 0;
                        OnStartMovingOrDeletingItem?.Invoke(moveItemData, isRecycle);
                    }

                    failReason = FailedActionReason.None;
                    return true;
                }
            }
            else
            {
                // Contents that cannot be recycled are reported as not permitted; contents that
                // cannot be moved, as not movable.
                failReason = isRecycle ? FailedActionReason.NotPermitted : FailedActionReason.TileNotMovable;
                return false;
            }
        }

        // With nothing to pick, a move press rotates, so the move button doubles as rotate.
        if (!isRecycle)
        {
            RotateItemBeingPlaced();
        }

        failReason = FailedActionReason.TileEmpty;
        return false;
    }


    public bool MoveItemHouse()
    {
        return AddToMoveItemDataHouse(false);
    }

    /// <summary>
    /// The house version of AddToMoveItemData. An appliance on a surface decoration, the one
    /// closest to the player, is tried before the tile contents.
    /// </summary>
    public bool AddToMoveItemDataHouse(bool isRecycle)
    {
        if (controlState != ControlStates.Default && controlState != ControlStates.Moving && controlState != ControlStates.MassRecycle)
        {
            if (!isRecycle && controlState == ControlStates.Planting)
            {
                RotateItemBeingPlaced();
            }
            return false;
        }

        if (!CheckPermissions(PlayerPermissions.Full, out FailedActionReason failReason))
        {
            FailedAction(failReason);
            return false;
        }

        if (currentHouseTile != null && !currentHouseTile.IsEmptyAny)
        {
            HouseTileContents cnt = currentHouseTile.ContentsAny;
            if (cnt.Category == HouseTileContentsType.Decoration && ((HouseDecorationDefinition)cnt.Definition).IsSurface)
            {
                HouseDecoration d = (HouseDecoration)cnt.BaseFurniture;

                // The player position is made relative to this house slot's base chunk before the
                // closest appliance is chosen.
                HouseAppliance app = d.GetClosestUsedAppliance(transform.position - GameGlobals.House_BaseChunkPosition(houseSlot));

                if (app != null)
                {
                    if (!CheckMoveItemsContains(app, out _) && moveItems.Count < 50)
                    {
                        ControlState = isRecycle ? ControlStates.MassRecycle : ControlStates.Moving;
                        // Appliances are tracked through OnRemoved rather than a tile contents
                        // event.
                        app.OnRemoved += OnMoveApplianceRecycle;

                        var moveItemData = new MoveItemData(app);
                        moveItems.Add(moveItemData);
                        OnAddMovingItem?.Invoke();

                        if (moveItems.Count == 1)
                        {
                            extraRotation = 0;
                            OnStartMovingOrDeletingItem?.Invoke(moveItemData, isRecycle);
                        }

                        failReason = FailedActionReason.None;
                        return true;
                    }
                    else
                    {
                        // An appliance already picked, or a full list, ends the call here; unlike
                        // the fence case, the decoration under it is not tried.
                        if (!isRecycle)
                        {
                            RotateItemBeingPlaced();
                        }

                        failReason = FailedActionReason.None;
                        return false;
                    }
                }
            }

            // When the surface has no used appliance, the tile contents are considered like any
            // other furniture.
            if ((isRecycle && cnt.CanBeRecycled) || (!isRecycle && cnt.CanBeMoved))
            {
                if (!CheckMoveItemsContains(currentHouseTile, out _) && moveItems.Count < 50)
                {
                    ControlState = isRecycle ? ControlStates.MassRecycle : ControlStates.Moving;
                    var moveItemData = new MoveItemData(currentHouseTile);
                    moveItems.Add(moveItemData);
                    OnAddMovingItem?.Invoke();

                    // Binds the HouseTile overload of OnMoveTileChangeContents.
                    currentHouseTile.OnChangeContents += OnMoveTileChangeContents;

                    if (moveItems.Count == 1)
                    {
                        extraRotation = 0;
                        OnStartMovingOrDeletingItem?.Invoke(moveItemData, isRecycle);
                    }

                    failReason = FailedActionReason.None;
                    return true;
                }
            }
            else
            {
                failReason = isRecycle ? FailedActionReason.NotPermitted : FailedActionReason.TileNotMovable;
                return false;
            }
        }

        if (!isRecycle)
        {
            RotateItemBeingPlaced();
        }

        failReason = FailedActionReason.TileEmpty;
        return false;
    }

    /// <summary>
    /// Linear search by reference among entries of the matching type; -1 is returned when the item
    /// is not in the list. The four overloads differ only in the type and field compared.
    /// </summary>
    private bool CheckMoveItemsContains(Logic.Farm.FarmTile ft, out int index)
    {
        for (int i = 0; i < moveItems.Count; ++i)
        {
            var mi = moveItems[i];
            if (mi.itemType != MoveItemData.ItemType.FarmTile)
            {
                continue;
            }

            if (mi.farmTile != ft)
            {
                continue;
            }

            index = i;
            return true;
        }
        index = -1;
        return false;
    }

    private bool CheckMoveItemsContains(Logic.Farm.House.HouseTile ft, out int index)
    {
        for (int i = 0; i < moveItems.Count; ++i)
        {
            var mi = moveItems[i];
            if (mi.itemType != MoveItemData.ItemType.HouseTile)
            {
                continue;
            }

            if (mi.houseTile != ft)
            {
                continue;
            }

            index = i;
            return true;
        }
        index = -1;
        return false;
    }

    private bool CheckMoveItemsContains(Logic.Farm.FarmFence ft, out int index)
    {
        for (int i = 0; i < moveItems.Count; ++i)
        {
            var mi = moveItems[i];
            if (mi.itemType != MoveItemData.ItemType.Fence)
            {
                continue;
            }

            if (mi.fence != ft)
            {
                continue;
            }

            index = i;
            return true;
        }
        index = -1;
        return false;
    }

    private bool CheckMoveItemsContains(Logic.Farm.House.HouseAppliance appliance, out int index)
    {
        for (int i = 0; i < moveItems.Count; ++i)
        {
            var mi = moveItems[i];
            if (mi.itemType != MoveItemData.ItemType.Appliance)
            {
                continue;
            }

            if (mi.appliance != appliance)
            {
                continue;
            }

            index = i;
            return true;
        }
        index = -1;
        return false;
    }

    /// <summary>
    /// Out-of-range indexes are ignored. FarmTile, HouseTile and Fence entries are unsubscribed
    /// from the event they were hooked to before the entry is removed.
    /// </summary>
    private void RemoveMoveItem(int index)
    {
        if (index < 0 || index >= moveItems.Count)
        {
            return;
        }
        var moveItemData = moveItems[index];

        switch (moveItemData.itemType)
        {
            case MoveItemData.ItemType.FarmTile:
                moveItemData.farmTile.OnChangeContents -= OnMoveTileChangeContents;
                break;
            case MoveItemData.ItemType.HouseTile:
                moveItemData.houseTile.OnChangeContents -= OnMoveTileChangeContents;
                break;
            case MoveItemData.ItemType.Fence:
                moveItemData.fence.OnRecycle -= OnMoveFenceRecycle;
                break;
        }

        moveItems.RemoveAt(index);
    }

    /// <summary>
    /// Runs when a subscribed tile's contents change, for example when it is recycled or moved. A
    /// tracked tile is dropped, and the mode ends when it was the last. Otherwise the handler
    /// removes its own stale subscription.
    /// </summary>
    private void OnMoveTileChangeContents(FarmTile arg1, FarmTileContents arg2)
    {
        if (IsMovingOrDeleting && CheckMoveItemsContains(arg1, out int index))
        {
            RemoveMoveItem(index);
            if (moveItems.Count == 0)
            {
                EndMoveOrRecycle();
            }
        }
        else
        {
            arg1.OnChangeContents -= OnMoveTileChangeContents;
        }
    }

    /// <summary>
    /// House twin of the farm handler above, with the same drop-or-unsubscribe rule.
    /// </summary>
    private void OnMoveTileChangeContents(HouseTile arg1, HouseTileContents arg2)
    {
        if (IsMovingOrDeleting && CheckMoveItemsContains(arg1, out int index))
        {
            RemoveMoveItem(index);
            if (moveItems.Count == 0)
            {
                EndMoveOrRecycle();
            }
        }
        else
        {
            arg1.OnChangeContents -= OnMoveTileChangeContents;

        }
    }

    /// <summary>
    /// Fires when a tracked appliance is removed from its decoration.
    /// </summary>
    private void OnMoveApplianceRecycle(HouseAppliance appliance)
    {
        if (IsMovingOrDeleting && CheckMoveItemsContains(appliance, out int index))
        {
            RemoveMoveItem(index);
            if (moveItems.Count == 0)
            {
                EndMoveOrRecycle();
            }
        }
        else
        {
            appliance.OnRemoved -= OnMoveApplianceRecycle;

        }
    }

    /// <summary>
    /// Fires when a tracked fence is recycled.
    /// </summary>
    private void OnMoveFenceRecycle(FarmFence arg1)
    {
        if (IsMovingOrDeleting && CheckMoveItemsContains(arg1, out int index))
        {
            RemoveMoveItem(index);
            if (moveItems.Count == 0)
            {
                EndMoveOrRecycle();
            }
        }
        else
        {
            arg1.OnRecycle -= OnMoveFenceRecycle;

        }
    }

    /// <summary>
    /// Farm contextual action. performWork starts work and openShop opens dialogs, and every path
    /// sets availableAction and failReason. With no tile under the player, only Default (shop),
    /// Moving (denied) and a fence in Planting can succeed; a fence may still be placed on a border
    /// from outside.
    /// </summary>
    private bool ContextualAction(bool performWork, bool openShop, out FailedActionReason failReason, out PlayerAvailableAction availableAction)
    {
        FarmTile tile = currentTile;
        if (tile == null)
        {
            switch (ControlState)
            {
                case ControlStates.Default:
                    if (CheckPermissions(PlayerPermissions.Quests, SpecificPermissionActions.OpenShopWindow, out failReason))
                    {
                        availableAction = PlayerAvailableAction.Shop;
                        if (openShop)
                        {
                            Shop(false);
                        }

                        failReason = FailedActionReason.None;
                        return true;
                    }

                    availableAction = PlayerAvailableAction.BuyShopItemDenied;
                    return false;

                case ControlStates.Moving:
                    failReason = FailedActionReason.NoTile;
                    availableAction = PlayerAvailableAction.MoveDenied;
                    return false;

                case ControlStates.Planting:
                    if (selectedShopItem != null && selectedShopItem.Category == ShopItemType.Fence)
                    {
                        // Breaks out to the Planting branch below, where a fence-safe tile
                        // replaces the missing one.
                        break;
                    }

                    failReason = FailedActionReason.NoTile;
                    availableAction = PlayerAvailableAction.BuyShopItemDenied;
                    return false;
            }
        }

        switch (ControlState)
        {
            // ================ DEFAULT ================
            case ControlStates.Default:
            {
                // TILE EMPTY
                if (tile.IsEmpty)
                {
                    // An empty plowed tile offers the crop shop; any other empty floor offers
                    // plowing.
                    switch (tile.Floor)
                    {
                        case FarmTileState.Plow:
                            if (CheckPermissions(PlayerPermissions.Quests, SpecificPermissionActions.OpenShopWindow, out failReason))
                            {
                                availableAction = PlayerAvailableAction.Shop;
                                if (openShop)
                                {
                                    Shop(true);
                                }

                                failReason = FailedActionReason.None;
                                return true;
                            }

                            availableAction = PlayerAvailableAction.Shop;
                            return false;

                        default:
                            // Work is called with false here as a check only; the plowing itself
                            // starts through StartWorking.
                            if (StageScript.Instance.FarmData.Work(
                                    this,
                                    false,
                                    tile,
                                    WorkType.Plow,
                                    out failReason))
                            {
                                availableAction = PlayerAvailableAction.Plow;
                                if (performWork)
                                {
                                    // Plowing covers every workable tile, so in a vehicle it
                                    // covers the whole fuel-limited footprint.
                                    StartWorking(WorkType.Plow, WorkableTiles);
                                }
                                return true;
                            }

                            availableAction = PlayerAvailableAction.PlowDenied;
                            return false;
                    }
                }
                // TILE NOT EMPTY
                else
                {
                    switch (tile.Contents.Category)
                    {
                        case FarmTileContentsType.Crop:
                            FarmCrop farmCrop = (FarmCrop)tile.Contents;

                            switch (farmCrop.State)
                            {
                                // A growing crop is watered through Refill work; a ripe crop is
                                // harvested.
                                case FarmCrop.PlantState.Growing:
                                    if (CheckPermissions(PlayerPermissions.Harvest, SpecificPermissionActions.Water, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Water;
                                        if (performWork)
                                        {
                                            StartWorking(WorkType.Refill, WorkableTiles);
                                        }

                                        failReason = FailedActionReason.None;
                                        return true;
                                    }
                                    availableAction = PlayerAvailableAction.WaterDenied;
                                    return false;

                                case FarmCrop.PlantState.ReadyToHarvest:
                                    if (CheckPermissions(PlayerPermissions.Harvest, SpecificPermissionActions.HarvestCrop, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Harvest;
                                        if (performWork)
                                        {
                                            StartWorking(WorkType.Harvest, WorkableTiles);
                                        }

                                        failReason = FailedActionReason.None;
                                        return true;
                                    }

                                    availableAction = PlayerAvailableAction.HarvestDenied;
                                    return false;
                            }
                            break;

                        case FarmTileContentsType.Tree:
                            FarmTree farmTree = (FarmTree)tile.Contents;

                            switch (farmTree.State)
                            {
                                case FarmTree.TreeState.ReadyToGather:
                                    if (CheckPermissions(PlayerPermissions.Harvest, SpecificPermissionActions.HarvestTree, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Harvest;
                                        if (performWork)
                                        {
                                            StartWorking(WorkType.Harvest, WorkableTiles);
                                        }
                                        failReason = FailedActionReason.None;
                                        return true;
                                    }
                                    availableAction = PlayerAvailableAction.HarvestDenied;
                                    return false;

                                // A tree waiting for its season cannot be harvested yet, and the
                                // reason is reported.
                                case FarmTree.TreeState.WaitingSeason:
                                    availableAction = PlayerAvailableAction.HarvestDenied;
                                    failReason = FailedActionReason.TreeNotReady;
                                    return false;
                            }
                            break;

                        case FarmTileContentsType.Animal:
                            AnimalFieldContents animalContents = (AnimalFieldContents)tile.Contents;

                            switch (animalContents.State)
                            {
                                case AnimalFieldContents.AnimalState.ReadyToHarvest:
                                    if (CheckPermissions(PlayerPermissions.Harvest, SpecificPermissionActions.HarvestAnimals, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Harvest;
                                        if (performWork)
                                        {
                                            StartWorking(WorkType.Harvest, WorkableTiles);
                                        }

                                        failReason = FailedActionReason.None;
                                        return true;
                                    }
                                    availableAction = PlayerAvailableAction.HarvestDenied;
                                    return false;

                                case AnimalFieldContents.AnimalState.Growing:
                                    // Set first so that either failing check below leaves the
                                    // denied action in place.
                                    availableAction = PlayerAvailableAction.FeedDenied;
                                    // Second parameter is irrelevant here, it is only used for the buying animals of the correct type

                                    if (CheckPermissions(PlayerPermissions.Quests, SpecificPermissionActions.FeedAnimals, out failReason)
                                        && animalContents.Field.CanBeFilled(out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Feed;
                                        if (performWork)
                                        {
                                            // Feeding needs the player on foot, so a vehicle is
                                            // left first and the press is replayed afterwards.
                                            if (UsingVehicle)
                                            {
                                                SwitchVehicle(true);
                                            }
                                            else
                                            {
                                                StartWorking(WorkType.Refill, WorkableTiles);
                                            }
                                        }
                                        return true;
                                    }
                                    return false;
                            }
                            break;

                        case FarmTileContentsType.Pond:
                            PondContents pondContents = (PondContents)tile.Contents;

                            switch (pondContents.Pond.State)
                            {
                                case PondState.ReadyToHarvest:
                                    if (CheckPermissions(PlayerPermissions.Harvest, SpecificPermissionActions.HarvestPond, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Fish;
                                        if (performWork)
                                        {
                                            // Fishing also needs the player on foot.
                                            if (UsingVehicle)
                                            {
                                                SwitchVehicle(true);
                                            }
                                            else
                                            {
                                                StartWorking(WorkType.Harvest, WorkableTiles);
                                            }
                                        }

                                        failReason = FailedActionReason.None;
                                        return true;
                                    }
                                    availableAction = PlayerAvailableAction.FishDenied;
                                    return false;

                                case PondState.Waiting:
                                    availableAction = PlayerAvailableAction.FishDenied;
                                    failReason = FailedActionReason.PondNotReady;
                                    return false;
                            }
                            break;

                        case FarmTileContentsType.Flower:
                            FarmFlower flowerContents = (FarmFlower)tile.Contents;

                            // A ripe flower is harvested; a growing flower, or any other state, is
                            // watered. Both successes fall through to the shared success result
                            // after the switch.
                            switch (flowerContents.State)
                            {
                                case FarmFlower.FlowerState.ReadyToHarvest:
                                    if (CheckPermissions(PlayerPermissions.Harvest, SpecificPermissionActions.HarvestFlower, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Harvest;
                                        if (performWork)
                                        {
                                            StartWorking(WorkType.Harvest, WorkableTiles);
                                        }
                                    }
                                    else
                                    {
                                        availableAction = PlayerAvailableAction.HarvestDenied;
                                        return false;
                                    }

                                    break;

                                case FarmFlower.FlowerState.Growing:
                                default:
                                    if (CheckPermissions(PlayerPermissions.Harvest, SpecificPermissionActions.Water, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Water;
                                        if (performWork)
                                        {
                                            StartWorking(WorkType.Refill, WorkableTiles);
                                        }
                                    }
                                    else
                                    {
                                        availableAction = PlayerAvailableAction.WaterDenied;
                                        return false;
                                    }
                                    break;
                            }
                            failReason = FailedActionReason.None;
                            return true;

                        case FarmTileContentsType.InternalBuilding:
                            InternalBuildingTileContents farmInternalBuilding = tile.Contents as InternalBuildingTileContents;
                            switch (farmInternalBuilding.Building.InternalType)
                            {
                                // Unlocking a chunk needs full permissions and the building's own
                                // check, and it happens on release through a price confirmation.
                                case InternalBuildingTypes.UnlockChunk:
                                    if (CheckPermissions(PlayerPermissions.Full, out failReason))
                                    {
                                        if (farmInternalBuilding.Building.CanInteract(this, out failReason))
                                        {
                                            availableAction = PlayerAvailableAction.BuyChunk;
                                            if (openShop)
                                            {
                                                if (UsingVehicle)
                                                {
                                                    SwitchVehicle(true);
                                                }
                                                else
                                                {
                                                    ShowChunkUnlockConfirmationDialog(tile);
                                                }
                                            }
                                            return true;
                                        }
                                        else
                                        {
                                            availableAction = PlayerAvailableAction.BuyChunkDenied;
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        availableAction = PlayerAvailableAction.BuyChunkDenied;
                                        return false;
                                    }

                                // A spawn point offers teleport with no permission check, opening
                                // the panel on release.
                                case InternalBuildingTypes.SpawnPoint:
                                    availableAction = PlayerAvailableAction.Teleport;
                                    failReason = FailedActionReason.None;

                                    if (openShop)
                                    {
                                        ShowTeleportDialog(farmInternalBuilding.BaseBuilding);
                                    }
                                    return true;
                            }

                            break;

                        case FarmTileContentsType.Building:
                            BuildingTileContents farmBuilding = (BuildingTileContents)tile.Contents;

                            // The out argument is filled by the first argument's call, which runs
                            // before the second argument reads it.
                            if (CheckPermissions(farmBuilding.Building.RequiredPermissions(out SpecificPermissionActions necessaryPermission), necessaryPermission, out failReason))
                            {
                                bool canInteract = farmBuilding.Building.CanInteract(this, out failReason);

                                // Maps each building interaction to the action shown, the denied
                                // variant being chosen when canInteract is false.
                                switch (farmBuilding.Building.Definition.Interaction)
                                {
                                    case BuildingDefinition.BuildingInteractions.PurchaseResources:
                                    case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
                                        availableAction = canInteract ? PlayerAvailableAction.BuyResources : PlayerAvailableAction.BuyResourcesDenied;
                                        break;
                                    case BuildingDefinition.BuildingInteractions.RefillFuel:
                                        availableAction = canInteract ? PlayerAvailableAction.Refuel : PlayerAvailableAction.RefuelDenied;
                                        break;
                                    case BuildingDefinition.BuildingInteractions.SellResources:
                                    case BuildingDefinition.BuildingInteractions.SellGold:
                                        availableAction = canInteract ? PlayerAvailableAction.SellResources : PlayerAvailableAction.SellResourcesDenied;
                                        break;
                                    case BuildingDefinition.BuildingInteractions.ExchangeResources:
                                    case BuildingDefinition.BuildingInteractions.Farmhand:
                                    case BuildingDefinition.BuildingInteractions.PayFarmhands:
                                        availableAction = canInteract ? PlayerAvailableAction.BuyResources : PlayerAvailableAction.BuyResourcesDenied;
                                        break;
                                    case BuildingDefinition.BuildingInteractions.Teleport:
                                        availableAction = canInteract ? PlayerAvailableAction.Teleport : PlayerAvailableAction.TeleportDenied;
                                        break;
                                    default:
                                        availableAction = canInteract ? PlayerAvailableAction.Interact : PlayerAvailableAction.TeleportDenied;
                                        break;
                                }

                                if (canInteract)
                                {
                                    // Teleport and sell-gold buildings open their panel on
                                    // release; any other building works on press.
                                    if (farmBuilding.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport)
                                    {
                                        if (openShop)
                                        {
                                            ShowTeleportDialog(farmBuilding.Building);
                                        }
                                    }
                                    else if (farmBuilding.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.SellGold)
                                    {
                                        if (openShop)
                                        {
                                            ShowSellGoldDialog(farmBuilding.Building);
                                        }
                                    }
                                    else if (performWork)
                                    {
                                        // Refuelling works from inside the vehicle; every other
                                        // building interaction asks the player to leave it first.
                                        if (UsingVehicle && farmBuilding.Building.Definition.Interaction != BuildingDefinition.BuildingInteractions.RefillFuel)
                                        {
                                            SwitchVehicle(true);
                                        }
                                        else
                                        {
                                            StartWorking(WorkType.Harvest, tile);
                                        }
                                    }

                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                availableAction = PlayerAvailableAction.HarvestDenied;
                                return false;
                            }

                        case FarmTileContentsType.Decoration:
                            DecorationTileContents decorationContents = (DecorationTileContents)tile.Contents;

                            // Only interactable decorations for which the player holds the
                            // required permissions are offered; others fall through to the default
                            // shop action.
                            if (decorationContents.Decoration.Definition.IsInteractable
                                && CheckPermissions(decorationContents.Decoration.Definition.RequiredInteractionPermissions, out failReason))
                            {
                                availableAction = PlayerAvailableAction.Interact;

                                if (performWork || openShop)
                                {
                                    // Only gesture decorations require leaving the vehicle, and
                                    // only on a press.
                                    if (decorationContents.Decoration.Definition.IsGesture && UsingVehicle && performWork)
                                    {
                                        SwitchVehicle(true);
                                    }
                                    else
                                    {
                                        var interacted = decorationContents.Decoration.Interact(this, performWork, openShop);
                                        if (interacted)
                                        {
                                            OnDecorationInteract?.Invoke(decorationContents.Decoration);
                                        }
                                    }
                                }
                                return true;
                            }

                            break;

                        case FarmTileContentsType.House:
                            HouseBuildingTileContents houseContents = (HouseBuildingTileContents)tile.Contents;

                            // A finished house is entered on release; an unfinished one, with full
                            // permissions, advances construction on press.
                            if (houseContents.House.IsComplete)
                            {
                                availableAction = PlayerAvailableAction.Interact;
                                if (openShop)
                                {
                                    if (UsingVehicle)
                                    {
                                        SwitchVehicle(true);
                                    }
                                    else
                                    {
                                        EnterHouse(houseContents.House);
                                    }
                                }

                                failReason = FailedActionReason.None;
                                return true;
                            }

                            if (CheckPermissions(PlayerPermissions.Full, out failReason))
                            {
                                bool canBuild = houseContents.House.CanInteract(this, out failReason);
                                availableAction = canBuild ? PlayerAvailableAction.AdvanceJob : PlayerAvailableAction.AdvanceJobDenied;

                                if (canBuild)
                                {
                                    if (performWork)
                                    {
                                        if (UsingVehicle)
                                        {
                                            SwitchVehicle(true);
                                        }
                                        else
                                        {
                                            StartWorking(WorkType.Harvest, tile);
                                        }
                                    }
                                    return true;
                                }
                                return false;
                            }

                            availableAction = PlayerAvailableAction.BuyResourcesDenied;
                            return false;
                    }
                }
                break;
            }

            // ================ PLANTING ================
            case ControlStates.Planting:
            {
                // Planting: each category checks build permission, price and placement before
                // offering BuyShopItem. Placement uses the facing border for fences, the building
                // footprint for buildings, or the tile itself for other items.
                switch (selectedShopItem.Category)
                {
                    case ShopItemType.Fence:
                        if (CheckPermissions(PlayerPermissions.Build, out failReason))
                        {
                            // The target border comes from the player's facing alone; the extra
                            // rotation only decides the flip.
                            FarmTileId id = StageScript.Instance.FarmData.GetPosToBorder(transform.position, OrientationRotation, out Border b);
                            bool flip = (extraRotation % 2) == 1;

                            if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out _, out failReason)
                                && StageScript.Instance.FarmData.CanPlaceFence(id, b, out failReason))
                            {
                                availableAction = PlayerAvailableAction.BuyShopItem;

                                if (tile == null)
                                {
                                    // With no tile underfoot, the fence is anchored on a tile from
                                    // GetFenceSafeTile, which may also replace the border.
                                    tile = StageScript.Instance.FarmData.GetFenceSafeTile(id, b, out b);
                                }

                                if (performWork)
                                {
                                    if (UsingVehicle)
                                    {
                                        SwitchVehicle(true);
                                    }
                                    else
                                    {
                                        // The border and the flip are packed into the rotation
                                        // argument that the work carries.
                                        StartWorking(WorkType.Place, tile, BorderHelper.EncodeBorderFlip(b, flip), selectedShopItem);
                                    }
                                }
                                return true;
                            }
                            else
                            {
                                availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                return false;
                            }
                        }
                        else
                        {
                            availableAction = PlayerAvailableAction.BuyShopItemDenied;
                            return false;
                        }

                    case ShopItemType.Building:
                    case ShopItemType.House:
                    case ShopItemType.Decoration:
                    case ShopItemType.InternalBuilding:
                        if (CheckPermissions(PlayerPermissions.Build, out failReason))
                        {
                            if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out _, out failReason)
                                && StageScript.Instance.FarmData.CanPlaceBuilding(selectedShopItem as BaseBuildingDefinition, transform.position, PlacementRotation, out tile, out failReason))
                            {
                                availableAction = PlayerAvailableAction.BuyShopItem;
                                if (performWork)
                                {
                                    if (UsingVehicle)
                                    {
                                        SwitchVehicle(true);
                                    }
                                    else
                                    {
                                        StartWorking(WorkType.Place, tile, PlacementRotation, selectedShopItem);
                                    }
                                }
                                return true;
                            }
                            else
                            {
                                availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                return false;
                            }
                        }
                        else
                        {
                            availableAction = PlayerAvailableAction.BuyShopItemDenied;
                            return false;
                        }

                    case ShopItemType.Road:
                        if (CheckPermissions(PlayerPermissions.Build, out failReason))
                        {
                            // Roads need the current tile to be empty and are placed on that tile
                            // alone, even in a vehicle.
                            if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out _, out failReason)
                                && tile.CheckEmpty(out failReason))
                            {
                                availableAction = PlayerAvailableAction.BuyShopItem;
                                if (performWork)
                                {
                                    if (UsingVehicle)
                                    {
                                        SwitchVehicle(true);
                                    }
                                    else
                                    {
                                        StartWorking(WorkType.Place, tile, selectedShopItem);
                                    }
                                }
                                return true;
                            }
                            else
                            {
                                availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                return false;
                            }
                        }
                        else
                        {
                            availableAction = PlayerAvailableAction.BuyShopItemDenied;
                            return false;
                        }

                    case ShopItemType.Tree:
                    case ShopItemType.Animal:
                    case ShopItemType.Pond:
                    case ShopItemType.Flower:
                        if (CheckPermissions(PlayerPermissions.Build, out failReason))
                        {
                            // These items go on every workable tile, and unlike other placements
                            // they do not require leaving the vehicle.
                            if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out _, out failReason)
                                && tile.CheckEmpty(out failReason))
                            {
                                availableAction = PlayerAvailableAction.BuyShopItem;
                                if (performWork)
                                {
                                    StartWorking(WorkType.Place, WorkableTiles, selectedShopItem);
                                }
                                return true;
                            }
                            else
                            {
                                availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                return false;
                            }
                        }
                        else
                        {
                            availableAction = PlayerAvailableAction.BuyShopItemDenied;
                            return false;
                        }

                    case ShopItemType.Crop:
                        if (StageScript.Instance.FarmData.CheckPlantCropPermissions(this, selectedShopItem, out failReason))
                        {
                            if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out _, out failReason)
                                && tile.CanPlant(out failReason))
                            {
                                availableAction = PlayerAvailableAction.BuyShopItem;
                                if (performWork)
                                {
                                    StartWorking(WorkType.Place, WorkableTiles, selectedShopItem);
                                }
                                return true;
                            }
                            // Plowing is a special case of crop planting
                            else if (failReason == FailedActionReason.LandNotPlowed)
                            {
                                if (StageScript.Instance.FarmData.Work(this, false, tile, WorkType.Plow, out failReason))
                                {
                                    availableAction = PlayerAvailableAction.Plow;
                                    if (performWork)
                                    {
                                        StartWorking(WorkType.Plow, WorkableTiles);
                                    }

                                    return true;
                                }
                                else
                                {
                                    availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                    return false;
                                }
                            }
                            else
                            {
                                availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                return false;
                            }
                        }
                        else
                        {
                            availableAction = PlayerAvailableAction.BuyShopItemDenied;
                            return false;
                        }
                }

                break;
            }

            // ================ MOVING ================
            case ControlStates.Moving:
            {
                // With no selected items, the switch exits to the default shop action.
                if (moveItems.Count == 0)
                {
                    break;
                }

                MoveItemData moveItem = moveItems[0];

                // Special ammenity: Auto change the the move point to teleports for easy teleport building
                if (!tile.IsEmpty)
                {
                    // When standing on a teleport building or a spawn point other than the item
                    // being moved, interaction teleports instead of placing. Other contents fall
                    // through to the placement logic.
                    if (moveItem.itemType != MoveItemData.ItemType.FarmTile || moveItem.farmTile.Contents != tile.Contents)
                    {
                        switch (tile.Contents.Category)
                        {
                            case FarmTileContentsType.Building:
                                BuildingTileContents farmBuilding = (BuildingTileContents)tile.Contents;

                                if (farmBuilding.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport
                                    && CheckPermissions(farmBuilding.Building.RequiredPermissions(out SpecificPermissionActions necessaryPermission), necessaryPermission, out failReason))
                                {
                                    bool canInteract = farmBuilding.Building.CanInteract(this, out failReason);

                                    availableAction = canInteract ? PlayerAvailableAction.Teleport : PlayerAvailableAction.TeleportDenied;

                                    if (canInteract)
                                    {
                                        if (openShop)
                                        {
                                            ShowTeleportDialog(farmBuilding.Building);
                                        }
                                        return true;
                                    }
                                    return false;
                                }

                                break;

                            case FarmTileContentsType.InternalBuilding:
                                InternalBuildingTileContents farmInternalBuilding = (InternalBuildingTileContents)tile.Contents;
                                InternalBuildingTypes internalType = farmInternalBuilding.Building.InternalType;
                                switch (internalType)
                                {
                                    case InternalBuildingTypes.SpawnPoint:
                                        availableAction = PlayerAvailableAction.Teleport;
                                        failReason = FailedActionReason.None;
                                        if (openShop)
                                        {
                                            ShowTeleportDialog(farmInternalBuilding.BaseBuilding);
                                        }
                                        return true;
                                }
                                break;

                        }
                    }
                }

                switch (moveItem.itemType)
                {
                    case MoveItemData.ItemType.Fence:
                        if (moveItem.fence != null)
                        {
                            if (CheckPermissions(PlayerPermissions.Full, out failReason))
                            {
                                availableAction = PlayerAvailableAction.Move;

                                // The destination border is the one the player faces, and
                                // extraRotation parity picks the flip.
                                FarmTileId ftId = StageScript.Instance.FarmData.GetPosToBorder(transform.position, OrientationRotation, out Border b);
                                bool flip = (extraRotation % 2) == 1;

                                if (StageScript.Instance.FarmData.CanMoveFence(
                                        this,
                                        moveItem.fence,
                                        ftId,
                                        b,
                                        out failReason))
                                {
                                    availableAction = PlayerAvailableAction.Move;
                                    if (performWork)
                                    {
                                        if (UsingVehicle)
                                        {
                                            SwitchVehicle(true);
                                        }
                                        else
                                        {
                                            // The item leaves the selection as soon as its move
                                            // work starts, not when the work completes.
                                            StartMoving(moveItem.fence, tile, b, flip);
                                            RemoveMoveItem(0);
                                            if (moveItems.Count == 0)
                                            {
                                                EndMoveOrRecycle();
                                            }
                                        }
                                    }
                                    return true;
                                }
                            }
                            availableAction = PlayerAvailableAction.MoveDenied;
                            return false;
                        }
                        break;

                    case MoveItemData.ItemType.FarmTile:
                        if (moveItem.farmTile != null)
                        {
                            if (CheckPermissions(PlayerPermissions.Full, out failReason))
                            {

                                if (!moveItem.farmTile.IsEmpty)
                                {
                                    // Buildings are checked against their footprint at the player
                                    // position with the placement rotation.
                                    if (moveItem.farmTile.Contents is BaseBuildingTileContents)
                                    {
                                        if (StageScript.Instance.FarmData.CanMoveBuilding(
                                                                    ((BaseBuildingTileContents)moveItem.farmTile.Contents).BaseBuilding,
                                                                    transform.position,
                                                                    PlacementRotation,
                                                                    out FarmTile toTile,
                                                                    out failReason))
                                        {
                                            availableAction = PlayerAvailableAction.Move;
                                            if (performWork)
                                            {
                                                if (UsingVehicle)
                                                {
                                                    SwitchVehicle(true);
                                                }
                                                else
                                                {
                                                    StartMoving(moveItem.farmTile, toTile);
                                                    RemoveMoveItem(0);
                                                    if (moveItems.Count == 0)
                                                    {
                                                        EndMoveOrRecycle();
                                                    }
                                                }
                                            }
                                            return true;
                                        }
                                        else
                                        {
                                            availableAction = PlayerAvailableAction.MoveDenied;
                                            return false;
                                        }
                                    }
                                    else if (moveItem.farmTile.Contents is FarmCrop)
                                    {
                                        // Crops can only go onto an empty plowed tile.
                                        if (currentTile.IsEmpty && currentTile.Floor == FarmTileState.Plow)
                                        {
                                            availableAction = PlayerAvailableAction.Move;
                                            if (performWork)
                                            {
                                                StartMoving(moveItem.farmTile, currentTile);
                                                RemoveMoveItem(0);
                                                if (moveItems.Count == 0)
                                                {
                                                    EndMoveOrRecycle();
                                                }
                                            }
                                            return true;
                                        }
                                        else
                                        {
                                            availableAction = PlayerAvailableAction.MoveDenied;
                                            failReason = FailedActionReason.LandNotEmpty;
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        // Other contents need an empty grass tile.
                                        if (currentTile.IsEmpty && currentTile.IsGrass)
                                        {
                                            availableAction = PlayerAvailableAction.Move;
                                            if (performWork)
                                            {
                                                StartMoving(moveItem.farmTile, currentTile);
                                                RemoveMoveItem(0);
                                                if (moveItems.Count == 0)
                                                {
                                                    EndMoveOrRecycle();
                                                }
                                            }
                                            return true;
                                        }
                                        else
                                        {
                                            availableAction = PlayerAvailableAction.MoveDenied;
                                            failReason = FailedActionReason.LandNotEmpty;
                                            return false;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                availableAction = PlayerAvailableAction.MoveDenied;
                                return false;
                            }
                        }
                        break;
                }

                // Moving reaches here when the item type has no branch or its reference is null.
                availableAction = PlayerAvailableAction.MoveDenied;
                failReason = FailedActionReason.NoTile;
                return false;
            }
        }

        // DEFAULT ACTION
        availableAction = PlayerAvailableAction.Shop;
        if (openShop)
        {
            Shop(true);
        }
        failReason = FailedActionReason.None;
        return false;
    }

    /// <summary>
    /// The whole selection is confirmed at once. The dialog ignores the confirmation setting, so
    /// mass recycle always asks first.
    /// </summary>
    private bool MassRecycleContextualAction(bool performWork, out PlayerAvailableAction availableAction, out FailedActionReason failReason)
    {
        if (moveItems.Count == 0)
        {
            availableAction = PlayerAvailableAction.RecycleDenied;
            failReason = FailedActionReason.NoTile;
            return false;
        }

        if (CheckPermissions(PlayerPermissions.Full, out failReason))
        {
            availableAction = PlayerAvailableAction.Recycle;
            if (performWork)
            {
                if (UsingVehicle)
                {
                    SwitchVehicle(true);
                }
                else
                {
                    ShowRecycleConfirmationDialog(moveItems.Count, StartMassRecycle, true);
                }
            }
            return true;
        }

        availableAction = PlayerAvailableAction.RecycleDenied;
        return false;
    }

    // Mass recycle can only start its animation in a tile with a valid tile and doing animation
    private void StartMassRecycle()
    {
        // The work animation needs an anchor tile. Without a current tile, the first selected
        // item's tile is used: for a fence, its safe tile; for an appliance, its decoration's
        // top-left tile. With no tile found, nothing starts.
        if (IsInHouse)
        {
            HouseTile tile = currentHouseTile;
            if (tile == null && moveItems.Count > 0)
            {
                switch (moveItems[0].itemType)
                {
                    case MoveItemData.ItemType.Appliance:
                        tile = moveItems[0].appliance.Decoration.HouseData.GetTile(moveItems[0].appliance.Decoration.TopLeftTile);
                        break;
                    case MoveItemData.ItemType.HouseTile:
                        tile = moveItems[0].houseTile;
                        break;
                }
            }
            if (tile != null)
            {
                StartWorkingHouse(WorkType.MassRecycle, tile);
            }
        }
        else
        {
            FarmTile tile = currentTile;
            if (tile == null && moveItems.Count > 0)
            {
                switch (moveItems[0].itemType)
                {
                    case MoveItemData.ItemType.FarmTile:
                        tile = moveItems[0].farmTile;
                        break;
                    case MoveItemData.ItemType.Fence:
                        tile = StageScript.Instance.FarmData.GetFenceSafeTile(moveItems[0].fence, out _);
                        break;
                }
            }
            if (tile != null)
            {
                StartWorking(WorkType.MassRecycle, tile);
            }
        }
    }

    /// <summary>
    /// Called from PerformWork when the mass recycle work finishes. It iterates over a copy because
    /// each recycle can fire a subscribed handler that removes items from moveItems while the loop
    /// runs.
    /// </summary>
    private void PerformMassRecycle()
    {
        // Each item is sent or applied as its own single-tile work; the two lists are reused
        // wrappers, cleared before each item.
        var l = new List<FarmTile>();

        var l2 = new List<HouseTile>();

        var moveItemsCopy = new List<MoveItemData>(moveItems);
        for (int i = 0; i < moveItemsCopy.Count; i++)
        {
            var moveItem = moveItemsCopy[i];
            switch (moveItem.itemType)
            {
                case MoveItemData.ItemType.Fence:
                    if (moveItem.fence != null)
                    {
                        if (CheckPermissions(PlayerPermissions.Full, out FailedActionReason failReason))
                        {
                            // To calculate the true tile, we first get the fence safe tile
                            FarmTile tile = StageScript.Instance.FarmData.GetFenceSafeTile(moveItem.fence, out Border border);
                            // Then we wrap the tile in a list so we can send it trough the network

                            l.Clear();
                            l.Add(tile);

                            if (StageScript.Instance.IsOnline)
                            {
                                // A fence is recycled through its safe tile, with the border
                                // passed as the rotation argument.
                                StageScript.Instance.NetworkLogic.SendPerformWork(this, WorkType.Recycle, null, l, (int)border, UsingVehicle);
                            }
                            else
                            {
                                StageScript.Instance.FarmData.Work(this, true, tile, WorkType.Recycle, out failReason, rotation: (int)border);
                            }
                        }
                    }
                    break;
                case MoveItemData.ItemType.FarmTile:
                    if (moveItem.farmTile != null)
                    {
                        if (CheckPermissions(PlayerPermissions.Full, out FailedActionReason failReason))
                        {
                            // Farm tiles are skipped when they have been emptied or can no longer
                            // be recycled by the time the work finishes.
                            if (!moveItem.farmTile.IsEmpty && moveItem.farmTile.Contents.CanBeRecycled)
                            {
                                l.Clear();
                                l.Add(moveItem.farmTile);

                                if (StageScript.Instance.IsOnline)
                                {
                                    StageScript.Instance.NetworkLogic.SendPerformWork(this, WorkType.Recycle, null, l, -1, UsingVehicle);
                                }
                                else
                                {
                                    StageScript.Instance.FarmData.Work(
                                        this,
                                        true,
                                        moveItem.farmTile,
                                        WorkType.Recycle,
                                        out failReason);
                                }
                            }
                        }
                    }
                    break;
                case MoveItemData.ItemType.HouseTile:
                    if (moveItem.houseTile != null)
                    {
                        if (CheckPermissions(PlayerPermissions.Full, out FailedActionReason failReason))
                        {
                            if (!moveItem.houseTile.IsEmptyAny && moveItem.houseTile.ContentsAny.CanBeRecycled)
                            {
                                l2.Clear();
                                l2.Add(moveItem.houseTile);

                                if (StageScript.Instance.IsOnline)
                                {
                                    StageScript.Instance.NetworkLogic.SendPerformWorkHouse(this, WorkType.Recycle, null, l2, -1);
                                }
                                else
                                {
                                    moveItem.houseTile.HouseData.Work(
                                        this,
                                        true,
                                        moveItem.houseTile,
                                        WorkType.Recycle,
                                        out failReason);
                                }
                            }
                        }
                    }
                    break;
                case MoveItemData.ItemType.Appliance:
                    if (moveItem.appliance != null)
                    {
                        if (CheckPermissions(PlayerPermissions.Full, out FailedActionReason failReason))
                        {
                            HouseTile tile = moveItem.appliance.Decoration.HouseData.GetTile(moveItem.appliance.Decoration.TopLeftTile);
                            l2.Clear();
                            l2.Add(tile);

                            if (StageScript.Instance.IsOnline)
                            {
                                // An appliance is identified by its decoration's top-left tile
                                // plus its slot index.
                                StageScript.Instance.NetworkLogic.SendPerformWorkHouse(this, WorkType.Recycle, null, l2, moveItem.appliance.SlotIndex);
                            }
                            else
                            {
                                moveItem.appliance.Decoration.HouseData.Work(
                                    this,
                                    true,
                                    tile,
                                    WorkType.Recycle,
                                    out failReason,
                                    rotation: moveItem.appliance.SlotIndex);
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Single recycle. With doIt, tiles are refreshed in recycle mode and a confirmation leads to
    /// the work; without it, the method only reports whether recycling is possible. A faced fence
    /// comes first, then an empty tile's recyclable floor, then the contents.
    /// </summary>
    private bool Recycle(bool doIt, out FailedActionReason failReason)
    {
        if (doIt)
        {
            UpdateTiles(true);
        }

        FarmTile tile = currentTile;
        failReason = FailedActionReason.None;

        if (tile == null)
        {
            return false;
        }

        FarmTileId tileId = StageScript.Instance.FarmData.GetPosToBorder(transform.position, OrientationRotation, out Border fenceBorder);

        FarmFence fence = StageScript.Instance.FarmData.GetFence(tileId, fenceBorder);
        // On foot, a faced fence always takes priority. In a vehicle, the fence is chosen only
        // when the tile is empty and its floor cannot be recycled.
        if (fence != null && (!UsingVehicle || tile.IsEmpty && !tile.CanRecycle()))
        {
            // Try to remove the fence first
            if (CheckPermissions(PlayerPermissions.Full, out failReason))
            {
                if (doIt)
                {
                    ShowRecycleConfirmationDialog(fence.Definition, () => StartWorking(WorkType.Recycle, tile, (int)fenceBorder));
                }
                return true;
            }

            return false;
        }

        if (tile.IsEmpty)
        {
            if (tile.CanRecycle())
            {
                if (CheckPermissions(PlayerPermissions.Full, out failReason))
                {
                    if (StageScript.Instance.FarmData.Work(
                            this,
                            false,
                            tile,
                            WorkType.Recycle,
                            out failReason))
                    {
                        if (doIt)
                        {
                            // A multi-tile vehicle recycle copies the workable tiles, because the
                            // live list is rebuilt every frame while the dialog is open.
                            if (UsingVehicle
                                && WorkableTiles.Count > 1)
                            {
                                var workableTilesCopy = new List<FarmTile>(WorkableTiles);
                                ShowRecycleConfirmationDialog(workableTilesCopy.Count, () => StartWorking(WorkType.Recycle, workableTilesCopy, -1), false);
                            }
                            else
                            {
                                ShowRecycleConfirmationDialog(null, () => StartWorking(WorkType.Recycle, tile, -1));
                            }
                        }
                        return true;
                    }

                    return false;
                }
            }

            return false;
        }
        else
        {
            // Try to recycle a farm object
            if (CheckPermissions(PlayerPermissions.Full, out failReason))
            {
                // Contents that cannot be recycled return false with no reason, so no message is
                // shown.
                if (tile.Contents.CanBeRecycled)
                {
                    if (StageScript.Instance.FarmData.Work(
                            this,
                            false,
                            tile,
                            WorkType.Recycle,
                            out failReason))
                    {
                        if (doIt)
                        {
                            if (UsingVehicle
                               && WorkableTiles.Count > 1)
                            {
                                var workableTilesCopy = new List<FarmTile>(WorkableTiles);
                                ShowRecycleConfirmationDialog(workableTilesCopy.Count, () => StartWorking(WorkType.Recycle, workableTilesCopy, -1), false);
                            }
                            else
                            {
                                ShowRecycleConfirmationDialog(tile.Contents.ShopItemDefinition, () => StartWorking(WorkType.Recycle, tile, -1));
                            }
                        }
                        failReason = FailedActionReason.None;
                        return true;
                    }

                    return false;
                }

                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// House single recycle. An appliance on a surface decoration is offered before the decoration
    /// itself; otherwise the tile's contents are recycled after a HouseData check.
    /// </summary>
    private bool RecycleHouse(bool doIt, out FailedActionReason failReason)
    {
        if (doIt)
        {
            UpdateHouseTiles(true);
        }

        HouseTile tile = currentHouseTile;
        failReason = FailedActionReason.None;

        if (tile == null)
        {
            return false;
        }

        if (tile.IsEmptyAny)
        {
            return false;
        }

        if (CheckPermissions(PlayerPermissions.Full, out failReason))
        {
            HouseTileContents cnt = tile.ContentsAny;
            if (cnt.Category == HouseTileContentsType.Decoration)
            {
                HouseDecoration d = (HouseDecoration)cnt.BaseFurniture;
                if (d.Definition.IsSurface)
                {
                    HouseAppliance app = d.GetClosestUsedAppliance(transform.position - GameGlobals.House_BaseChunkPosition(houseSlot));

                    if (app != null)
                    {
                        if (doIt)
                        {
                            // The work uses currentHouseTile at confirmation time, not the tile
                            // captured here.
                            ShowRecycleConfirmationDialog(app.Definition, () => StartWorkingHouse(WorkType.Recycle, currentHouseTile, app.SlotIndex));
                        }
                        failReason = FailedActionReason.None;

                        return true;
                    }
                }
            }

            if (cnt.CanBeRecycled)
            {
                if (tile.HouseData.Work(
                        this,
                        false,
                        tile,
                        WorkType.Recycle,
                        out failReason))
                {
                    if (doIt)
                    {
                        ShowRecycleConfirmationDialog(cnt.Definition, () => StartWorkingHouse(WorkType.Recycle, currentHouseTile, -1));
                    }
                    failReason = FailedActionReason.None;
                    return true;
                }

                return false;
            }

            return false;
        }
        return false;
    }

    /// <summary>
    /// Multi-item confirmation. ignoreConfig forces the dialog; otherwise the dialog is shown only
    /// when the configuration asks for recycle confirmations, and the action runs at once when it
    /// does not.
    /// </summary>
    private void ShowRecycleConfirmationDialog(int itemCount, Action recycleAction, bool ignoreConfig = false)
    {
        if (ignoreConfig || Config.GameConfig.GameConfigSection.ShowRecycleConfirm)
        {
            ShowConfirmationDialog(
                Localization.Get("RecycleConfirmTitle"),
                String.Format(Localization.Get("RecycleConfirmMultiTileText"), itemCount),
                recycleAction);
        }
        else
        {
            recycleAction();
        }
    }

    /// <summary>
    /// The room material is sent online only after the base change has succeeded.
    /// </summary>
    public override bool SetHouseRoomMaterial(HouseBuilding house, int roomIndex, HouseRoomMaterialDefinition definition, out FailedActionReason failReason)
    {
        if (base.SetHouseRoomMaterial(house, roomIndex, definition, out failReason))
        {
            if (StageScript.Instance.IsOnline)
            {
                StageScript.Instance.NetworkLogic.SendSetRoomMaterial(this, house, roomIndex, definition);
            }
            return true;
        }
        return false;
    }

    private void ShowRecycleConfirmationDialog(ShopItemDefinition itemDefinition, Action recycleAction)
    {
        // Houses, and buildings flagged as important, are always confirmed, whatever the
        // configuration says.
        bool importantObject = false;

        if (itemDefinition is HouseDefinition) importantObject = true;

        if (itemDefinition is BuildingDefinition && ((BuildingDefinition)itemDefinition).IsImportantBuilding) importantObject = true;

        if (importantObject || Config.GameConfig.GameConfigSection.ShowRecycleConfirm)
        {
            // A null definition means a bare floor tile and uses the generic tile text.
            if (itemDefinition == null)
            {
                ShowConfirmationDialog(
                    Localization.Get("RecycleConfirmTitle"),
                    Localization.Get("RecycleConfirmTileText"),
                    recycleAction);
            }
            else if (itemDefinition is FarmItemDefinition)
            {
                var item = itemDefinition as FarmItemDefinition;
                // Recycling a house asks twice: the first dialog's confirm opens a second
                // confirmation before the action runs.
                if (item is HouseDefinition)
                {
                    ShowConfirmationDialog(
                        Localization.Get("RecycleConfirmTitle"),
                        string.Format(
                            Localization.Get("RecycleConfirmItemText"),
                            "<color=#AB1836>" + FarmHelper.GetSnippet(item.Category).Replace("/>", " tint=1/>")
                                + " " + Localization.Get(itemDefinition.FullId) + "</color>"),
                        () => ShowConfirmationDialog(
                        Localization.Get("RecycleConfirmTitle"),
                        Localization.Get("RecycleHouseConfirmItemText"),
                        recycleAction));
                }
                else
                {
                    ShowConfirmationDialog(
                        Localization.Get("RecycleConfirmTitle"),
                        string.Format(
                            Localization.Get("RecycleConfirmItemText"),
                            "<color=#AB1836>" + FarmHelper.GetSnippet(item.Category).Replace("/>", " tint=1/>")
                                + " " + Localization.Get(itemDefinition.FullId) + "</color>"),
                        recycleAction);
                }
            }
            else if (itemDefinition is HouseItemDefinition)
            {
                var item = itemDefinition as HouseItemDefinition;
                ShowConfirmationDialog(
                    Localization.Get("RecycleConfirmTitle"),
                    string.Format(
                            Localization.Get("RecycleConfirmItemText"),
                            "<color=#AB1836>" + FarmHelper.GetSnippet(item.Category).Replace("/>", " tint=1/>")
                                + " " + Localization.Get(itemDefinition.FullId) + "</color>"),
                    recycleAction);
            }
            else
            {
                // A definition of any other type skips the dialog and recycles at once.
                recycleAction();
            }
        }
        else
        {
            recycleAction();
        }
    }

    /// <summary>
    /// The price shown is computed from the number of chunks already unlocked. Confirming starts
    /// Harvest work on the chunk's tile.
    /// </summary>
    private void ShowChunkUnlockConfirmationDialog(FarmTile farmTile)
    {
        ShowConfirmationDialog(
            Localization.Get("ChunkUnlockConfirmTitle"),
            string.Format(Localization.Get("ChunkUnlockConfirmText"), GameGlobals.ChunkPrice(StageScript.Instance.FarmData.UnlockedChunks).ToString()),
            () => StartWorking(WorkType.Harvest, farmTile));
    }

    /// <summary>
    /// When dialogs cannot open, nothing happens and the action never runs. Confirming resumes at
    /// once and then runs the action; cancelling resumes at the end of the frame.
    /// </summary>
    private void ShowConfirmationDialog(string title, string text, Action confirmationAction)
    {
        if (!StageScript.Instance.CanOpenDialogs(this, out _))
        {
            return;
        }

        StageScript.Instance.Busy(this, BusyStates.Dialog);

        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
        {
            StageScript.Instance.ShowDialogPanel(this, title, text, true, (bool b) =>
            {
                if (b)
                {
                    StageScript.Instance.Resume();
                    confirmationAction();
                }
                else
                {
                    StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
                    {
                        StageScript.Instance.Resume();
                    }));
                }
            });
        }));
    }

    /// <summary>
    /// House contextual action. Shops and doors open on release, and work starts on press or hold.
    /// Only the middle contents layer is checked in Default mode.
    /// </summary>
    private bool HouseContextualAction(bool performWork, bool released, out FailedActionReason failReason, out PlayerAvailableAction availableAction)
    {
        HouseTile tile = currentHouseTile;
        if (tile == null)
        {
            switch (ControlState)
            {
                case ControlStates.Default:
                    // With no tile in front of the player, Default offers the house shop when the
                    // player holds Build permission.
                    if (CheckPermissions(PlayerPermissions.Build, out failReason))
                    {
                        availableAction = PlayerAvailableAction.Shop;
                        if (released)
                        {
                            ShopHouse();
                        }

                        failReason = FailedActionReason.None;
                        return true;
                    }

                    availableAction = PlayerAvailableAction.BuyShopItemDenied;
                    return false;

                case ControlStates.Moving:
                    failReason = FailedActionReason.NoTile;
                    availableAction = PlayerAvailableAction.MoveDenied;
                    return false;

                case ControlStates.Planting:
                    failReason = FailedActionReason.NoTile;
                    availableAction = PlayerAvailableAction.BuyShopItemDenied;
                    return false;
            }
        }

        switch (ControlState)
        {
            // ================ DEFAULT ================
            case ControlStates.Default:
            {
                if (!tile.IsEmptyMid)
                {
                    switch (tile.ContentsMid.Category)
                    {
                        case HouseTileContentsType.InternalBuilding:
                            HouseInternalBuilding internalBuilding = (HouseInternalBuilding)tile.ContentsMid.BaseFurniture;
                            HouseInternalBuildingDefinition.HouseInternalBuildingType internalType = internalBuilding.Definition.InternalBuildingType;
                            switch (internalType)
                            {
                                case HouseInternalBuildingDefinition.HouseInternalBuildingType.Door:
                                    // A door exits the house on release.
                                    availableAction = PlayerAvailableAction.Teleport;
                                    failReason = FailedActionReason.None;
                                    if (released)
                                    {
                                        ExitHouse();
                                    }
                                    return true;
                            }
                            break;
                        case HouseTileContentsType.Decoration:
                            HouseDecorationTileContents decorationContents = (HouseDecorationTileContents)tile.ContentsMid;

                            if (decorationContents.Decoration.Definition.IsInteractable)
                            {
                                failReason = FailedActionReason.None;
                                availableAction = PlayerAvailableAction.Interact;

                                if (performWork || released)
                                {
                                    if (decorationContents.Decoration.Definition.IsGesture && UsingVehicle && performWork)
                                    {
                                        SwitchVehicle(true);
                                    }
                                    else
                                    {
                                        // Both the press and release flags are passed to the
                                        // decoration, which decides what each does.
                                        var ret = decorationContents.Decoration.Interact(this, performWork, released);
                                        if (ret)
                                        {
                                            OnDecorationInteract?.Invoke(decorationContents.Decoration);
                                        }
                                    }
                                }
                                return true;
                            }

                            break;
                        case HouseTileContentsType.Tool:
                            HouseToolTileContents toolContents = (HouseToolTileContents)tile.ContentsMid;

                            HouseTool.ToolStates toolState = toolContents.Tool.State;
                            switch (toolState)
                            {
                                case HouseTool.ToolStates.Idle:
                                    // An idle tool opens its recipe choice on release.
                                    if (toolContents.Tool.Interact(this, performWork, released, out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.AdvanceJob;
                                        return true;
                                    }
                                    else
                                    {
                                        availableAction = PlayerAvailableAction.AdvanceJobDenied;
                                        return false;
                                    }

                                default:
                                    bool canInteract = toolContents.Tool.CanInteract(this, out failReason);
                                    if (canInteract)
                                    {
                                        // A busy tool that is ready is harvested; otherwise its
                                        // recipe is advanced.
                                        if (toolContents.Tool.IsReadyToHarvest)
                                        {
                                            availableAction = PlayerAvailableAction.SellResources;
                                        }
                                        else
                                        {
                                            availableAction = PlayerAvailableAction.AdvanceJob;
                                        }

                                        if (performWork)
                                        {
                                            if (UsingVehicle)
                                            {
                                                SwitchVehicle(true);
                                            }
                                            else
                                            {
                                                StartWorkingHouse(toolContents.Tool.IsReadyToHarvest ? WorkType.Harvest : WorkType.Recipe, tile);
                                            }
                                        }

                                        return true;
                                    }
                                    else
                                    {
                                        availableAction = PlayerAvailableAction.AdvanceJobDenied;
                                        return false;
                                    }
                            }
                    }
                }

                break;
            }

            // ================ PLANTING ================
            case ControlStates.Planting:
            {
                switch (selectedHouseShopItem.Category)
                {
                    case HouseItemType.Tools:
                    case HouseItemType.Decoration:
                    case HouseItemType.InternalBuilding:
                        if (CheckPermissions(PlayerPermissions.Full, out failReason))
                        {
                            // Price and placement are both checked. Placement uses the point ahead
                            // of the player, and CanPlaceFurniture returns the anchor tile.
                            if (StageScript.Instance.FarmData.CanBuy(this, selectedHouseShopItem, house.HouseData, out _, out failReason)
                                && House.HouseData.CanPlaceFurniture(selectedHouseShopItem as HouseFurnitureDefinition, HousePlacementPosition, PlacementRotation, houseSlot, out tile, out failReason))
                            {
                                availableAction = PlayerAvailableAction.BuyShopItem;

                                if (performWork)
                                {
                                    if (UsingVehicle)
                                    {
                                        SwitchVehicle(true);
                                    }
                                    else
                                    {
                                        StartWorkingHouse(WorkType.Place, tile, PlacementRotation, selectedHouseShopItem);
                                    }
                                }

                                return true;
                            }

                            availableAction = PlayerAvailableAction.BuyShopItemDenied;
                            return false;
                        }

                        availableAction = PlayerAvailableAction.BuyShopItemDenied;
                        return false;
                    case HouseItemType.Appliance:
                        if (CheckPermissions(PlayerPermissions.Full, out failReason))
                        {
                            if (StageScript.Instance.FarmData.CanBuy(this, selectedHouseShopItem, house.HouseData, out _, out failReason))
                            {
                                // An appliance needs a surface decoration with a free slot on the
                                // faced tile; anything else is refused.
                                if (!tile.IsEmptyMid && tile.ContentsMid.BaseFurniture.Definition.Category == HouseItemType.Decoration)
                                {
                                    HouseDecoration deco = (HouseDecoration)tile.ContentsMid.BaseFurniture;
                                    if (!deco.Definition.IsSurface || !deco.HasFreeApplianceSlots)
                                    {
                                        failReason = FailedActionReason.NotEnoughSpace;
                                        availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                        return false;
                                    }
                                    else
                                    {
                                        availableAction = PlayerAvailableAction.BuyShopItem;

                                        if (performWork)
                                        {
                                            if (UsingVehicle)
                                            {
                                                SwitchVehicle(true);
                                            }
                                            else
                                            {
                                                var freeSlot = deco.GetClosestFreeApplianceSlot(transform.position - GameGlobals.House_BaseChunkPosition(houseSlot));

                                                // The closest free slot and the extra rotation,
                                                // reduced modulo 4, are packed into the rotation
                                                // argument.
                                                StartWorkingHouse(WorkType.Place, tile, ApplianceHelper.EncodeApplianceSlot(freeSlot, extraRotation % 4), selectedHouseShopItem);
                                            }
                                        }

                                        return true;
                                    }
                                }
                                else
                                {
                                    failReason = FailedActionReason.TileEmpty;
                                    availableAction = PlayerAvailableAction.BuyShopItemDenied;
                                    return false;
                                }
                            }

                            availableAction = PlayerAvailableAction.BuyShopItemDenied;
                            return false;
                        }

                        availableAction = PlayerAvailableAction.BuyShopItemDenied;
                        return false;
                }

                break;
            }

            // ================ MOVING ================
            case ControlStates.Moving:
            {
                if (moveItems.Count == 0)
                {
                    break;
                }

                MoveItemData moveItem = moveItems[0];
                switch (moveItem.itemType)
                {
                    case MoveItemData.ItemType.HouseTile:
                        if (moveItem.houseTile != null)
                        {
                            if (CheckPermissions(PlayerPermissions.Full, out failReason))
                            {
                                if (!moveItem.houseTile.IsEmptyAny)
                                {
                                    // Furniture is checked at the point ahead of the player with
                                    // the placement rotation, and the check returns the
                                    // destination tile.
                                    if (House.HouseData.CanMoveFurniture(
                                            moveItem.houseTile.ContentsAny.BaseFurniture,
                                            HousePlacementPosition,
                                            PlacementRotation,
                                            houseSlot,
                                            out HouseTile toTile,
                                            out failReason))
                                    {
                                        availableAction = PlayerAvailableAction.Move;
                                        if (performWork)
                                        {
                                            if (UsingVehicle)
                                            {
                                                SwitchVehicle(true);
                                            }
                                            else
                                            {
                                                StartMoving(moveItem.houseTile, toTile);
                                                RemoveMoveItem(0);
                                                if (moveItems.Count == 0)
                                                {
                                                    EndMoveOrRecycle();
                                                }
                                            }
                                        }
                                        return true;
                                    }
                                    else
                                    {
                                        availableAction = PlayerAvailableAction.MoveDenied;
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            availableAction = PlayerAvailableAction.MoveDenied;
                            failReason = FailedActionReason.NoTile;
                            return false;
                        }
                        break;
                    case MoveItemData.ItemType.Appliance:
                        if (moveItem.appliance != null)
                        {
                            if (CheckPermissions(PlayerPermissions.Full, out failReason))
                            {
                                // The appliance target slot is chosen from the player's position
                                // relative to the house slot base.
                                if (House.HouseData.CanMoveAppliance(
                                        this,
                                        moveItem.appliance,
                                        currentHouseTileId,
                                        transform.position - GameGlobals.House_BaseChunkPosition(houseSlot),
                                        out int newSlotIndex,
                                        out failReason))
                                {
                                    availableAction = PlayerAvailableAction.Move;

                                    if (performWork)
                                    {
                                        if (UsingVehicle)
                                        {
                                            SwitchVehicle(true);
                                        }
                                        else
                                        {
                                            StartMoving(moveItem.appliance, currentHouseTile, newSlotIndex, extraRotation % 4);
                                            RemoveMoveItem(0);
                                            if (moveItems.Count == 0)
                                            {
                                                EndMoveOrRecycle();
                                            }
                                        }
                                    }
                                    return true;
                                }
                                else
                                {
                                    availableAction = PlayerAvailableAction.MoveDenied;
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            availableAction = PlayerAvailableAction.MoveDenied;
                            failReason = FailedActionReason.NoTile;
                            return false;
                        }
                        break;
                }

                availableAction = PlayerAvailableAction.MoveDenied;
                failReason = FailedActionReason.NoTile;
                return false;
            }
        }

        // DEFAULT ACTION
        availableAction = PlayerAvailableAction.Shop;
        if (released)
        {
            ShopHouse();
        }
        failReason = FailedActionReason.None;
        return false;
    }

    // ================ WORK LOGIC ================
    public void StartWorking(WorkType workType, Logic.Farm.FarmTile workTile, FarmItemDefinition definition = null)
    {
        // tempList is shared across calls, so the single-tile list it wraps is only valid until
        // the next call that uses it.
        tempList.Clear();
        tempList.Add(workTile);
        StartWorking(workType, tempList, definition);
    }

    public void StartWorking(WorkType workType, Logic.Farm.FarmTile workTile, int rotation, FarmItemDefinition definition = null)
    {
        tempList.Clear();
        tempList.Add(workTile);
        StartWorking(workType, tempList, rotation, definition);
    }

    public void StartWorking(WorkType workType, List<Logic.Farm.FarmTile> workTiles, FarmItemDefinition definition = null)
    {
        // Without an explicit rotation, work uses the player's facing.
        StartWorking(workType, workTiles, OrientationRotation, definition);
    }

    public void StartWorking(WorkType workType, List<Logic.Farm.FarmTile> workTiles, int rotation, FarmItemDefinition definition = null)
    {
        // Only an idle player starts work, so any later call while working or gesturing is
        // dropped.
        if (state == PlayerState.Idle)
        {
            State = PlayerState.Working;

            FarmItemDefinition workItemDef = null;
            if (selectedShopItem != null)
            {
                workItemDef = selectedShopItem;
            }
            // The contents of the first tile, when present, override the shop selection when
            // choosing the duration.
            if (workTiles.Count > 0 && workTiles[0].Contents != null)
            {
                workItemDef = workTiles[0].Contents.ShopItemDefinition;
            }

            // The total and per-unit durations both depend on the work type, the item and whether
            // the vehicle is used.
            float unitaryDuration, workDuration = GameGlobals.WorkDuration(workType, workItemDef, UsingVehicle, out unitaryDuration);

            // workState keeps the tiles list reference. Update then reads StartTime, Duration and
            // AnimationDuration from it to time PerformWork and EndWork.
            workState.StartFarm(workType, definition, workTiles, Time.time, workDuration, unitaryDuration, rotation);
            workPerformed = false;

            if (StageScript.Instance.IsOnline)
            {
                StageScript.Instance.NetworkLogic.SendStartWork(this, workType, rotation, definition, workState.WorkTiles);
            }

            InvokeStartWork();
        }
    }

    /// <summary>
    /// workableTiles is reused as the [from, to] pair; it is rebuilt by the next tile refresh,
    /// which Update skips while the player is working.
    /// </summary>
    private void StartMoving(FarmTile fromTile, FarmTile toTile)
    {
        workableTiles.Clear();
        workableTiles.Add(fromTile);
        workableTiles.Add(toTile);

        StartWorking(WorkType.Move, workableTiles, PlacementRotation);
    }

    private void StartMoving(HouseTile fromTile, HouseTile toTile)
    {
        tempListHouse.Clear();
        tempListHouse.Add(fromTile);
        tempListHouse.Add(toTile);

        StartWorkingHouse(WorkType.Move, tempListHouse, PlacementRotation);
    }

    private void StartMoving(FarmFence fromFence, FarmTile toTile, Border fenceBorder, bool flip)
    {
        // The fence's current safe tile and border are found again here, so the move encodes both
        // the old and the new border with the flip.
        FarmTile fenceTile = StageScript.Instance.FarmData.GetFenceSafeTile(fromFence, out Border border);

        workableTiles.Clear();
        workableTiles.Add(fenceTile);
        workableTiles.Add(toTile);

        StartWorking(WorkType.MoveFence, workableTiles, BorderHelper.EncodeBorder_Move(border, fenceBorder, flip));
    }

    private void StartMoving(HouseAppliance fromAppliance, HouseTile toTile, int slotIndex, int rotation)
    {
        // The source tile is the decoration's top-left tile; the old slot, the new slot and the
        // rotation are encoded together.
        HouseTile fromTile = fromAppliance.Decoration.HouseData.GetTile(fromAppliance.Decoration.TopLeftTile);
        tempListHouse.Clear();
        tempListHouse.Add(fromTile);
        tempListHouse.Add(toTile);
        StartWorkingHouse(WorkType.MoveAppliance, tempListHouse, ApplianceHelper.EncodeApplianceMove(fromAppliance.SlotIndex, slotIndex, rotation));
    }

    // ========================= WORK =================================

    protected void PerformWork()
    {
        // Am I doing a massrecycle operation?
        if (workState.WorkType == WorkType.MassRecycle)
        {
            // Mass recycle applies every selected item itself and bypasses the per-site branches
            // below.
            PerformMassRecycle();
            workPerformed = true;
            return;
        }

        // If not, proceed normally
        if (workState.WorkSite == WorkStateInfo.WorkSites.Farm)
        {
            if (StageScript.Instance.IsOnline)
            {
                // Online, the work is sent with every workState field instead of being applied
                // locally.
                StageScript.Instance.NetworkLogic.SendPerformWork(this, workState.WorkType, workState.WorkItemDefinition, workState.WorkTiles, workState.WorkRotation, UsingVehicle);
            }
            else
            {
                PerformWork(workState.WorkType, workState.WorkItemDefinition, workState.WorkTiles, workState.WorkRotation, UsingVehicle);
            }
        }
        else
        {
            if (StageScript.Instance.IsOnline)
            {
                StageScript.Instance.NetworkLogic.SendPerformWorkHouse(this, workState.WorkType, workState.WorkHouseItemDefinition, workState.HouseTiles, workState.WorkRotation);
            }
            else
            {
                PerformWorkHouse(workState.WorkType, workState.WorkHouseItemDefinition, workState.HouseTiles, workState.WorkRotation);
            }
        }
        workPerformed = true;
    }

    protected override void EndWork()
    {
        // Runs the base cleanup and the network notice before any follow-up that could start new
        // work.
        base.EndWork();

        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendEndWork(this);
        }

        if (UsingVehicle && Fuel <= 1)
        {
            // The vehicle is left automatically once Fuel falls to 1 or less.
            SwitchVehicle();
        }

        // If we are in move mode, we pick a new item to move
        if (ControlState == ControlStates.Moving && moveItems.Count > 0)
        {
            // Announces the next item to move after one has been placed.
            OnStartMovingOrDeletingItem?.Invoke(GetNextMoveItem().Value, false);
        }

        // Exit planting mode after building a house
        var workType = workState.WorkType;
        if (ControlState == ControlStates.Planting && !IsInHouse && selectedShopItem is HouseDefinition && workType == WorkType.Place)
        {
            // Planting ends after a house is placed, but other items keep their selection for
            // repeated placement.
            ChangeSelectedItem(null);
        }

        // Finish the action properly
        if (input.InteractStatus)
        {
            // While interact is held, refill, harvest and planting-mode plow chain into the next
            // tile. The first call only evaluates, with every flag false; the second, as a press,
            // starts the work.
            if (workType == WorkType.Refill || workType == WorkType.Harvest || (ControlState == ControlStates.Planting && workType == WorkType.Plow))
            {
                UpdateTiles();
                if (ContextualAction(false, false, false))
                {
                    ContextualAction(true, false, false);
                }
            }
        }
    }


    // ========================= HOUSE WORK =================================
    public void StartWorkingHouse(WorkType workType, Logic.Farm.House.HouseTile workTile, HouseItemDefinition definition = null)
    {
        tempListHouse.Clear();
        tempListHouse.Add(workTile);
        StartWorkingHouse(workType, tempListHouse, definition);
    }

    public void StartWorkingHouse(WorkType workType, Logic.Farm.House.HouseTile workTile, int rotation, HouseItemDefinition definition = null)
    {
        tempListHouse.Clear();
        tempListHouse.Add(workTile);
        StartWorkingHouse(workType, tempListHouse, rotation, definition);
    }

    public void StartWorkingHouse(WorkType workType, List<Logic.Farm.House.HouseTile> workTiles, HouseItemDefinition definition = null)
    {
        // Without an explicit rotation, house work uses the player's facing.
        StartWorkingHouse(workType, workTiles, OrientationRotation, definition);
    }

    public void StartWorkingHouse(WorkType workType, List<Logic.Farm.House.HouseTile> workTiles, int rotation, HouseItemDefinition definition = null)
    {
        // House work likewise starts only from Idle, and the tile's contents override the shop
        // selection for the duration.
        if (state == PlayerState.Idle)
        {
            HouseItemDefinition workItemDef = null;
            if (selectedHouseShopItem != null)
            {
                workItemDef = selectedHouseShopItem;
            }
            if (workTiles.Count > 0 && workTiles[0].ContentsAny != null)
            {
                workItemDef = workTiles[0].ContentsAny.Definition;
            }

            // Recipe work runs as a location gesture at the tool, in slot 0 when the tool is
            // slotted and -1 otherwise; other work enters Working.
            if (workType == WorkType.Recipe && workTiles.Count > 0)
            {
                HouseToolTileContents cnt = (HouseToolTileContents)workTiles[0].ContentsAny;
                StartLocationGesture(cnt.Tool, cnt.Tool.Definition.IsSlotted ? 0 : -1, true);
            }
            else
            {
                State = PlayerState.Working;
            }

            float unitaryDuration, workDuration = GameGlobals.WorkDuration(workType, workItemDef, out unitaryDuration);

            workState.StartHouse(workType, definition, workTiles, Time.time, workDuration, unitaryDuration, rotation);
            workPerformed = false;

            if (StageScript.Instance.IsOnline)
            {
                StageScript.Instance.NetworkLogic.SendStartWorkHouse(this, workType, rotation, definition, workState.HouseTiles);
            }

            InvokeStartWork();
        }
    }

    /// <summary>
    /// The recipe is set and sent first; the work then starts on the tool's top-left tile.
    /// </summary>
    public override void StartRecipe(HouseTool tool, RecipeDefinition recipe)
    {
        base.StartRecipe(tool, recipe);

        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendStartRecipe(this, tool, recipe);
        }

        StartWorkingHouse(WorkType.Recipe, tool.HouseData.GetTile(tool.TopLeftTile));
    }

    // ================ MULTIPLAYER FUNCTIONS ================
    public int HouseSlot => houseSlot;
    public override void EnterHouse(HouseBuilding house)
    {
        // The house must be shown first, because ShowHouse returns the slot index that house
        // positions use.
        houseSlot = StageScript.Instance.ShowHouse(house);
        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendEnterHouse(this, house);
        }
        base.EnterHouse(house);
    }

    /// <summary>
    /// Hides the house once the exit finishes. The camera is turned to the player's facing with a
    /// closer distance and a shorter listener range indoors (0.7 and 4), and normal values outdoors
    /// (1 and 7).
    /// </summary>
    protected override void EndedHouseTransition(bool isInHouse)
    {
        if (!isInHouse)
        {
            StageScript.Instance.HideHouse(house);
        }
        base.EndedHouseTransition(isInHouse);
        if (isInHouse)
        {
            Vector2 eulerAngler = GameMath._XZ(transform.forward);
            eulerAngler.x *= -1.0f;
            controller.ThirdPersonCamera.SetRotation(GameMath.VectorAngle(eulerAngler) * Mathf.Rad2Deg);
            controller.ThirdPersonCamera.OverallDistanceFactor = 0.7f;
            controller.ThirdPersonCamera.ListenerMaxDistance = 4.0f;
            controller.ThirdPersonCamera.Reset();
        }
        else
        {
            Vector2 eulerAngles = GameMath._XZ(transform.forward);
            eulerAngles.x *= -1.0f;
            eulerAngles *= -1.0f;
            controller.ThirdPersonCamera.Reset();
            controller.ThirdPersonCamera.OverallDistanceFactor = 1f;
            controller.ThirdPersonCamera.ListenerMaxDistance = 7.0f;
            controller.ThirdPersonCamera.SetRotation(GameMath.VectorAngle(eulerAngles) * Mathf.Rad2Deg);
        }
    }

    // The animation is already complete when calling this function
    public override void ExitHouse()
    {
        // The network notice is sent before the base exit, as in EnterHouse.
        if (StageScript.Instance.IsOnline)
        {
            StageScript.Instance.NetworkLogic.SendExitHouse(this);
        }
        base.ExitHouse();
    }

    public void GuestbookSigned()
    {
        // Only raises the event; the signing itself happens elsewhere.
        OnGuestbookSigned?.Invoke();
    }

    /// <summary>
    /// A tagged union of one selectable item. itemType names the one reference field that is set,
    /// and every constructor nulls the other three.
    /// </summary>
    public struct MoveItemData
    {
        public ItemType itemType;
        public FarmTile farmTile;
        public FarmFence fence;
        public HouseTile houseTile;
        public HouseAppliance appliance;
        public MoveItemData(FarmTile tile)
        {
            this.itemType = ItemType.FarmTile;
            this.farmTile = tile;
            this.fence = null;
            this.houseTile = null;
            this.appliance = null;
        }

        public MoveItemData(FarmFence fence)
        {
            this.fence = fence;
            this.itemType = ItemType.Fence;
            this.farmTile = null;
            this.houseTile = null;
            this.appliance = null;
        }

        public MoveItemData(HouseAppliance appliance)
        {
            this.appliance = appliance;
            this.itemType = ItemType.Appliance;
            this.farmTile = null;
            this.fence = null;
            this.houseTile = null;
        }

        public MoveItemData(HouseTile tile)
        {
            this.fence = null;
            this.itemType = ItemType.HouseTile;
            this.farmTile = null;
            this.houseTile = tile;
            this.appliance = null;
        }

        public enum ItemType
        {
            FarmTile,
            Fence,
            HouseTile,
            Appliance
        }

    }

    /// <summary>
    /// Passed to Busy and raised with OnBusyStateChanged so listeners know which kind of screen
    /// holds the player.
    /// </summary>
    public enum BusyStates
    {
        Pause,
        Shop,
        Chat,
        Dialog
    }
    /// <summary>
    /// Default interacts, Planting places the selected shop item, Moving places picked items, and
    /// MassRecycle collects items to recycle together.
    /// </summary>
    public enum ControlStates
    {
        Default,
        Planting,
        Moving,
        MassRecycle
    }
}
