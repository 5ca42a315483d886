/*
 * Runs a linear tutorial as a state machine over TutorialSteps, advanced by a caller invoking
 * Update once per frame. The constructor and each advance call BeginStep, which either subscribes
 * a step's handler to every local player's events or records a start time. The handlers only raise
 * counters or set flags. UpdateStep polls the current step's condition against those fields. On
 * success, Update calls EndStep to detach the handlers, moves to the next enum value, raises
 * OnStepComplete and begins the next step, or, once Count is reached, tells StageScript the
 * tutorial is done. GetText builds the localized prompt with progress counts.
 */
using System;
using System.Collections.Generic;
using Logic.Farm.Contents;
using UnityEngine;

namespace Logic.Farm
{
    // Controls the execution of the tutorial
    public class FarmTutorial
    {
        /// <summary>
        /// Declaration order is play order, because Update advances with currentStep + 1. Step1 to
        /// Step17 take the values 0 to 16, so Count is 17 and marks the end. TutorialComplete (100)
        /// and TutorialSkipped (101) lie past Count and are never reached by advancing. Neither has
        /// a case in BeginStep or UpdateStep, so a tutorial constructed at either one never moves.
        /// </summary>
        public enum TutorialSteps
        {
            Step1_MoveAround,
            Step2_Sprint,
            Step3_ChangeCamera,
            Step4_Plow,
            Step5_OpenShop,
            Step6_Plant,
            Step7_Water,
            Step8_Time,
            Step9_MoveItems,
            Step10_Harvest,
            Step11_Seasons,
            Step12_QuestInfo,
            Step13_WaitForFuelDepot,
            Step14_PurchaseGasDepot,
            Step15_UseVehicle,
            Step16_PlowWithVehicle,
            Step17_TutorialComplete,
            Count,
            TutorialComplete = 100,
            TutorialSkipped
        }

        /// <summary>
        /// Carries the step that has just become current, not the one that finished, because Update
        /// increments before raising it; after the last step it carries Count.
        /// </summary>
        public event Action<TutorialSteps> OnStepComplete;
        /// <summary>
        /// Raised once, right after StageScript has been told the tutorial is complete.
        /// </summary>
        public event Action OnTutorialComplete;

        /// <summary>
        /// Raised by the work handlers when a counted step gains progress but is still short of its
        /// target. The action that meets the target does not raise it, so completion is seen only
        /// through OnStepComplete on the next Update.
        /// </summary>
        public event Action<TutorialSteps> OnStepProgress;

        /// <summary>
        /// Changed only by Update; Skip leaves it as it is.
        /// </summary>
        private TutorialSteps currentStep;
        public TutorialSteps CurrentStep
        {
            get
            {
                return currentStep;
            }
        }

        /// <summary>
        /// Can start at any step. BeginStep runs at once so that step's handlers or start time
        /// exist before the first Update. Counters of earlier steps stay at zero, and each is read
        /// only by its own step.
        /// </summary>
        public FarmTutorial(TutorialSteps step)
        {
            currentStep = step;
            BeginStep(step);
        }

        /// <summary>
        /// Detaches what BeginStep attached for the same step, so it must get the step being left,
        /// before currentStep changes. It walks LocalPlayers as the list is now, so only players
        /// still in it are unsubscribed. Steps with nothing attached do nothing.
        /// </summary>
        private void EndStep(TutorialSteps step)
        {
            switch (step)
            {
                case TutorialSteps.Step4_Plow:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= Plow_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step5_OpenShop:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnSelectedShopItemChanged -= OpenShop_OnSelectItem;
                    }
                }
                break;
                case TutorialSteps.Step6_Plant:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= Plant_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step7_Water:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= Water_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step10_Harvest:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= Harvest_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step9_MoveItems:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= MoveItem_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step11_Seasons:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= Seasons_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step14_PurchaseGasDepot:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= PurchaseGasDepot_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step16_PlowWithVehicle:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork -= PlowWithVehicle_OnPerformWork;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Handler steps subscribe every player in LocalPlayers at this moment, so players added
        /// later do not count toward the step. Steps 8, 12 and 17 store Time.time as their start.
        /// Step 3 snapshots each player's camera mode in list order.
        /// </summary>
        private void BeginStep(TutorialSteps step)
        {
            switch (step)
            {
                case TutorialSteps.Step3_ChangeCamera:
                {
                    // One entry per local player at the same index as in LocalPlayers. UpdateStep
                    // indexes both lists by that player index, so they must stay the same length
                    // as LocalPlayers during step 3.
                    changeCamera_CameraModes = new List<MilkThirdPersonCamera.CameraModes>();
                    changeCamera_cameraChanges = new List<int>();
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        changeCamera_CameraModes.Add(player.Controller.ThirdPersonCamera.CameraMode);
                        changeCamera_cameraChanges.Add(0);
                    }
                }
                break;
                case TutorialSteps.Step4_Plow:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += Plow_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step5_OpenShop:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnSelectedShopItemChanged += OpenShop_OnSelectItem;
                    }
                }
                break;
                case TutorialSteps.Step6_Plant:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += Plant_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step7_Water:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += Water_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step8_Time:
                {
                    timeWarning_startTime = Time.time;
                }
                break;
                case TutorialSteps.Step10_Harvest:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += Harvest_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step9_MoveItems:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += MoveItem_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step11_Seasons:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += Seasons_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step12_QuestInfo:
                {
                    questInfo_startTime = Time.time;
                }
                break;
                case TutorialSteps.Step14_PurchaseGasDepot:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += PurchaseGasDepot_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step16_PlowWithVehicle:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        player.OnPerformWork += PlowWithVehicle_OnPerformWork;
                    }
                }
                break;
                case TutorialSteps.Step17_TutorialComplete:
                {
                    tutorialComplete_startTime = Time.time;
                }
                break;
            }
        }

        /// <summary>
        /// Steps 1 and 2 add Time.deltaTime on each call, so their progress depends on this running
        /// once per frame. At most one step completes per call. The order is EndStep on the old
        /// step, increment, OnStepComplete, then either the completion path or BeginStep on the new
        /// step.
        /// </summary>
        public void Update()
        {
            bool completeStep = UpdateStep(currentStep);
            if (completeStep)
            {
                EndStep(currentStep);
                // Enum arithmetic moves to the next declared value: Step16_PlowWithVehicle (15)
                // becomes Step17_TutorialComplete (16), and Step17 becomes Count (17).
                currentStep = currentStep + 1;
                if (OnStepComplete != null)
                {
                    OnStepComplete(currentStep);
                }
                
                // BeginStep is not called for Count, and UpdateStep has no case for it, so later
                // Update calls do nothing.
                if (currentStep >= TutorialSteps.Count)
                {
                    // Tutorial complete
                    StageScript.Instance.TutorialComplete();
                    
                    if (OnTutorialComplete != null)
                    {
                        OnTutorialComplete();
                    }
                }
                else
                {
                    BeginStep(currentStep);
                }
            }
        }

        /// <summary>
        /// Detaches only the current step's event handlers. currentStep is not changed, no event is
        /// raised and StageScript is not notified.
        /// </summary>
        public void Skip()
        {
            EndStep(currentStep);
        }

        #region Update
        
        /// <summary>
        /// Distance target for step 1, in the units of Controller.Speed multiplied by seconds.
        /// These counters are never reset. Each is written only while its own step is current, and
        /// each step runs once, in forward order.
        /// </summary>
        private const float MoveAround_Distance = 10f;
        /// <summary>
        /// Shared by all local players: each player's Speed * deltaTime is added here, so two
        /// moving players fill it twice as fast.
        /// </summary>
        private float moveAroundDistance;
        
        private const float Sprint_Time = 2f;
        /// <summary>
        /// Seconds of sprinting, summed over every local player who is sprinting on a frame.
        /// </summary>
        private float sprintTime;
        
        /// <summary>
        /// Last seen camera mode per player index, compared each frame in step 3 to detect a
        /// switch.
        /// </summary>
        private List<MilkThirdPersonCamera.CameraModes> changeCamera_CameraModes;
        /// <summary>
        /// Mode switches per player index; the first player to reach 3 completes step 3.
        /// </summary>
        private List<int> changeCamera_cameraChanges;
        
        /// <summary>
        /// Counts tiles, not actions: each plow action adds the size of its tile list.
        /// </summary>
        private int plow_landPlowed;
        private const int Plow_PlowTilesRequired = 5;
        
        /// <summary>
        /// Step 5 completes when a player selects the shop item whose Id equals this value; only
        /// the selection event is watched.
        /// </summary>
        private const string OpenShop_Item = "Lettuce";
        private bool openShop_itemSelected;
        
        /// <summary>
        /// Step 6 counts only placements of the item with this Id, one per tile in the placement.
        /// </summary>
        private const string Plant_Item = "Lettuce";
        private const int Plant_ItemPlantCount = 5;
        private int plant_itemsPlanted;
        
        /// <summary>
        /// Counts tiles from WorkType.Refill actions during step 7.
        /// </summary>
        private const int Water_ItemWaterCount = 5;
        private int water_itemsWatered;
        
        /// <summary>
        /// Step 8 advances once more than this many seconds have passed since BeginStep, with no
        /// player input needed.
        /// </summary>
        private const float TimeWarning_WaitTime = 15f;
        private float timeWarning_startTime;
        
        /// <summary>
        /// Counts harvested tiles whose floor is FarmTileState.Gravel.
        /// </summary>
        private const int Harvest_ItemHarvestCount = 5;
        private int harvest_itemsHarvested;
        
        private bool moveItem_movedItem;
        
        /// <summary>
        /// Counts harvested tiles whose contents are a FarmTree.
        /// </summary>
        private const int Seasons_ItemHarvestCount = 3;
        private int seasons_itemsHarvested;
        
        /// <summary>
        /// Start time for step 12, which, like step 8, completes on elapsed time alone.
        /// </summary>
        private float questInfo_startTime;
        private const float QuestInfo_WaitTime = 30f;
        
        /// <summary>
        /// Shop id checked for affordability in step 13. Step 14 matches the placed item's Id
        /// against the separate FuelDepot_ItemId instead.
        /// </summary>
        private const string FuelDepot_ItemId_Shop = "BuildingFuelDepot";
        private const string FuelDepot_ItemId = "FuelDepot";
        private bool purchaseGasDepot_PurchasedGasDepot;
        private bool plowWithVehicle_plowedWithVehicle;
        
        /// <summary>
        /// Step 17 completes this many seconds after it begins.
        /// </summary>
        private float tutorialComplete_startTime;
        private const float TutorialComplete_WaitTime = 20f;

        /// <summary>
        /// Returns true when the given step's goal is met. Most steps only read fields set by
        /// handlers or BeginStep. Steps 1 to 3 accumulate their own counters here, and step 15
        /// checks players directly. Values without a case, such as Count, fall through to false.
        /// </summary>
        private bool UpdateStep(TutorialSteps step)
        {
            switch (step)
            {
                case TutorialSteps.Step1_MoveAround:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        moveAroundDistance += player.Controller.Speed * Time.deltaTime;
                        // Checked inside the loop, so the step can finish partway through, and the
                        // remaining players are not added on that frame. Example: Speed 5 at 60
                        // frames per second adds about 0.083 per frame, which passes 10 after
                        // about 120 frames, or two seconds.
                        if (moveAroundDistance > MoveAround_Distance)
                        {
                            return true;
                        }
                    }
                }
                break;
                case TutorialSteps.Step2_Sprint:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        // A sprinting player adds the frame time; a player who is not sprinting
                        // adds 0.
                        sprintTime += player.Controller.IsSprinting ? Time.deltaTime : 0f;
                        if (sprintTime > Sprint_Time)
                        {
                            return true;
                        }
                    }
                }
                break;
                case TutorialSteps.Step3_ChangeCamera:
                {
                    int cameraCount = StageScript.Instance.LocalPlayers.Count;
                    for (int i = 0; i < cameraCount; ++i)
                    {
                        var player = StageScript.Instance.LocalPlayers[i];
                        MilkThirdPersonCamera.CameraModes cameraMode = player.Controller.ThirdPersonCamera.CameraMode;
                        // Any change counts, including a switch back to an earlier mode, so
                        // toggling between two modes three times is enough.
                        if (cameraMode != changeCamera_CameraModes[i])
                        {
                            changeCamera_CameraModes[i] = cameraMode;
                            changeCamera_cameraChanges[i]++;
                            
                            if (changeCamera_cameraChanges[i] >= 3)
                            {
                                return true;
                            }
                        }
                    }
                }
                break;
                case TutorialSteps.Step4_Plow:
                {
                    if (plow_landPlowed >= Plow_PlowTilesRequired)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step5_OpenShop:
                {
                    if (openShop_itemSelected)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step6_Plant:
                {
                    if (plant_itemsPlanted >= Plant_ItemPlantCount)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step7_Water:
                {
                    if (water_itemsWatered >= Water_ItemWaterCount)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step8_Time:
                {
                    if (Time.time - timeWarning_startTime > TimeWarning_WaitTime)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step10_Harvest:
                {
                    if (harvest_itemsHarvested >= Harvest_ItemHarvestCount)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step9_MoveItems:
                {
                    if (moveItem_movedItem)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step11_Seasons:
                {
                    if (seasons_itemsHarvested >= Seasons_ItemHarvestCount)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step12_QuestInfo:
                {
                    if (Time.time - questInfo_startTime > QuestInfo_WaitTime)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step13_WaitForFuelDepot:
                {
                    FailedActionReason failReason;
                    FarmMoney price;
                    // Uses the single LocalPlayer rather than the list, and discards the price and
                    // failure reason. The step completes as soon as buying the fuel depot would
                    // succeed; no purchase is made here.
                    bool purchaseable = StageScript.Instance.FarmData.CanBuy(StageScript.Instance.LocalPlayer, ShopManager.GetFarmItem(FuelDepot_ItemId_Shop), out price, out failReason);
                    if (purchaseable)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step14_PurchaseGasDepot:
                {
                    if (purchaseGasDepot_PurchasedGasDepot)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step15_UseVehicle:
                {
                    foreach (var player in StageScript.Instance.LocalPlayers)
                    {
                        // Polled rather than event driven: any local player being in a vehicle on
                        // any frame completes the step.
                        if (player.UsingVehicle)
                        {
                            return true;
                        }
                    }
                }
                break;
                case TutorialSteps.Step16_PlowWithVehicle:
                {
                    if (plowWithVehicle_plowedWithVehicle)
                    {
                        return true;
                    }
                }
                break;
                case TutorialSteps.Step17_TutorialComplete:
                {
                    // Keeps the completion text up for 20 seconds before the step advances to
                    // Count.
                    if (Time.time - tutorialComplete_startTime > TutorialComplete_WaitTime)
                    {
                        return true;
                    }
                }
                break;
            }
                
            return false;
        }
        
        #endregion
        
        #region Text
        
        /// <summary>
        /// Returns the prompt for the current step. Counted steps fill the localized template's
        /// placeholder with progress such as "3/5". Step 13 and every value without a case return
        /// an empty string.
        /// </summary>
        public string GetText()
        {
            try
            {
                switch (currentStep)
                {
                    case TutorialSteps.Step1_MoveAround:
                        return Localization.Get("Tutorial_MoveAround", true);
                    case TutorialSteps.Step2_Sprint:
                        return Localization.Get("Tutorial_Sprint", true);
                    case TutorialSteps.Step3_ChangeCamera:
                        return Localization.Get("Tutorial_ChangeCamera", true);
                    case TutorialSteps.Step4_Plow:
                    {
                        // Progress can read past the target for a frame, such as "6/5", because
                        // counts grow by whole tile lists and the step ends only on the next
                        // Update.
                        return string.Format(Localization.Get("Tutorial_Plow", true), plow_landPlowed + "/" + Plow_PlowTilesRequired);
                    }
                    case TutorialSteps.Step5_OpenShop:
                        return Localization.Get("Tutorial_OpenShop", true);
                    case TutorialSteps.Step6_Plant:
                    {
                        return string.Format(Localization.Get("Tutorial_Plant", true), plant_itemsPlanted + "/" + Plant_ItemPlantCount);
                    }
                    case TutorialSteps.Step7_Water:
                    {
                        return string.Format(Localization.Get("Tutorial_Water", true), water_itemsWatered + "/" + Water_ItemWaterCount);
                    }
                    case TutorialSteps.Step8_Time:
                        return Localization.Get("Tutorial_Time", true);
                    case TutorialSteps.Step9_MoveItems:
                        return Localization.Get("Tutorial_MoveItems", true);
                    case TutorialSteps.Step10_Harvest:
                    {
                        return string.Format(Localization.Get("Tutorial_Harvest", true), harvest_itemsHarvested + "/" + Harvest_ItemHarvestCount);
                    }
                    case TutorialSteps.Step11_Seasons:
                    {
                        return string.Format(Localization.Get("Tutorial_Seasons", true), seasons_itemsHarvested + "/" + Seasons_ItemHarvestCount);
                    }
                    case TutorialSteps.Step12_QuestInfo:
                        return Localization.Get("Tutorial_QuestInfo", true);
                    case TutorialSteps.Step13_WaitForFuelDepot:
                        return string.Empty;
                    case TutorialSteps.Step14_PurchaseGasDepot:
                        return Localization.Get("Tutorial_PurchaseFuelDepot", true);
                    case TutorialSteps.Step15_UseVehicle:
                        return Localization.Get("Tutorial_UseVehicle", true);
                    case TutorialSteps.Step16_PlowWithVehicle:
                        return Localization.Get("Tutorial_VehiclePlow", true);
                    case TutorialSteps.Step17_TutorialComplete:
                        return Localization.Get("Tutorial_TutorialComplete", true);
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception here, such as a template whose placeholders do not fit the single
                // argument passed to string.Format, is logged with the step and language, and an
                // empty string is returned.
                Debug.LogError("Error parsing tutorial text: " + currentStep + " " + Localization.language);
            }
            
            return string.Empty;
        }
        
        #endregion
        
        #region Delegate handlers
        
        /// <summary>
        /// Attached only during step 4. It counts every tile of a plow action, whether or not a
        /// vehicle is used.
        /// </summary>
        void Plow_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Plow)
            {
                plow_landPlowed += tiles.Count;
                // Progress is reported only while still below the target; the action that meets it
                // is left to Update's completion handling.
                if (OnStepProgress != null && plow_landPlowed < Plow_PlowTilesRequired)
                {
                    OnStepProgress(currentStep);
                }
            }
        }

        /// <summary>
        /// Attached only during step 5. It sets a flag that stays true; a null selection is
        /// ignored.
        /// </summary>
        void OpenShop_OnSelectItem(ShopItemDefinition shopItem)
        {
            if (shopItem != null && shopItem.Id == OpenShop_Item)
            {
                openShop_itemSelected = true;
            }
        }

        void Plant_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            // Both the work type and the item Id must match, so placing anything else does not
            // count.
            if (workType == WorkType.Place && item != null && item.Id == Plant_Item)
            {
                plant_itemsPlanted += tiles.Count;
                if (OnStepProgress != null && plant_itemsPlanted < Plant_ItemPlantCount)
                {
                    OnStepProgress(currentStep);
                }
            }
        }

        void Water_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            // WorkType.Refill is the action counted for the watering step.
            if (workType == WorkType.Refill)
            {
                water_itemsWatered += tiles.Count;
                if (OnStepProgress != null && water_itemsWatered < Water_ItemWaterCount)
                {
                    OnStepProgress(currentStep);
                }
            }
        }

        /// <summary>
        /// Counts per tile, so one harvest over several tiles can raise OnStepProgress several
        /// times.
        /// </summary>
        void Harvest_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Harvest)
            {
                foreach (var tile in tiles)
                {
                    // Only tiles whose floor is Gravel when the event fires are counted.
                    if (tile.Floor == FarmTileState.Gravel)
                    {
                        harvest_itemsHarvested++;
                        if (OnStepProgress != null && harvest_itemsHarvested < Harvest_ItemHarvestCount)
                        {
                            OnStepProgress(currentStep);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any Move action sets the flag; which item was moved is not checked.
        /// </summary>
        void MoveItem_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Move)
            {
                moveItem_movedItem = true;
            }
        }

        void Seasons_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            if (workType == WorkType.Harvest)
            {
                foreach (var tile in tiles)
                {
                    // Only tiles holding FarmTree contents count; other harvested tiles are
                    // ignored.
                    if (tile.Contents is FarmTree)
                    {
                        seasons_itemsHarvested++;
                        if (OnStepProgress != null && seasons_itemsHarvested < Seasons_ItemHarvestCount)
                        {
                            OnStepProgress(currentStep);
                        }
                    }
                }
            }
        }

        void PurchaseGasDepot_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            // Matches the placed item's Id against FuelDepot_ItemId, not against the shop id
            // checked in step 13.
            if (workType == WorkType.Place && item.Id == FuelDepot_ItemId)
            {
                purchaseGasDepot_PurchasedGasDepot = true;
            }
        }

        void PlowWithVehicle_OnPerformWork(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation)
        {
            // Uses the event's usingVehicle flag; one such plow action is enough.
            if (workType == WorkType.Plow && usingVehicle)
            {
                plowWithVehicle_plowedWithVehicle = true;
            }
        }
        
        #endregion
    }
}
