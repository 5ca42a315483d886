/*
 * Keeps one player's state machine in the state field; every change goes through State, which
 * stamps animationStartTime and raises OnStateChanged, and Update ends each timed state once
 * enough time has passed since that stamp. Gestures run Start, Gesture, End and then FinishGesture
 * back to Idle, and house transitions and vehicle switches likewise wait out a fixed duration.
 * Jobs are applied through DidPerformWork, which changes the farm, spends vehicle fuel and raises
 * OnPerformWork. Walking speeds are pushed to the controller whenever the vehicle or house flags
 * change, and SetSelection must run before the gesture and avatar members are used, as they read
 * the selection.
 */
using System;
using System.Collections.Generic;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using Logic.Farm.Contents;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// A player on the farm, local or remote: its state (idle, working, gesturing, jumping a fence,
/// switching vehicle, entering or leaving a house), the work it does on farm and house tiles, its
/// experience, effort, fuel and permissions, and the events that its views and HUD follow.
/// </summary>
public abstract class PlayerScript : MonoBehaviour
{
    /// <summary>
    /// The Start and End phases last as long as the gesture's start and end clips; the middle phase
    /// runs its clip once, or until ended when the gesture loops. The Work variants do the same for
    /// gestures made while working.
    /// </summary>
    public enum PlayerState
    {
        Idle = 0,
        Working = 1,
        JumpingFence = 2,
        SwitchingVehicle = 3,
        GestureStart = 4,
        Gesture = 5,
        GestureEnd = 6,
        HouseTransition = 7,
        WorkGestureStart = 8,
        WorkGesture = 9,
        WorkGestureEnd = 10
    }

    /// <summary>
    /// The job under way: what, on which tiles, when it started and how long it lasts.
    /// </summary>
    public class WorkStateInfo
    {
        /// <summary>
        /// Tells which of the two tile lists and item definitions the current job filled.
        /// </summary>
        public enum WorkSites
        {
            Farm,
            House
        }

        public WorkSites WorkSite { get; private set; }
        public WorkType WorkType { get; private set; }
        public FarmItemDefinition WorkItemDefinition { get; private set; }
        public HouseItemDefinition WorkHouseItemDefinition { get; private set; }
        /// <summary>
        /// The same list instance serves every job; Start clears it before each new job is copied
        /// in.
        /// </summary>
        public List<FarmTile> WorkTiles { get; } = new List<FarmTile>();
        public List<HouseTile> HouseTiles { get; } = new List<HouseTile>();
        public float StartTime { get; private set; }
        /// <summary>Seconds after the start when the work takes effect.</summary>
        public float Duration { get; private set; }
        /// <summary>Seconds after the start when the job ends.</summary>
        public float AnimationDuration { get; private set; }
        public int WorkRotation { get; private set; }

        /// <summary>
        /// Tiles are copied into the owned list, so the caller may reuse its own list, such as
        /// tempList, straight after the call.
        /// </summary>
        public void StartFarm(WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, float startTime, float duration, float animationDuration, int rotation)
        {
            Start(WorkSites.Farm, workType, startTime, duration, animationDuration, rotation);
            WorkItemDefinition = item;
            WorkTiles.AddRange(tiles);
        }

        public void StartHouse(WorkType workType, HouseItemDefinition item, List<HouseTile> tiles, float startTime, float duration, float animationDuration, int rotation)
        {
            Start(WorkSites.House, workType, startTime, duration, animationDuration, rotation);
            WorkHouseItemDefinition = item;
            HouseTiles.AddRange(tiles);
        }

        /// <summary>
        /// Clears both sites' items and tiles first, so a farm job leaves no house data from an
        /// earlier job behind, and the other way round.
        /// </summary>
        private void Start(WorkSites site, WorkType workType, float startTime, float duration, float animationDuration, int rotation)
        {
            WorkSite = site;
            WorkType = workType;
            StartTime = startTime;
            Duration = duration;
            AnimationDuration = animationDuration;
            WorkRotation = rotation;
            WorkItemDefinition = null;
            WorkHouseItemDefinition = null;
            WorkTiles.Clear();
            HouseTiles.Clear();
        }
    }

    /// <summary>
    /// Fetched in Awake from the same object; it may be null, which
    /// updateCharacterControllerParameters checks for.
    /// </summary>
    protected MilkThirdPersonController controller;
    protected PlayerSelection selection;
    protected PlayerState state = PlayerState.Idle;
    protected WorkStateInfo workState = new WorkStateInfo();
    /// <summary>
    /// Set once a job's work has been applied to the farm or house.
    /// </summary>
    protected bool workPerformed;
    protected HouseBuilding house;
    protected Vector3 previousPosition;
    /// <summary>
    /// When the current state began (or the current gesture restarted); Update and
    /// AnimationProgress measure elapsed time from it.
    /// </summary>
    protected float animationStartTime;
    /// <summary>Shared one-tile lists for the single-tile work calls.</summary>
    protected List<FarmTile> tempList = new List<FarmTile>(1);
    /// <summary>
    /// The house-tile counterpart of tempList.
    /// </summary>
    protected List<HouseTile> tempListHouse = new List<HouseTile>(1);

    private bool usingVehicle;
    private bool isInHouse;
    /// <summary>
    /// The direction of the house transition under way, handed to EndedHouseTransition when it
    /// finishes.
    /// </summary>
    private bool enteringHouse;
    /// <summary>
    /// Kept at or under MaxFuel by SetSelection and SetFuel.
    /// </summary>
    private uint fuel;
    private PlayerPermissions permissions;
    private Experience experience;
    private Effort effort;
    private PetScript pet;
    private ResourceEmoteDefinition currentGesture;
    private GestureIndex gestureIndex;
    private IGestureLocation decorationBeingGestured;
    /// <summary>
    /// -1 means the gesture holds no slot of its location.
    /// </summary>
    private int decorationGestureSlot = -1;
    /// <summary>
    /// Unit vector set by StartJumpFence and applied every frame of the jump.
    /// </summary>
    private Vector3 jumpDirection;

    public event Action<PlayerState> OnStateChanged;
    public event Action<PlayerScript> OnStartWork;
    public event Action<PlayerScript, WorkType, FarmItemDefinition, List<FarmTile>, bool, int> OnPerformWork;
    public event Action<PlayerScript> OnVehicleStateChanged;
    public event Action<PlayerScript, bool> OnBeginHouseTransition;
    public event Action<PlayerScript, bool> OnEndHouseTransition;
    public event Action<Vector3, Vector3> OnTeleport;
    public event Action<ResourceEmoteDefinition> OnCurrentGestureChange;
    public event Action OnGestureStart;
    public event Action OnGestureEnd;
    public event Action<Experience> OnLevelUp;
    public event Action<Experience> OnPlayerExperienceChange;
    public event Action<uint> OnPlayerEffortChange;
    public event Action<float> OnFuelChange;

    public abstract bool IsRemote { get; }

    public MilkThirdPersonController Controller => controller;
    public PlayerSelection PlayerSelection => selection;
    public PlayerAvatar Avatar => selection.Avatar;
    /// <summary>
    /// 255 stands for no slot while no selection is set, the same value the snapshot transforms
    /// start their owner slot with.
    /// </summary>
    public byte PlayerSlot => selection != null ? selection.Slot : (byte)255;
    public bool IsFarmOwner => selection != null && selection.IsFarmOwner;
    public PlayerPermissions Permissions => permissions;
    public Experience Experience => experience;
    public Effort Effort => effort;
    public PetScript Pet => pet;

    /// <summary>
    /// Assigning the current state again does nothing: the clock is not reset and no event fires,
    /// which is why BeginGesture stamps the clock itself.
    /// </summary>
    public PlayerState State
    {
        get { return state; }
        protected set
        {
            if (state != value)
            {
                state = value;
                animationStartTime = Time.time;
                OnStateChanged?.Invoke(value);
            }
        }
    }

    public WorkStateInfo WorkState => workState;
    public bool WorkPerformed => workPerformed;

    /// <summary>
    /// Getting in or out of the vehicle takes SwitchVehicleDuration, after which
    /// EndedVehicleSwitch runs.
    /// </summary>
    public bool UsingVehicle
    {
        get { return usingVehicle; }
        // Only an idle player plays the switch; in any other state the flag and speeds change at
        // once with no SwitchingVehicle phase.
        set
        {
            if (usingVehicle == value)
            {
                return;
            }
            usingVehicle = value;
            updateCharacterControllerParameters();
            OnVehicleStateChanged?.Invoke(this);
            if (state == PlayerState.Idle)
            {
                State = PlayerState.SwitchingVehicle;
            }
        }
    }

    public bool IsInHouse => isInHouse;
    public HouseBuilding House => house;

    /// <summary>The facing direction in quarter turns, as building rotations count them.</summary>
    public int OrientationRotation => ((Mathf.RoundToInt(-transform.eulerAngles.y / 90f) % 4) + 4) % 4;

    public ResourceEmoteDefinition CurrentGesture => currentGesture;
    public GestureIndex GestureIndex => gestureIndex;
    public IGestureLocation DecorationBeingGestured => decorationBeingGestured;
    public int DecorationGestureSlot => decorationGestureSlot;
    /// <summary>
    /// True only with a location, a slot of 0 or more and a gesture, all three.
    /// </summary>
    public bool IsCurrentGestureSlotted => decorationBeingGestured != null && decorationGestureSlot >= 0 && currentGesture != null;

    /// <summary>How far the current gesture's start or end animation has played, 0 to 1.</summary>
    public float AnimationProgress
    {
        get
        {
            float length = 0f;
            if (currentGesture != null)
            {
                if (state == PlayerState.GestureStart || state == PlayerState.WorkGestureStart)
                {
                    length = Length(currentGesture.StartAnim);
                }
                else if (state == PlayerState.GestureEnd || state == PlayerState.WorkGestureEnd)
                {
                    length = Length(currentGesture.EndAnim);
                }
            }
            // For example, a 2 s start clip 0.5 s after the state began gives 0.25; with no
            // gesture, in the middle phase or with a missing clip the length is 0 and the result
            // is 1.
            return length > 0f ? Mathf.Clamp01((Time.time - animationStartTime) / length) : 1f;
        }
    }

    public uint Fuel => fuel;
    /// <summary>
    /// Capacity grows with the player's level, taken as level 1 while no experience is set.
    /// </summary>
    public uint MaxFuel => GameGlobals.VehicleFuelCapacity(experience != null ? experience.Level : 1u);
    /// <summary>
    /// Fuel as a fraction of the tank: 30 of 60 gives 0.5.
    /// </summary>
    public float FuelProgress => (float)fuel / MaxFuel;

    // While the player has effort left, work pays more.
    private bool HasEffort => effort != null && effort.Value > 0;
    /// <summary>
    /// Each boost is its GameGlobals effort value while effort is above zero, and 1 (no change)
    /// otherwise.
    /// </summary>
    public float FarmMoneyBoost => HasEffort ? GameGlobals.EffortMoneyBoost : 1f;
    public uint FarmExperienceBoost => HasEffort ? GameGlobals.EffortXpBoost : 1u;
    public int FarmResourceBoost => HasEffort ? GameGlobals.EffortResourceBoost : 1;

    protected virtual void Awake()
    {
        controller = GetComponent<MilkThirdPersonController>();
    }

    /// <summary>
    /// Experience is set before the fuel line because MaxFuel reads its level; the spawn fuel is
    /// then clamped to that level's tank, so 80 spawn fuel with a 60 tank starts at 60.
    /// </summary>
    public virtual void SetSelection(PlayerSelection selection)
    {
        this.selection = selection;
        permissions = selection.Permissions;
        experience = selection.PlayerExperience;
        effort = selection.PlayerEffort;
        fuel = Math.Min(selection.SpawnInfo.Fuel, MaxFuel);
        updateCharacterControllerParameters();

        // Only a remote player restores its house and gesture from the spawn info here.
        if (IsRemote)
        {
            RestoreSpawnState(selection.SpawnInfo);
        }
    }

    /// <summary>
    /// A player who was already on the farm comes back in its house or gesture.
    /// </summary>
    private void RestoreSpawnState(PlayerSpawnInfo spawnInfo)
    {
        var farmData = StageScript.Instance.FarmData;
        // The house is restored only when the id resolves to a HouseBuilding; otherwise the player
        // stays outside. Speeds are updated to the indoor ones.
        if (spawnInfo.IsInHouse && farmData.GetBuilding(spawnInfo.HouseId) is HouseBuilding spawnHouse)
        {
            house = spawnHouse;
            isInHouse = true;
            updateCharacterControllerParameters();
        }

        // A decoration gesture wins over a plain gesture index; if its location no longer exists,
        // no gesture starts.
        if (spawnInfo.HasDecorationGesture)
        {
            var location = farmData.GetGestureLocation(spawnInfo.DecorationGestureId);
            if (location != null)
            {
                StartLocationGesture(location, spawnInfo.DecorationGestureSlot);
            }
        }
        else if (spawnInfo.HasGestureIndex)
        {
            StartGesture(spawnInfo.GestureIndex);
        }
    }

    public void SetPet(PetScript pet)
    {
        this.pet = pet;
    }

    /// <summary>
    /// The stage is told the old and the new permissions so it can react to the difference.
    /// </summary>
    public void SetPermissions(PlayerPermissions permissions)
    {
        var before = this.permissions;
        this.permissions = permissions;
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.PlayerPermissionsChanged(this, before, permissions);
        }
    }

    /// <summary>
    /// Both overloads defer to the farm data, which decides and reports why an action is refused.
    /// </summary>
    public bool CheckPermissions(PlayerPermissions desiredLevel, out FailedActionReason failReason)
    {
        return StageScript.Instance.FarmData.CheckPermissions(this, desiredLevel, out failReason);
    }

    public bool CheckPermissions(PlayerPermissions desiredLevel, SpecificPermissionActions specificAction, out FailedActionReason failReason)
    {
        return StageScript.Instance.FarmData.CheckPermissions(this, desiredLevel, specificAction, out failReason);
    }

    #region Experience, effort and fuel

    /// <summary>
    /// Without experience nothing happens; a level-up raises OnLevelUp before the general
    /// experience change event.
    /// </summary>
    public void EarnXp(uint xp)
    {
        if (experience == null)
        {
            return;
        }

        if (experience.Earn(xp))
        {
            OnLevelUp?.Invoke(experience);
        }
        OnPlayerExperienceChange?.Invoke(experience);
    }

    /// <summary>
    /// Each unit is one tile's worth: earning 3 adds 3 times EffortPerTile.
    /// </summary>
    public void EarnEffort(uint amount = 1)
    {
        if (effort == null)
        {
            return;
        }

        effort.Earn(amount * GameGlobals.EffortPerTile);
        OnPlayerEffortChange?.Invoke(effort.Value);
    }

    /// <summary>
    /// Effort runs down one unit per tick (second).
    /// </summary>
    public void Tick(uint ticks)
    {
        // Nothing is spent or reported once effort is at zero.
        if (HasEffort)
        {
            effort.Spend(ticks);
            OnPlayerEffortChange?.Invoke(effort.Value);
        }
    }

    /// <summary>
    /// Refuses only with a full tank; any lower amount can take fuel.
    /// </summary>
    public bool CanGetFuel(out FailedActionReason failReason)
    {
        failReason = fuel >= MaxFuel ? FailedActionReason.FuelTankIsFull : FailedActionReason.None;
        return failReason == FailedActionReason.None;
    }

    public void FillFuel(uint amount)
    {
        // The sum goes through SetFuel, so filling past the tank stops at MaxFuel.
        SetFuel(fuel + amount);
    }

    private void SetFuel(uint value)
    {
        // Listeners get the fraction of the tank, not the raw amount.
        fuel = Math.Min(value, MaxFuel);
        OnFuelChange?.Invoke(FuelProgress);
    }

    #endregion

    #region Quests

    /// <summary>
    /// Nothing happens when the farm has no quest of that length; PinQuest does the same.
    /// </summary>
    public void AbandonQuest(QuestLengths questLength)
    {
        var farmData = StageScript.Instance.FarmData;
        var quest = farmData.GetQuest(questLength);
        if (quest != null)
        {
            farmData.AbandonQuest(quest);
        }
    }

    public void PinQuest(QuestLengths questLength)
    {
        var farmData = StageScript.Instance.FarmData;
        var quest = farmData.GetQuest(questLength);
        if (quest != null)
        {
            farmData.PinQuest(quest);
        }
    }

    public void UnpinQuest()
    {
        StageScript.Instance.FarmData.UnpinQuest();
    }

    #endregion

    #region Work

    /// <summary>
    /// Lets subclasses raise the event, which C# only allows inside the declaring class.
    /// </summary>
    protected void InvokeStartWork()
    {
        OnStartWork?.Invoke(this);
    }

    /// <summary>
    /// Goes through the virtual DidPerformWork, so an override sees every job this player performs.
    /// </summary>
    protected void PerformWork(WorkType workType, FarmItemDefinition definition, List<FarmTile> tiles, int rotation, bool usingVehicle)
    {
        DidPerformWork(workType, definition, tiles, rotation, usingVehicle);
    }

    protected void PerformWorkHouse(WorkType workType, HouseItemDefinition definition, List<HouseTile> tiles, int rotation)
    {
        DidPerformWorkHouse(workType, definition, tiles, rotation);
    }

    /// <summary>
    /// Applies a job to the farm (on every machine, as the host relays it) and spends a unit of
    /// fuel per tile worked from the vehicle.
    /// </summary>
    public virtual void DidPerformWork(WorkType work, FarmItemDefinition itemDefinition, List<FarmTile> farmTiles, int rotation, bool usingVehicle)
    {
        var farmData = StageScript.Instance.FarmData;
        switch (work)
        {
            // Tile 0 holds what moves and tile 1 is where it goes; a building moves whole with the
            // given rotation, any other contents move tile to tile. Fewer than two tiles, or an
            // empty source, does nothing.
            case WorkType.Move:
                if (farmTiles.Count >= 2 && farmTiles[0].Contents != null)
                {
                    if (farmTiles[0].Contents is BaseBuildingTileContents buildingContents)
                    {
                        farmData.TryMoveBuilding(this, buildingContents.BaseBuilding, farmTiles[1], rotation, out _);
                    }
                    else
                    {
                        farmData.TryMoveTile(this, farmTiles[0], farmTiles[1], out _);
                    }
                }
                break;
            // For fence moves the rotation argument packs the source and target borders and a
            // flip, which BorderHelper unpacks.
            case WorkType.MoveFence:
                if (farmTiles.Count >= 2)
                {
                    BorderHelper.DecodeBorder_Move(rotation, out Border from, out Border to, out bool flip);
                    farmData.TryMoveFence(this, farmTiles[0], from, farmTiles[1], to, flip, out _);
                }
                break;
            // Every other job works each non-null tile on its own; refusals are ignored here.
            default:
                foreach (var tile in farmTiles)
                {
                    if (tile != null)
                    {
                        farmData.Work(this, true, tile, work, out _, itemDefinition, rotation);
                    }
                }
                break;
        }

        // One unit per entry in the tile list, never going below zero: 10 fuel and 4 tiles leave
        // 6, 3 fuel and 5 tiles leave 0.
        if (usingVehicle)
        {
            SetFuel(fuel > (uint)farmTiles.Count ? fuel - (uint)farmTiles.Count : 0u);
        }
        workPerformed = true;
        // Raised after the farm and fuel have changed, so listeners see the result.
        OnPerformWork?.Invoke(this, work, itemDefinition, farmTiles, usingVehicle, rotation);
    }

    /// <summary>
    /// Each tile is worked on its own house's data; house work costs no fuel and raises no event.
    /// </summary>
    public void DidPerformWorkHouse(WorkType work, HouseItemDefinition itemDefinition, List<HouseTile> houseTiles, int rotation)
    {
        foreach (var tile in houseTiles)
        {
            if (tile != null)
            {
                tile.HouseData.Work(this, true, tile, work, out _, itemDefinition, rotation);
            }
        }
        workPerformed = true;
    }

    /// <summary>
    /// Plain work returns to Idle at once, a work gesture goes through its end phase first, and any
    /// other state is left alone.
    /// </summary>
    protected virtual void EndWork()
    {
        switch (state)
        {
            case PlayerState.Working:
                State = PlayerState.Idle;
                break;
            case PlayerState.WorkGestureStart:
            case PlayerState.WorkGesture:
                EndGesture();
                break;
        }
    }

    public virtual void DidEndWork()
    {
        EndWork();
    }

    public virtual void StartRecipe(HouseTool tool, RecipeDefinition recipe)
    {
        tool.SetRecipe(recipe);
    }

    /// <summary>
    /// Buys the material (the shop only asked the player) and puts it on the room.
    /// </summary>
    public virtual bool SetHouseRoomMaterial(HouseBuilding house, int roomIndex, HouseRoomMaterialDefinition definition, out FailedActionReason failReason)
    {
        // Checks run in order, price, room, then material, and nothing is spent or changed unless
        // all three pass.
        if (!house.FarmData.CanBuy(this, definition, out FarmMoney price, out failReason))
        {
            return false;
        }

        var room = house.HouseData.GetRoom(roomIndex);
        if (room == null)
        {
            failReason = FailedActionReason.NoTile;
            return false;
        }
        if (!room.CanSetMaterial(definition, out failReason))
        {
            return false;
        }

        house.FarmData.TryBuy(price, this);
        house.FarmData.EarnXp(definition.BuyXp, this, false);
        room.SetMaterial(definition);
        return true;
    }

    #endregion

    #region Gestures

    /// <summary>
    /// The index must fall inside the avatar's emote list and name an emote; otherwise the call
    /// does nothing. A plain gesture releases any location held before.
    /// </summary>
    public virtual void StartGesture(GestureIndex gesture)
    {
        var emotes = selection.Avatar.Selection.EmoteList;
        if (emotes == null || (int)gesture >= emotes.Length || emotes[(int)gesture] == null)
        {
            return;
        }

        gestureIndex = gesture;
        SetGestureLocation(null, -1);
        BeginGesture(CharacterManager.GetResources<ResourceEmoteDefinition>(emotes[(int)gesture]), false);
    }

    /// <summary>
    /// Gestures at an item; a slot of 0 or more sits the player in that slot of it.
    /// </summary>
    public virtual void StartLocationGesture(IGestureLocation d, int slot, bool isWork = false)
    {
        var resources = d.GetResources();
        // A slotted gesture plays the slot's own gesture; an unslotted one plays the location's
        // first emote.
        int emoteIndex = slot >= 0 ? d.GetSlot(slot).GestureIndex : 0;
        if (resources == null || resources.Emotes == null || emoteIndex >= resources.Emotes.Count)
        {
            return;
        }

        SetGestureLocation(d, slot);
        // Sitting in a slot snaps the player to the location and the slot's heading and drops its
        // momentum.
        if (slot >= 0)
        {
            controller.SetPosition(d.WorldPosition, false);
            controller.SetRotation(d.GetSlot(slot).Rotation);
        }
        BeginGesture(resources.Emotes[emoteIndex], isWork);
    }

    /// <summary>
    /// Gestures at a decoration, taking its first slot that no other player holds; a full slotted
    /// decoration is left alone.
    /// </summary>
    public void StartDecorationGesture(IGestureLocation decoration)
    {
        // Tries slots in order, taking each as free until another player is found gesturing on the
        // same decoration in that slot; the loop stops at the first free one. With slots 0 and 1
        // held out of three, the player gets slot 2.
        int slot = -1;
        if (decoration.IsSlotted)
        {
            for (int i = 0; i < decoration.SlotCount && slot < 0; i++)
            {
                slot = i;
                foreach (var player in StageScript.Instance.Players)
                {
                    if (player != null && player != this && player.DecorationBeingGestured == decoration && player.DecorationGestureSlot == i)
                    {
                        slot = -1;
                        break;
                    }
                }
            }
            // Every slot held means no gesture; an unslotted decoration skips the search and
            // gestures with slot -1.
            if (slot < 0)
            {
                return;
            }
        }
        StartLocationGesture(decoration, slot);
    }

    /// <summary>
    /// Only the Start and middle phases can be ended, and only then does OnGestureEnd fire.
    /// </summary>
    public virtual void EndGesture()
    {
        switch (state)
        {
            case PlayerState.GestureStart:
            case PlayerState.Gesture:
                State = PlayerState.GestureEnd;
                break;
            case PlayerState.WorkGestureStart:
            case PlayerState.WorkGesture:
                State = PlayerState.WorkGestureEnd;
                break;
            default:
                return;
        }
        OnGestureEnd?.Invoke();
    }

    /// <summary>
    /// A missing clip counts as zero seconds, so Update passes through that phase on the next
    /// frame.
    /// </summary>
    private static float Length(ResourceEmoteDefinition.AnimationData animation)
    {
        return animation != null ? animation.TimeLength : 0f;
    }

    /// <summary>
    /// A null emote leaves the current gesture and state untouched.
    /// </summary>
    private void BeginGesture(ResourceEmoteDefinition emote, bool isWork)
    {
        if (emote == null)
        {
            return;
        }

        currentGesture = emote;
        OnCurrentGestureChange?.Invoke(emote);
        // Restarting from the same state still restarts the clock.
        animationStartTime = Time.time;
        State = isWork ? PlayerState.WorkGestureStart : PlayerState.GestureStart;
        OnGestureStart?.Invoke();
    }

    /// <summary>
    /// Releasing the location also drops its OnMovedOrRecycled subscription.
    /// </summary>
    private void FinishGesture()
    {
        SetGestureLocation(null, -1);
        currentGesture = null;
        State = PlayerState.Idle;
    }

    /// <summary>
    /// Unsubscribes from the old location before subscribing to the new one, so only one
    /// subscription exists at a time; a moved or recycled location then ends the gesture.
    /// </summary>
    private void SetGestureLocation(IGestureLocation location, int slot)
    {
        if (decorationBeingGestured != null)
        {
            decorationBeingGestured.OnMovedOrRecycled -= GestureLocation_OnMovedOrRecycled;
        }
        decorationBeingGestured = location;
        decorationGestureSlot = slot;
        if (location != null)
        {
            location.OnMovedOrRecycled += GestureLocation_OnMovedOrRecycled;
        }
    }

    private void GestureLocation_OnMovedOrRecycled(IGestureLocation location)
    {
        // Events from a location the player has since left are ignored.
        if (location == decorationBeingGestured)
        {
            FinishGesture();
        }
    }

    #endregion

    #region Movement, vehicle and house

    /// <summary>
    /// Only an idle player can start a jump, so a jump cannot interrupt work, a gesture or a
    /// transition.
    /// </summary>
    public virtual void StartJumpFence(FarmFence fence, Border direction)
    {
        if (state != PlayerState.Idle)
        {
            return;
        }

        // Atan2(x, z) gives the heading with 0 along +z: an offset of (1, 0) faces 90 degrees.
        Int2 offset = direction.GetBorderOffset();
        jumpDirection = new Vector3(offset.x, 0f, offset.y).normalized;
        controller.SetRotation(Mathf.Atan2(jumpDirection.x, jumpDirection.z) * Mathf.Rad2Deg);
        State = PlayerState.JumpingFence;
    }

    protected virtual void EndedVehicleSwitch()
    {
    }

    /// <summary>
    /// A house puts the player at its exit point and heading; any other building puts it in front,
    /// keeping the player's heading.
    /// </summary>
    public virtual void TeleportTo(BaseBuilding b)
    {
        Vector3 destination;
        float rotation = transform.eulerAngles.y;
        if (b is HouseBuilding houseBuilding)
        {
            destination = houseBuilding.ExitPosition;
            rotation = houseBuilding.ExitRotation;
        }
        else
        {
            // In front of the building: half its depth plus a step, turned with it.
            float depth = b.Definition.Size.y * GameGlobals.TileSize * 0.5f + 1f;
            // The offset points down -z at rotation 0 and is turned -90 degrees per quarter turn:
            // a two-tile-deep building gives one tile size plus 1 m, and at rotation 1 that lands
            // along +x.
            destination = b.WorldPosition + Quaternion.Euler(0f, -90f * b.Rotation, 0f) * new Vector3(0f, 0f, -depth);
        }

        // The old position is kept so OnTeleport can report where the player came from.
        Vector3 from = transform.position;
        controller.SetPosition(destination, false);
        controller.SetRotation(rotation);
        OnTeleport?.Invoke(destination, from);
    }

    /// <summary>
    /// The house is stored first, as GetHouseEntrance reads it when the transition ends.
    /// </summary>
    public virtual void EnterHouse(HouseBuilding house)
    {
        this.house = house;
        BeginHouseTransition(true);
    }

    public virtual void ExitHouse()
    {
        BeginHouseTransition(false);
    }

    /// <summary>
    /// Writes the field rather than UsingVehicle, so leaving the vehicle here plays no switch and
    /// skips the speed update, which EndedHouseTransition does at the end.
    /// </summary>
    private void BeginHouseTransition(bool entering)
    {
        if (UsingVehicle)
        {
            usingVehicle = false;
            OnVehicleStateChanged?.Invoke(this);
        }
        enteringHouse = entering;
        State = PlayerState.HouseTransition;
        OnBeginHouseTransition?.Invoke(this, entering);
    }

    /// <summary>
    /// Runs when the house transition is over: the player is moved in or out and can move again.
    /// </summary>
    protected virtual void EndedHouseTransition(bool isInHouse)
    {
        // Set before the speed update so indoor speeds apply on entering.
        this.isInHouse = isInHouse;
        if (isInHouse)
        {
            controller.SetPosition(GetHouseEntrance(), false);
        }
        else if (house != null)
        {
            controller.SetPosition(house.ExitPosition, false);
            controller.SetRotation(house.ExitRotation);
            house = null;
        }
        updateCharacterControllerParameters();
        State = PlayerState.Idle;
        OnEndHouseTransition?.Invoke(this, isInHouse);
    }

    /// <summary>
    /// The exit door of the shown house interior, or the interior's corner when it has none.
    /// </summary>
    private Vector3 GetHouseEntrance()
    {
        // Picks the exit door nearest the interior's base position; when no exit door exists, that
        // base position is returned.
        Vector3 origin = GameGlobals.House_BaseChunkPosition(StageScript.Instance.GetHouseSlot(house));
        Vector3 best = origin;
        float bestDistance = float.MaxValue;
        foreach (var door in FindObjectsOfType<HouseDoorView>())
        {
            float distance = (door.transform.position - origin).sqrMagnitude;
            if (door.IsExitDoor && distance < bestDistance)
            {
                bestDistance = distance;
                best = door.transform.position;
            }
        }
        return best;
    }

    /// <summary>
    /// Sets walking and sprinting speeds for where the player is: indoors, driving or on foot.
    /// </summary>
    protected virtual void updateCharacterControllerParameters()
    {
        if (controller == null)
        {
            return;
        }

        // Indoors wins over the vehicle, and the vehicle over walking; driving uses one speed for
        // walking and sprinting alike.
        if (isInHouse)
        {
            controller.BaseSpeed = GameGlobals.PlayerSpeedHouseWalk;
            controller.SprintSpeed = GameGlobals.PlayerSpeedHouseSprint;
        }
        else if (usingVehicle)
        {
            controller.BaseSpeed = GameGlobals.PlayerSpeedVehicle;
            controller.SprintSpeed = GameGlobals.PlayerSpeedVehicle;
        }
        else
        {
            controller.BaseSpeed = GameGlobals.PlayerSpeedWalk;
            controller.SprintSpeed = GameGlobals.PlayerSpeedSprint;
        }
    }

    #endregion

    /// <summary>
    /// Advances the timed states: gesture phases, fence jumps, vehicle switches and house
    /// transitions.
    /// </summary>
    protected virtual void Update()
    {
        // Time spent in the current state, measured from the stamp State sets on every change.
        float elapsed = Time.time - animationStartTime;
        switch (state)
        {
            case PlayerState.GestureStart:
            case PlayerState.WorkGestureStart:
                if (elapsed >= Length(currentGesture.StartAnim))
                {
                    // The start phase leads into the middle phase of the same kind, plain or work.
                    State = state == PlayerState.GestureStart ? PlayerState.Gesture : PlayerState.WorkGesture;
                }
                break;
            case PlayerState.Gesture:
                // A looped middle phase stays until EndGesture; WorkGesture is not listed, so it
                // ends only through EndWork or EndGesture.
                if (!currentGesture.IsLooped && elapsed >= Length(currentGesture.MiddleAnim))
                {
                    EndGesture();
                }
                break;
            case PlayerState.GestureEnd:
            case PlayerState.WorkGestureEnd:
                if (elapsed >= Length(currentGesture.EndAnim))
                {
                    FinishGesture();
                }
                break;
            case PlayerState.JumpingFence:
                float duration = usingVehicle ? GameGlobals.JumpFenceDuration_Vehicle : GameGlobals.JumpFenceDuration;
                float jumpSpeed = usingVehicle ? GameGlobals.JumpFenceSpeed_Vehicle : GameGlobals.JumpFenceSpeed;
                // Moves with applyDelta set, so the controller keeps its momentum and measures the
                // jump as speed.
                controller.SetPosition(transform.position + jumpDirection * jumpSpeed * Time.deltaTime, true);
                if (elapsed >= duration)
                {
                    State = PlayerState.Idle;
                }
                break;
            case PlayerState.SwitchingVehicle:
                if (elapsed >= GameGlobals.SwitchVehicleDuration)
                {
                    State = PlayerState.Idle;
                    // State is Idle before EndedVehicleSwitch runs, so an override sees an idle
                    // player.
                    EndedVehicleSwitch();
                }
                break;
            case PlayerState.HouseTransition:
                if (elapsed >= GameGlobals.HouseTransitionDuration)
                {
                    // EndedHouseTransition sets Idle itself, which stops this case from firing
                    // again.
                    EndedHouseTransition(enteringHouse);
                }
                break;
        }
    }
}
