/*
 * Runs a crafting workstation in a house. A player picks a recipe in a selection panel and pays to
 * start it. The game clock then advances the recipe in steps, and each step ends by waiting for
 * the player to pay again. Once the last step is done, the tool is harvested for money, resources
 * and XP. Work is the one entry point for starting or continuing a recipe, harvesting and
 * recycling: CanInteract and Interact route to it or to the panel, and performWork false runs only
 * its checks. Tick moves the wait counter and step count that Work and the progress properties
 * read, events announce each change, and the save and load methods write and read state, recipe
 * and progress in matching order.
 */
using System;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House.Furniture
{
    /// <summary>
    /// Crafting furniture that runs one recipe at a time. Cycle: Idle with a recipe chosen, pay to
    /// start (InProgress), wait InteractionInterval ticks, NeedsInteraction, pay again for each
    /// further step, and harvest once all NumberOfInteractions steps are done.
    /// </summary>
    public class HouseTool : BaseFurniture, IGestureLocation
    {
        /// <summary>
        /// Stored as its int value in JSON and as one byte in binary, so reordering or inserting
        /// members changes what saved values mean.
        /// </summary>
        public enum ToolStates
        {
            Idle,
            InProgress,
            NeedsInteraction,
        }

        /// <summary>
        /// Save keys; changing them breaks loading of existing JSON saves.
        /// </summary>
        private const string JSON_STATE = "ToolState";
        private const string JSON_WAITTIMEELAPSED = "RecipeWaitTime";
        private const string JSON_RECIPE = "Recipe";
        private const string JSON_COMPLETESTEPS = "RecipeCompleteSteps";

        /// <summary>
        /// Idle is the enum's default value, so a new tool starts Idle; the loaders assign this
        /// field directly, while the other code goes through State.
        /// </summary>
        private ToolStates state;
        /// <summary>
        /// Set by SetRecipe and cleared on harvest; Tick and the save methods dereference it
        /// whenever the state is InProgress or NeedsInteraction.
        /// </summary>
        private RecipeDefinition currentRecipe;
        /// <summary>
        /// Ticks counted toward the current step; set back to 0 when a step starts or finishes.
        /// </summary>
        private uint waitTimeElapsed;
        /// <summary>
        /// Number of finished wait intervals; reset only when a recipe starts from Idle, so after a
        /// harvest it keeps the final count until the next start.
        /// </summary>
        private uint recipeCompletedSteps;

        /// <summary>
        /// Places a new tool with a definition, top-left tile, rotation and id; this class's own
        /// fields start at their defaults: Idle, no recipe, zero progress.
        /// </summary>
        public HouseTool(HouseData data, HouseToolDefinition definition, Int2 topLeftTile, int rotation, uint id)
            : base(data, definition, topLeftTile, rotation, id)
        {
        }

        /// <summary>
        /// Takes only house data; this class's state, recipe and progress stay at their defaults
        /// until FromJson or FromBinary sets them.
        /// </summary>
        public HouseTool(HouseData farmData)
            : base(farmData)
        {
        }

        /// <summary>
        /// Cast with as, so it is null if the base holds a definition of another type; recipe
        /// checks, recycling and the gesture members dereference it.
        /// </summary>
        public HouseToolDefinition Definition 
        { 
            get
            {
                return this.definition as HouseToolDefinition;
            }
        }

        /// <summary>
        /// Raised with the new recipe from SetRecipe, and with null after a harvest.
        /// </summary>
        public event Action<HouseTool, RecipeDefinition> OnSetRecipe;

        public ToolStates State
        {
            get
            {
                return this.state;
            }

            // Handlers fire only on a real change, so setting the same state twice raises nothing.
            protected set
            {
                if (this.state != value)
                {
                    this.state = value;

                    if (this.OnStateChange != null)
                    {
                        this.OnStateChange(value);
                    }
                }
            }
        }

        /// <summary>
        /// Ticks left in the current step; e.g. interval 100 with 30 elapsed gives 70.
        /// </summary>
        public uint RemainingTime
        {
            get
            {
                if (this.currentRecipe == null)
                {
                    return 0;
                }

                // Unsigned, so this assumes waitTimeElapsed never passes the interval; Tick resets
                // it as soon as it reaches it.
                return currentRecipe.InteractionInterval - this.waitTimeElapsed;
            }
        }

        public bool IsReadyToHarvest
        {
            get
            {
                // Reads CurrentRecipe without a null check, so a NeedsInteraction tool must always
                // have a recipe.
                return this.State == ToolStates.NeedsInteraction 
                    && this.recipeCompletedSteps >= this.CurrentRecipe.NumberOfInteractions;
            }
        }

        public RecipeDefinition CurrentRecipe
        {
            get
            {
                return this.currentRecipe;
            }
        }

        public event Action<ToolStates> OnStateChange;

        /// <summary>
        /// Returns 1 when there is no recipe or the interval is 0, so the value reads as complete
        /// instead of dividing by zero.
        /// </summary>
        public float WaitProgress
        {
            get
            {
                if (this.currentRecipe == null)
                {
                    return 1f;
                }

                if (this.currentRecipe.InteractionInterval > 0)
                {
                    // Overall progress across all steps; e.g. interval 100, elapsed 50, 1 step
                    // done, 4 steps: (0.5 + 1) / 4 = 0.375.
                    return ((float)this.waitTimeElapsed / this.currentRecipe.InteractionInterval + this.recipeCompletedSteps) 
                        / this.currentRecipe.NumberOfInteractions;
                }
                else
                {
                    return 1f;
                }
            }
        }

        /// <summary>
        /// Raised from Tick with the new count each time a wait interval finishes.
        /// </summary>
        public event Action<uint> OnCompletedStepsChange;
        public uint CompletedSteps
        {
            get
            {
                return this.recipeCompletedSteps;
            }
        }

        /// <summary>
        /// Returns true when the action is allowed, and performs it when performWork is true; every
        /// return path sets failReason. Harvest needs NeedsInteraction with all steps done, Recipe
        /// needs Idle or NeedsInteraction with steps left, and Recycle needs no player gesturing at
        /// the tool.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason)
        {
            switch (workType)
            {
                case WorkType.Harvest:
                    if (this.state != ToolStates.NeedsInteraction)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    if (this.currentRecipe == null)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    // Harvest only when every step is done; fewer steps fall through to the final
                    // return false.
                    if (this.recipeCompletedSteps == this.currentRecipe.NumberOfInteractions)
                    {
                        // The permission check runs after the state checks, so a tool that is not
                        // ready reports ToolNotReady before any permission failure.
                        if (!this.houseData.FarmData.CheckPermissions(player, PlayerPermissions.Harvest, 
                            SpecificPermissionActions.HarvestBuildings, out failReason))
                        {
                            return false;
                        }

                        if (performWork)
                        {
                            // All rewards are granted before the state is reset;
                            // HouseActionPerformed gets the positive reward money and false, where
                            // the payment paths pass the negative price and true.
                            houseData.FarmData.EarnMoney(this.currentRecipe.RewardMoney, player);
                            houseData.FarmData.EarnResources(this.currentRecipe.RewardResources, player, false);
                            houseData.FarmData.EarnXp(this.currentRecipe.RewardXp, player, true);
                            houseData.FarmData.HouseActionPerformed(houseData, BasePosition, this.currentRecipe.RewardXp,
                                this.currentRecipe.RewardMoney, this.CurrentRecipe.RewardResources, false);
                            houseData.FarmData.RecipeComplete(this.currentRecipe, player);

                            // currentRecipe is cleared before OnSetRecipe, so listeners receive
                            // null to show the tool is empty.
                            this.State = ToolStates.Idle;
                            // OnStateChange has already fired above with CurrentRecipe still set;
                            // recipeCompletedSteps is left as it is until the next start resets
                            // it.
                            this.waitTimeElapsed = 0;
                            this.currentRecipe = null;

                            if (this.OnSetRecipe != null)
                            {
                                this.OnSetRecipe(this, currentRecipe);
                            }
                        }

                        return true;
                    }
                    // Reached when fewer steps are done than the total; ends at the shared return
                    // false with reason None.
                    break;

                case WorkType.Recipe:
                    // InProgress is rejected, so a step cannot be paid for again while its timer
                    // runs.
                    if (this.state != ToolStates.NeedsInteraction && this.state != ToolStates.Idle)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    // An Idle tool with no chosen recipe also fails here; a recipe must first be
                    // set with SetRecipe.
                    if (this.currentRecipe == null)
                    {
                        failReason = FailedActionReason.ToolNotReady;
                        return false;
                    }

                    // Starting a recipe resets the step count and needs Build permission; later
                    // steps below need the UseShops permission instead.
                    if (this.state == ToolStates.Idle)
                    {
                        if (!houseData.FarmData.CheckPermissions(player, PlayerPermissions.Build, out failReason))
                        {
                            return false;
                        }

                        // Money and resources are both checked before either is taken, so a failed
                        // check leaves the farm unchanged.
                        if (!houseData.FarmData.CanPay(this.currentRecipe.InteractionPrice, out failReason))
                        {
                            return false;
                        }
                        if (!houseData.FarmData.HasResources(this.currentRecipe.InteractionResources, out failReason))
                        {
                            return false;
                        }

                        if (performWork)
                        {
                            // Checks above run even when performWork is false, so CanInteract can
                            // ask without spending anything.
                            houseData.FarmData.TryBuy(this.currentRecipe.InteractionPrice, player);
                            houseData.FarmData.PayResources(this.currentRecipe.InteractionResources);
                            houseData.Building.FarmData.HouseActionPerformed(houseData,
                                BasePosition, 0, -this.currentRecipe.InteractionPrice, 
                                this.CurrentRecipe.InteractionResources, true);

                            // Starting clears both counters, so a step count left from an earlier
                            // harvest does not carry into the new run.
                            this.waitTimeElapsed = 0;
                            recipeCompletedSteps = 0;
                            this.State = ToolStates.InProgress;
                        }

                        return true;
                    }
                    else if (recipeCompletedSteps < this.currentRecipe.NumberOfInteractions)
                    {
                        // Reached from NeedsInteraction with steps left; each further step costs
                        // the same price and resources as the start.
                        if (!houseData.FarmData.CheckPermissions(player, PlayerPermissions.Plant, 
                            SpecificPermissionActions.UseShops, out failReason))
                        {
                            return false;
                        }

                        if (!houseData.FarmData.CanPay(this.currentRecipe.InteractionPrice, out failReason))
                        {
                            return false;
                        }
                        if (!houseData.FarmData.HasResources(this.currentRecipe.InteractionResources, out failReason))
                        {
                            return false;
                        }

                        if (performWork)
                        {
                            houseData.FarmData.TryBuy(this.currentRecipe.InteractionPrice, player);
                            houseData.FarmData.PayResources(this.currentRecipe.InteractionResources);
                            houseData.Building.FarmData.HouseActionPerformed(houseData,
                                BasePosition, 0, -this.currentRecipe.InteractionPrice, 
                                this.CurrentRecipe.InteractionResources, true);

                            // The step count is not changed here; Tick raises it when this step's
                            // wait ends. E.g. with 4 steps: start, wait (1), pay, wait (2), pay,
                            // wait (3), pay, wait (4), then harvest.
                            this.waitTimeElapsed = 0;
                            this.State = ToolStates.InProgress;
                        }

                        return true;
                    }
                    // A NeedsInteraction tool with all steps done lands here and fails with reason
                    // None; such a tool takes the Harvest path instead.
                    break;

                case WorkType.Recycle:
                    // Blocked only while a player is gesturing at this tool; the tool's state and
                    // any running recipe do not prevent recycling.
                    if (((IGestureLocation)this).IsOccupied)
                    {
                        failReason = FailedActionReason.NotPermitted;
                        return false;
                    }

                    if (performWork)
                    {
                        // The refund is computed from the definition and credited before the tool
                        // is removed from the house.
                        var moneyReward = houseData.Building.FarmData.GetRecycleMoney(this.Definition);
                        houseData.Building.FarmData.EarnMoney(moneyReward, player);
                        houseData.RemoveFurniture(this);
                        houseData.Building.FarmData.HouseActionPerformed(houseData,
                            this.BasePosition, 0, moneyReward, null, false);
                    }

                    failReason = FailedActionReason.None;
                    return true;
            }

            // Reached only when Harvest or Recipe breaks out of its case, or for a WorkType this
            // switch does not handle.
            failReason = FailedActionReason.None;
            return false;
        }

        /// <summary>
        /// Picks harvest or next step from state without performing either.
        /// </summary>
        public bool CanInteract(LocalPlayerScript player, out FailedActionReason failReason)
        {
            // Any tool not ready to harvest goes through the Recipe checks, and an InProgress tool
            // fails there with ToolNotReady.
            if (IsReadyToHarvest)
            {
                return this.Work(player, false, WorkType.Harvest, out failReason);
            }
            else
            {
                return this.Work(player, false, WorkType.Recipe, out failReason);
            }
        }

        public bool Interact(LocalPlayerScript player, bool performWork, bool openDialogs, out FailedActionReason failReason)
        {
            // Only an Idle tool can open the recipe panel; with openDialogs false, an Idle tool
            // reports success without opening anything.
            if (state == ToolStates.Idle)
            {
                if (openDialogs)
                {
                    if (!StageScript.Instance.CanOpenDialogs(player, out failReason))
                    {
                        return false;
                    }

                    // The player is marked busy at once, but the panel opens a frame later.
                    StageScript.Instance.Busy(player, LocalPlayerScript.BusyStates.Dialog);

                    // The lambda captures this tool and the player, so the panel opened next frame
                    // is bound to them.
                    player.StartCoroutine(Coroutines.DelayOneFrame(() =>
                    {
                        var obj = StageScript.Instance.PushPanel("UI/Game/RecipeSelect", player);
                        var selector = obj.GetComponent<RecipeSelectPanel>();
                        selector.SetTool(this, player);
                    }, false));
                }

                failReason = FailedActionReason.None;
                return true;
            }

            failReason = FailedActionReason.ToolNotReady;
            return false;
        }

        /// <summary>
        /// A recipe of the wrong tool type fails with no reason, unlike a busy tool.
        /// </summary>
        public bool CanStartRecipe(LocalPlayerScript player, RecipeDefinition recipe, out FailedActionReason failReason)
        {
            // The order of checks is tool type, then state, then CanBuy with the player and
            // recipe; of these, only the state check sets ToolNotReady.
            if (recipe.RecipeType != this.Definition.ToolType)
            {
                failReason = FailedActionReason.None;
                return false;
            }

            if (this.state != ToolStates.Idle)
            {
                failReason = FailedActionReason.ToolNotReady;
                return false;
            }

            if (!this.houseData.FarmData.CanBuy(player, recipe, out failReason))
            {
                return false;
            }

            failReason = FailedActionReason.None;
            return true;
        }

        /// <summary>
        /// Does not change state; the recipe only starts when Work with WorkType.Recipe is
        /// performed.
        /// </summary>
        public void SetRecipe(RecipeDefinition recipe)
        {
            // A recipe of the wrong type is logged and ignored: the previous recipe stays and no
            // event is raised. The state is not checked here.
            if (recipe.RecipeType != this.Definition.ToolType)
            {
                Debug.LogError("Invalid recipe assigned!");
                return;
            }

            this.currentRecipe = recipe;

            if (this.OnSetRecipe != null)
            {
                this.OnSetRecipe(this, this.currentRecipe);
            }
        }

        /// <summary>
        /// Only InProgress advances, so Idle ignores time and NeedsInteraction waits for the player
        /// however many ticks pass.
        /// </summary>
        public override void Tick(uint ticksPassed)
        {
            if (this.state == ToolStates.InProgress)
            {
                // E.g. interval 100, elapsed 90, ticksPassed 30: 120 reaches 100, so elapsed goes
                // to 0 and the step count rises by one. With an interval of 0, the first tick
                // completes a step even when ticksPassed is 0.
                this.waitTimeElapsed += ticksPassed;
                // Reaching the interval finishes exactly one step and then waits for a player;
                // extra ticks beyond the interval are dropped, not carried over.
                if (this.waitTimeElapsed >= this.currentRecipe.InteractionInterval)
                {
                    this.waitTimeElapsed = 0;
                    this.recipeCompletedSteps += 1;

                    // Raised before the state change, so its handlers still see InProgress.
                    if (this.OnCompletedStepsChange != null)
                    {
                        this.OnCompletedStepsChange(recipeCompletedSteps);
                    }

                    this.State = ToolStates.NeedsInteraction;
                }
            }
        }

        public event Action<IGestureLocation> OnMovedOrRecycled;

        bool IGestureLocation.IsSlotted
        {
            get
            {
                return this.Definition.IsSlotted;
            }
        }

        /// <summary>
        /// Looks up this tool's gesture resources from ShopManager by its definition.
        /// </summary>
        IGestureResourceDefinition IGestureLocation.GetResources()
        {
            return ShopManager.GetResources<HouseGestureResourceDefinition>(this.Definition);
        }

        int IGestureLocation.SlotCount
        {
            get
            {
                // A tool has a single gesture slot, so any slotIndex returns the same one.
                return 1;
            }
        }

        DecorationSlot IGestureLocation.GetSlot(int slotIndex)
        {
            return this.Definition.GestureSlot;
        }
        
        bool IGestureLocation.IsOccupied
        {
            get
            {
                // A tool that is not slotted is never occupied; a slotted one is occupied when any
                // present player's DecorationBeingGestured is this very object.
                if (this.Definition.IsSlotted)
                {
                    foreach (var p in StageScript.Instance.Players)
                    {
                        if (p == null)
                        {
                            continue;
                        }

                        if (p.DecorationBeingGestured == this)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        Vector3 IGestureLocation.WorldPosition
        {
            get
            {
                // The position depends on where the owning building sits on the stage, so it is
                // looked up on each read instead of stored.
                var slot = StageScript.Instance.GetHouseSlot(this.houseData.Building);
                return this.WorldPosition(slot);
            }
        }

        /// <summary>
        /// Starts from the base object and adds the state as an int; uint values are written as
        /// strings with GameMath.UIntToString and read back with ParseUIntAttribute.
        /// </summary>
        public override JObject ToJson()
        {
            JObject root = base.ToJson();
            root.Add(JSON_STATE, (int)this.state);
            // Recipe and progress are written only while a recipe is running; an Idle tool's
            // chosen recipe is not saved.
            switch (this.state)
            {
                case ToolStates.Idle:
                    break;

                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                    root.Add(JSON_RECIPE, currentRecipe.FullId);
                    root.Add(JSON_WAITTIMEELAPSED, GameMath.UIntToString(this.waitTimeElapsed));
                    root.Add(JSON_COMPLETESTEPS, GameMath.UIntToString(recipeCompletedSteps));
                    break;
            }

            return root;
        }

        /// <summary>
        /// Must write the same keys as the JObject overload, since FromJson reads both. The base
        /// gets writeObjectTags false, so its properties go into the one object opened here.
        /// </summary>
        public override void ToJson(JsonTextWriter writer, bool writeObjectTags = true)
        {
            if (writeObjectTags)
            {
                writer.WriteStartObject();
            }

            base.ToJson(writer, false);

            JsonHelper.AddProperty(writer, JSON_STATE, (int)this.state);

            switch (this.state)
            {
                case ToolStates.Idle:
                    break;

                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                    JsonHelper.AddProperty(writer, JSON_RECIPE, currentRecipe.FullId);
                    JsonHelper.AddProperty(writer, JSON_WAITTIMEELAPSED, GameMath.UIntToString(this.waitTimeElapsed));
                    JsonHelper.AddProperty(writer, JSON_COMPLETESTEPS, GameMath.UIntToString(recipeCompletedSteps));
                    break;
            }

            if (writeObjectTags)
            {
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// After the base, the layout is the state byte and then, for a running tool, the recipe
        /// hash, the elapsed ticks as a uint and the steps as a byte. FromBinary reads in the same
        /// order, so the two must change together.
        /// </summary>
        public override void ToBinary(BinaryWriter writer)
        {
            base.ToBinary(writer);

            writer.Write((byte)this.state);

            switch (this.state)
            {
                case ToolStates.Idle:
                    break;

                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                    // Binary stores the recipe as a hash and steps as one byte, so step counts
                    // above 255 would wrap.
                    writer.Write(currentRecipe.FullIdHash);
                    writer.Write(this.waitTimeElapsed);
                    writer.Write((byte)recipeCompletedSteps);
                    break;
            }
        }

        /// <summary>
        /// Returns false only when the base load fails; a missing state key defaults to 0, which is
        /// Idle, and missing progress keys default to 0.
        /// </summary>
        public override bool FromJson(JObject json)
        {
            if (!base.FromJson(json))
            {
                return false;
            }

            // Written to the field directly so loading raises no OnStateChange.
            state = (ToolStates)JsonHelper.ParseIntAttribute(json, JSON_STATE, 0);

            switch (this.state)
            {
                case ToolStates.Idle:
                    break;

                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                    string recipeId2 = JsonHelper.GetAttribute(json, JSON_RECIPE, string.Empty);
                    this.currentRecipe = ShopManager.GetRecipe(recipeId2);
                    // A recipe missing on load falls back to the tool type's default so a running
                    // tool keeps a recipe.
                    if (this.currentRecipe == null)
                    {
                        Debug.LogWarning("Recipe " + recipeId2 + " not found!");
                        this.currentRecipe = ShopManager.GetDefaultRecipe(Definition.ToolType);
                    }
                    // Progress is restored as saved, so a tool saved mid-wait resumes with the
                    // same remaining time.
                    this.waitTimeElapsed = JsonHelper.ParseUIntAttribute(json, JSON_WAITTIMEELAPSED, 0);
                    this.recipeCompletedSteps = JsonHelper.ParseUIntAttribute(json, JSON_COMPLETESTEPS, 0);
                    break;
            }

            return true;
        }

        public override void FromBinary(BinaryReader reader)
        {
            base.FromBinary(reader);

            // As in FromJson, the field is assigned directly and no OnStateChange is raised.
            state = (ToolStates)reader.ReadByte();

            switch (this.state)
            {
                case ToolStates.Idle:
                    break;

                case ToolStates.InProgress:
                case ToolStates.NeedsInteraction:
                    // An unknown hash falls back to the tool type's default, as the JSON path
                    // does, so a running tool keeps a recipe.
                    this.currentRecipe = ShopManager.GetRecipeByHash(reader.ReadInt32());
                    if (this.currentRecipe == null)
                    {
                        Debug.LogWarning("Recipe hash not found!");
                        this.currentRecipe = ShopManager.GetDefaultRecipe(Definition.ToolType);
                    }
                    // Read in the order ToBinary writes them: hash as an int, elapsed ticks as a
                    // uint, steps as a byte.
                    this.waitTimeElapsed = reader.ReadUInt32();
                    this.recipeCompletedSteps = reader.ReadByte();
                    break;
            }
        }

        /// <summary>
        /// Creates the contents object for a house tile, tied to this tool.
        /// </summary>
        public override HouseTileContents CreateTile(HouseTile tile)
        {
            return new Logic.Farm.House.Contents.HouseToolTileContents(this, tile);
        }
    }
}
