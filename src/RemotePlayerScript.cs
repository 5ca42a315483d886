/*
 * Marks a player as remote, adds a remote third-person input component and turns off controller
 * movement. Work started elsewhere is replayed here: state becomes Working, the work state
 * restarts at the current Time.time, and the start-work event fires.
 */
using System.Collections.Generic;

using Lorrevia.Utils;

using UnityEngine;

internal class RemotePlayerScript : PlayerScript {

	public override bool IsRemote {
		get {
			return true;
		}
	}

	protected override void Awake() {
		base.Awake();
		SceneUtils.AddMissingComponent<FWFRemoteThirdPersonInput>(this.gameObject);
		this.controller.EnableMovement = false;
	}

	public void SetVehicle(bool vehicle) {
		this.UsingVehicle = vehicle;
	}

	public void StartWork(WorkType workType, FarmItemDefinition item, int rotation, List<Logic.Farm.FarmTile> farmTiles) {
		this.State = PlayerState.Working;
		// The start time is the local Time.time when the call arrives, with both extra floats set
		// to zero.
		this.workState.StartFarm(workType, item, farmTiles, Time.time, 0f, 0f, rotation);
		this.workPerformed = false;
		this.InvokeStartWork();
	}

	public void StartWorkHouse(WorkType workType, HouseItemDefinition item, int rotation, List<Logic.Farm.House.HouseTile> farmTiles) {
		// Recipe work starts the house work state without switching the player into Working.
		if(workType != WorkType.Recipe) {
			this.State = PlayerState.Working;
		}
		this.workState.StartHouse(workType, item, farmTiles, Time.time, 0f, 0f, rotation);
		this.workPerformed = false;
		this.InvokeStartWork();
	}

	public override void DidPerformWork(WorkType work, FarmItemDefinition itemDefinition, List<Logic.Farm.FarmTile> farmTiles, int rotation, bool usingVehicle) {
		base.DidPerformWork(work, itemDefinition, farmTiles, rotation, usingVehicle);
	}

	public override void DidEndWork() {
		// Only a Working player goes back to Idle; other states are left as they are, and the base
		// method is not called.
		if(this.State == PlayerState.Working) {
			this.State = PlayerState.Idle;
		}
	}

}
