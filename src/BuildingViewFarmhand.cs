/*
 * Builds the preview form of the farmhand building. When Init receives neither a farm view nor a
 * building, it spawns the farmhand preview character as a child and dresses it with the farm's
 * saved farmhand selection. It then moves the character to PreviewModelPosition on the preview
 * layer and turns off its IK solver and that solver's auto-disabler.
 */
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;

internal class BuildingViewFarmhand : BuildingView
{
	public override void Init(FarmDataView farmDataView, BaseBuilding baseBuilding)
	{
		// With both arguments null, the base Init attaches no building events and does no
		// AutoDisabler registration.
		base.Init(farmDataView, baseBuilding);

		// Fake farmhand avatar
		if (farmDataView == null && baseBuilding == null)
		{
			GameObject prefab = ShopManager.LoadResourceGameObject("base", "FarmhandPreview", "Characters/");
			var itemList = Resources.Load<FarmhandClothesDefinition>("FarmhandClothes");

			var avatarGameObject = GameObject.Instantiate(prefab, transform);
			var avatarBody = avatarGameObject.GetComponent<CharacterBody>();
			avatarBody.SetAvatar(itemList.GetSelection(0, StageScript.Instance.FarmData.FarmHeader.FarmhandSelection), true);

			avatarGameObject.transform.localPosition = PreviewModelPosition;
			avatarGameObject.SetLayerRecursive(GameGlobals.LayerPreview);

			var solver = avatarBody.GetComponentInChildren<RootMotion.SolverManager>();
			if (solver != null)
				solver.enabled = false;

			var disabler = avatarBody.GetComponentInChildren<SolverManagerAutoDisabler>();
			if (disabler != null)
				disabler.enabled = false;

			var anim = avatarBody.GetComponentInChildren<Animator>();

			// Advancing the animator by one second puts the model into its animated pose before it
			// is shown.
			if (anim != null)
				anim.Update(1f);
		}
	}
}
