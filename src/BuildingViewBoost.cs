/*
 * Shows the level of a boost building. A label shows the higher of its farm boost level and extra
 * storage level. Only one child of TiersRoot is shown at a time, and its alpha follows a progress
 * value. The display is refreshed in Init, after each harvest, and by a loop that repeats every
 * one to two seconds. The loop enumerator is created in Init and started again from OnEnable and
 * Start.
 */
using System.Collections;
using Logic.Farm.Buildings;
using Lorrevia.Utils;
using UnityEngine;

internal class BuildingViewBoost : BuildingView
{
	[Header("Boost Properties")]
	public GameObject TiersRoot;
	public TMPro.TextMeshPro LevelLabel;
	public float MinAlpha = 0;
	public bool FullProgressEachTier = true;

	Building building;
	MaterialPropertyBlock propBlock;
	int lastLevel = -1;

	protected override void Awake()
	{
		base.Awake();

		// The albedo hash is set up here so that RefreshTier can use it as early as Init.
		FarmCropView.InitHashes();

		propBlock = new MaterialPropertyBlock();
	}

	public override void Init(FarmDataView farmDataView, BaseBuilding baseBuilding)
	{
		base.Init(farmDataView, baseBuilding);

		building = baseBuilding as Building;
		if (building != null)
		{
			RefreshTier();

			building.OnHarvest += Building_OnHarvest;
			refreshTierCoroutine = refreshTier();
		}
	}

	private void Building_OnHarvest()
	{
		RefreshTier();
	}

	protected override void OnDestroy()
	{
		if (building != null)
		{
			building.OnHarvest -= Building_OnHarvest;
		}
		base.OnDestroy();
	}

	void RefreshTier()
	{
		int level = Mathf.Max((int)building.FarmBoostLevel, (int)building.ExtraStorageLevel);
		// The label text is rewritten only when the level changes. lastLevel starts at -1, so the
		// first refresh always sets it.
		if (LevelLabel != null && level != lastLevel)
		{
			LevelLabel.text = level.ToString("");
			lastLevel = level;
		}

		if (TiersRoot == null) return;

		var totalTiers = TiersRoot.transform.childCount;
		// Levels are read as 0 to 100 and split evenly across the children. For example, level 45
		// with 4 tiers gives floor(0.45 * 4) = 1. Level 100 gives 4, which is clamped to the last
		// tier, 3.
		var currentTier = Mathf.FloorToInt(((float)level / 100) * totalTiers);
		currentTier = GameMath.Clamp(0, totalTiers-1, currentTier);
		for (int i = 0; i < totalTiers; i++)
		{
			Transform tier = TiersRoot.transform.GetChild(i);
			tier.gameObject.SetActive(i == currentTier);

			if (tier.gameObject.activeSelf)
			{
				var renderer = tier.GetComponent<Renderer>();
				var progress = 0f;

				if (FullProgressEachTier)
				{
					progress = building.WaitProgress;
				}
				else
				{
					// With 4 tiers the split is 25, so level 45 in tier 1 gets progress (45 - 25)
					// / 25 = 0.8 and an alpha of Lerp(MinAlpha, 1, 0.8).
					var tierLevelSplit = (int)(100f / (float)totalTiers);
					progress = Mathf.Clamp01((float)(level - (currentTier * tierLevelSplit)) / (float)tierLevelSplit);
				}

				// A property block sets the colour per renderer and leaves the shared material
				// untouched. The material's RGB values are kept and only the alpha changes.
				renderer.GetPropertyBlock(propBlock);
				var color = renderer.sharedMaterial.color;

				propBlock.SetColor(
					FarmCropView.AlbedoHash,
					new Color(color.r, color.g, color.b, Mathf.Lerp(MinAlpha, 1f, progress)));

				renderer.SetPropertyBlock(propBlock);
			}
		}
	}

	void OnEnable()
	{
		base.OnEnable();

		if(refreshTierCoroutine != null) StartCoroutine(refreshTierCoroutine);
	}

	protected override void Start()
	{
		base.Start();

		if(refreshTierCoroutine != null) StartCoroutine(refreshTierCoroutine);
	}

	IEnumerator refreshTierCoroutine;
	IEnumerator refreshTier()
	{
		while (true)
		{
			RefreshTier();
			// Random.value is in the range 0 to 1, so each pass waits between one and two seconds.
			yield return new WaitForSeconds(Random.value + 1);
		}
	}
}
