/*
 * Base behaviour for a farm-working character moved through its Rigidbody. State changes record
 * the time and raise OnStateChanged. StartWorking and PerformWork use the static CanWorkTile to
 * choose a work type for a tile on the assigned Building's farm, then update state and timing.
 * When the farmhand is not remote and the stage is online and playing, they also send the matching
 * network message. Start assigns the Rigidbody, so the position and velocity methods depend on it
 * having run, and Building must be set before any work call.
 */
using System;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Mode;
using Lorrevia.Utils;
using RootMotion.FinalIK;
using UnityEngine;

public abstract class FarmhandScript : MonoBehaviour, ICharacterController
{
	/// <summary>
	/// When true, StartWorking and PerformWork skip their network sends.
	/// </summary>
	public abstract bool IsRemote { get; }

	public event Action<FarmhandScript> OnStartWork;

	public event Action<FarmhandScript.FarmhandState> OnStateChanged;

	public event Action<Vector3, Vector3> OnTeleport;

	public event Action<FarmhandScript> OnDestroyed;

	/// <summary>
	/// The stored transform is told about teleports, and on an online host its network view is
	/// destroyed along with this object.
	/// </summary>
	public void SetNetworkTransform(NetworkFarmhandTransform networkTransform)
	{
		this.networkTransform = networkTransform;
	}

	public Building Building
	{
		get
		{
			return this.building;
		}
		set
		{
			this.building = value;
		}
	}

	public void SetPosition(Vector3 position, bool applyDelta = false)
	{
		// Without applyDelta the body jumps directly and loses its velocity; with it, MovePosition
		// moves it through the physics step.
		if (!applyDelta)
		{
			this.rb.velocity = Vector3.zero;
			this.rb.position = position;
		}
		else
		{
			this.rb.MovePosition(position);
		}
	}

	public void SetVelocity(Vector3 velocity)
	{
		this.rb.velocity = velocity;
	}

	public void SetRotation(Quaternion rotation)
	{
		this.rb.MoveRotation(rotation);
	}

	public Vector3 Velocity
	{
		get
		{
			return this.rb.velocity;
		}
	}

	public FarmhandScript.FarmhandState State
	{
		get
		{
			return this.state;
		}
		protected set
		{
			// Setting the current value again is ignored: no event fires and the timestamp is left
			// unchanged.
			if (this.state != value)
			{
				this.lastStateChangeTime = Time.time;
				if (this.OnStateChanged != null)
				{
					// The event fires before the field changes, so a handler that reads State
					// still sees the old state.
					this.OnStateChanged(value);
				}
				this.state = value;
			}
		}
	}

	public virtual void Start()
	{
		this.rb = base.GetComponent<Rigidbody>();
		// A low sleep threshold keeps slow-moving bodies simulated.
		this.rb.sleepThreshold = 0.01f;
		this.rb.velocity = Vector3.zero;
		this.rb.isKinematic = false;
		if (GameInit.Instance.DedicatedServer)
		{
			this.rb.useGravity = false;
		}
		else
		{
			this.rb.useGravity = true;
		}
		// Assigned to the field directly, so no OnStateChanged fires at start.
		this.state = FarmhandScript.FarmhandState.Idle;
		this.lastStateChangeTime = 0f;
		this.collider = base.GetComponent<Collider>();
		GrounderFBBIK grounder = base.GetComponentInChildren<GrounderFBBIK>();
		// Each IK component is optional. When present, the grounder is set to its fastest quality
		// and the full-body solver to zero iterations.
		if (grounder != null)
		{
			grounder.solver.quality = Grounding.Quality.Fastest;
		}
		FullBodyBipedIK fullBodyIK = base.GetComponentInChildren<FullBodyBipedIK>();
		if (fullBodyIK != null)
		{
			fullBodyIK.solver.iterations = 0;
		}
	}

	public abstract void ReturnToBase();

	public FarmTile WorkTile
	{
		get
		{
			return this.workTile;
		}
	}

	public WorkType WorkType
	{
		get
		{
			return this.workType;
		}
	}

	protected void StartWorking(FarmTileId targetTile)
	{
		WorkType workType;
		if (FarmhandScript.CanWorkTile(targetTile, this.building.FarmData, out workType))
		{
			// State is set, and its event fires, before workTile and workType are assigned, so
			// handlers still see the previous work values.
			this.State = FarmhandScript.FarmhandState.Working;
			this.workTile = this.building.FarmData.GetTile(targetTile);
			this.workType = workType;
			this.performedWork = false;
			float num;
			// An empty tile (for example gravel to plow) passes a null item definition. The second
			// duration comes back through the out parameter as the animation duration.
			this.workDuration = GameGlobals.WorkDuration(workType, this.workTile.IsEmpty ? null : this.workTile.Contents.ShopItemDefinition, false, out num);
			this.workAnimationDuration = num;
			if (this.OnStartWork != null)
			{
				this.OnStartWork(this);
			}
			if (!this.IsRemote && StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying)
			{
				StageScript.Instance.NetworkLogic.SendFarmhandStartWork(this, targetTile);
			}
		}
		else
		{
			this.State = FarmhandScript.FarmhandState.Idle;
			if (!this.IsRemote && StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying)
			{
				StageScript.Instance.NetworkLogic.SendFarmhandIdle(this);
			}
		}
	}

	protected void PerformWork(FarmTileId targetTile)
	{
		WorkType workType;
		// The tile is checked again when the work is done, so a tile that changed since
		// StartWorking is skipped without work or a network message.
		if (!FarmhandScript.CanWorkTile(targetTile, this.building.FarmData, out workType))
		{
			return;
		}
		FailedActionReason failedActionReason;
		// This is the same Work call that CanWorkTile makes with false, here made with true.
		this.building.FarmData.Work(null, true, this.building.FarmData.GetTile(targetTile), workType, out failedActionReason, null, -1);
		if (!this.IsRemote && StageScript.Instance.IsOnline && StageScript.Instance.IsPlaying)
		{
			StageScript.Instance.NetworkLogic.SendFarmhandPerformWork(this, targetTile);
		}
	}

	/// <summary>
	/// Returns true only for a supported case, and workType is meaningful only then; on false it
	/// can hold Harvest, Plow or Refill. A missing tile returns false. An empty tile qualifies only
	/// with a gravel floor that passes the plow check. Buildings qualify only with periodic-harvest
	/// interaction. Ponds and trees can only be harvested. Other categories return false.
	/// </summary>
	public static bool CanWorkTile(FarmTileId tile, FarmData farmData, out WorkType workType)
	{
		workType = global::WorkType.Harvest;
		FarmTile farmTile = farmData.GetTile(tile);
		if (farmTile == null)
		{
			return false;
		}
		if (farmTile.IsEmpty)
		{
			if (farmTile.Floor == FarmTileState.Gravel)
			{
				workType = global::WorkType.Plow;
				FailedActionReason failedActionReason;
				if (farmData.Work(null, false, farmTile, workType, out failedActionReason, null, -1))
				{
					return true;
				}
			}
			return false;
		}
		FarmTileContentsType category = farmTile.Contents.Category;
		switch (category)
		{
		case FarmTileContentsType.Building:
		{
			BuildingTileContents buildingTileContents = (BuildingTileContents)farmTile.Contents;
			if (buildingTileContents.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.PeriodicHarvest)
			{
				workType = global::WorkType.Harvest;
				FailedActionReason failedActionReason2;
				if (buildingTileContents.CanWork(null, workType, out failedActionReason2, -1))
				{
					return true;
				}
			}
			break;
		}
		case FarmTileContentsType.Animal:
		{
			AnimalFieldContents animalFieldContents = (AnimalFieldContents)farmTile.Contents;
			switch (animalFieldContents.State)
			{
			case AnimalFieldContents.AnimalState.ReadyToHarvest:
			{
				workType = global::WorkType.Harvest;
				FailedActionReason failedActionReason3;
				return animalFieldContents.CanWork(null, workType, out failedActionReason3, -1);
			}
			// A growing animal field needs a refill only while it has pending feeds; with zero
			// pending feeds there is no work.
			case AnimalFieldContents.AnimalState.Growing:
				if (animalFieldContents.Field.PendingFeeds > 0u)
				{
					workType = global::WorkType.Refill;
					FailedActionReason failedActionReason4;
					return animalFieldContents.CanWork(null, workType, out failedActionReason4, -1);
				}
				break;
			}
			break;
		}
		case FarmTileContentsType.Crop:
		{
			FarmCrop farmCrop = (FarmCrop)farmTile.Contents;
			switch (farmCrop.State)
			{
			case FarmCrop.PlantState.ReadyToHarvest:
			{
				workType = global::WorkType.Harvest;
				FailedActionReason failedActionReason5;
				return farmCrop.CanWork(null, workType, out failedActionReason5, -1);
			}
			case FarmCrop.PlantState.Growing:
				// A growing crop is refilled only below 0.15 water progress: 0.1 gives Refill, and
				// 0.2 gives no work.
				if (farmCrop.WaterProgress < 0.15f)
				{
					workType = global::WorkType.Refill;
					FailedActionReason failedActionReason6;
					return farmCrop.CanWork(null, workType, out failedActionReason6, -1);
				}
				break;
			}
			break;
		}
		case FarmTileContentsType.Flower:
		{
			FarmFlower farmFlower = (FarmFlower)farmTile.Contents;
			switch (farmFlower.State)
			{
			case FarmFlower.FlowerState.ReadyToHarvest:
			{
				workType = global::WorkType.Harvest;
				FailedActionReason failedActionReason7;
				return farmFlower.CanWork(null, workType, out failedActionReason7, -1);
			}
			case FarmFlower.FlowerState.Growing:
				// Uses the same 0.15 water threshold as crops.
				if (farmFlower.WaterProgress < 0.15f)
				{
					workType = global::WorkType.Refill;
					FailedActionReason failedActionReason8;
					return farmFlower.CanWork(null, workType, out failedActionReason8, -1);
				}
				break;
			}
			break;
		}
		case FarmTileContentsType.Pond:
		{
			PondContents pondContents = (PondContents)farmTile.Contents;
			FailedActionReason failedActionReason9;
			if (pondContents.CanWork(null, global::WorkType.Harvest, out failedActionReason9, -1))
			{
				workType = global::WorkType.Harvest;
				return true;
			}
			break;
		}
		case FarmTileContentsType.Tree:
		{
			FarmTree farmTree = (FarmTree)farmTile.Contents;
			FailedActionReason failedActionReason10;
			if (farmTree.CanWork(null, global::WorkType.Harvest, out failedActionReason10, -1))
			{
				workType = global::WorkType.Harvest;
				return true;
			}
			break;
		}
		}
		return false;
	}

	protected void InvokeTeleport(Vector3 from, Vector3 to)
	{
		// The network transform receives the destination and current rotation before listeners
		// receive both endpoints.
		if (this.networkTransform != null)
		{
			this.networkTransform.WasTeleported(to, base.transform.rotation);
		}
		if (this.OnTeleport != null)
		{
			this.OnTeleport(from, to);
		}
	}

	public float Speed
	{
		get
		{
			// The horizontal speed is the magnitude of what GameMath._XZ derives from the
			// velocity.
			return GameMath._XZ(this.rb.velocity).magnitude;
		}
	}

	public void Destroy()
	{
		// Unity defers the actual destruction to the end of the frame, so OnDestroyed listeners
		// still receive a live object.
		UnityEngine.Object.Destroy(base.gameObject);
		if (this.OnDestroyed != null)
		{
			this.OnDestroyed(this);
		}
	}

	private void OnDestroy()
	{
		// Only an online host with a network transform removes the view. It returns quietly when
		// the round, its data or its network logic is missing.
		if (this.networkTransform != null && BaseStageScript.HasInstance && StageScript.Instance.IsOnline && StageScript.Instance.IsHost)
		{
			FarmWithFriendsGameRound currentRound = Lorrevia.GameUtils.Mode.GameManager.GetCurrentRound<FarmWithFriendsGameRound>();
			if (currentRound != null && currentRound.GameData != null && currentRound.GameData.NetworkLogic != null)
			{
				currentRound.GameData.NetworkLogic.DestroyNetworkView(this.networkTransform.gameObject);
			}
		}
	}

	protected NetworkFarmhandTransform networkTransform;

	protected Building building;

	protected Rigidbody rb;

	protected Collider collider;

	/// <summary>
	/// Time.time of the last state change; Start sets it to 0.
	/// </summary>
	protected float lastStateChangeTime;

	protected FarmhandScript.FarmhandState state;

	private FarmTile workTile;

	private WorkType workType;

	/// <summary>
	/// Set by StartWorking from GameGlobals.WorkDuration, together with workAnimationDuration.
	/// </summary>
	protected float workDuration;

	protected float workAnimationDuration;

	/// <summary>
	/// Reset to false by StartWorking; this class never sets it to true.
	/// </summary>
	protected bool performedWork;

	public enum FarmhandState
	{
		Idle,
		GoingToTile,
		TeleportingToTile,
		Working,
		Jump
	}
}
