/*
 * Adds harvest feedback to a building view. When the building enters the FuelWaiting state while
 * its object is active, the view plays the ParticleGroup and Animation on each configured effect
 * object. It then spawns the definition's harvest FX under this transform.
 */
using Logic.Farm.Buildings;
using UnityEngine;

internal class BuildingView : BaseBuildingView
{
	[Header("Building Properties")]
	public GameObject[] HarvestEffects;

	Building building;
	public override void Init(FarmDataView farmDataView, BaseBuilding baseBuilding)
	{
		base.Init(farmDataView, baseBuilding);
		if (baseBuilding != null)
		{
			building = baseBuilding as Building;

			var resources = ShopManager.GetResources(baseBuilding.Definition);
			// The state handler is attached only when there is something to show: either local
			// effect objects or a HarvestFxPrefab in the shop resources. OnDestroy detaches it
			// whenever building is set.
			if ((HarvestEffects != null && HarvestEffects.Length > 0) || (resources != null && resources.HarvestFxPrefab != null)) { 
				building.OnStateChange += Building_OnStateChange;
			}
		}
	}


	protected override void OnDestroy()
	{
		if (building != null)
		{
			building.OnStateChange -= Building_OnStateChange;
		}
		base.OnDestroy();
	}

	private void Building_OnStateChange(Building.BuildingState state)
	{
		if (!gameObject.activeInHierarchy) return;

		if (state == Building.BuildingState.FuelWaiting)
		{
			foreach (var effect in HarvestEffects)
			{
				var particles = effect.GetComponent<ParticleGroup>();
				if (particles != null)
				{
					particles.Play();
				}

				var anim = effect.GetComponent<Animation>();
				if (anim != null)
				{
					anim.Play();
				}
			}
			FarmTileContentsView.InstantiateHarvestFX(building.Definition, transform);
		}
	}
}
