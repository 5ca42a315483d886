/*
 * Shows floating sprites over nearby farm or house tiles that need the local player's attention,
 * such as ripe crops, dry plants, hungry animals or ready buildings and tools. Awake builds a
 * fixed pool of icons, one per tile offset in a disc. SetPlayer then binds the player and main
 * camera and moves the icons onto a layer for that split-screen slot, which only Start's child
 * camera renders. Each Update maps every offset onto the player's tile and lets setTileIcon or
 * setHouseTileIcon pick sprite, height and visibility. It then fades icons at the edge of range
 * and lifts those right beside the player.
 */
using Logic;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Farm.House;
using Logic.Farm.House.Contents;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;
using static CharacterAnimator;

public class FarmTileIconDisplayer : MonoBehaviour
{
	/// <summary>
	/// Disc radius in tiles; 8 yields 197 offsets, which is the most icons that can show at once.
	/// </summary>
	private const int radius = 8;

	/// <summary>
	/// Heights above the tile or building position; animals, crops and flowers use the default.
	/// </summary>
	const float defaultIconHeight = 1;
	const float pondIconHeight = 0.3f;
	const float treeIconHeight = 1.5f;
	const float buildingIconHeight = 1.4f;
	const float houseIconHeight = 2f;

	public Sprite CropHarvestSprite;
	public Sprite NeedsWaterSprite;
	public Sprite BuildingReadySprite;
	public Sprite PondHarvestSprite;
	public Sprite AnimalHarvestSprite;
	public Sprite AnimalFeedSprite;
	public Sprite AdvanceJobSprite;
	public Sprite JobNeedsResourcesSprite;

	Camera tileIconCam;
	List<TileIcon> tileIcons;
	Camera mainCamera;
	LocalPlayerScript player;

	FarmData farmData;

	private Config.GameConfigSection.IconSize iconSize;

	private float closeIconScale = 1;

	SpriteRenderer createIcon()
	{
		GameObject iconObject = new GameObject("TileIcon");
		iconObject.transform.SetParent(transform);
		SpriteRenderer icon = iconObject.AddComponent<SpriteRenderer>();

		icon.sharedMaterial = Resources.Load<Material>("TileIcon");

		iconObject.layer = gameObject.layer;

		return icon;
	}

	/// <summary>
	/// Start reads mainCamera, so this must run before Start. Adding the split-screen slot to the
	/// layer puts each player's icons on their own layer (e.g. layer 10 plus slot 1 gives 11), and
	/// every pooled icon is moved onto it.
	/// </summary>
	public void SetPlayer(LocalPlayerScript player, Camera camera)
	{
		this.player = player;
		this.gameObject.layer += player.PlayerSelection.SplitScreenSlot;

		this.mainCamera = camera;

		for (int i = 0; i < tileIcons.Count; i++)
		{
			TileIcon icon = tileIcons[i];

			icon.transform.gameObject.layer = gameObject.layer;
		}
	}

	void Start()
	{
		tileIconCam = GetComponentInChildren<Camera>();
		if (tileIconCam != null)
		{
			// Parenting to the main camera and copying its viewport rect keep the icon view
			// aligned with this player's screen region.
			tileIconCam.transform.parent = mainCamera.transform;
			tileIconCam.rect = mainCamera.rect;
			SceneUtils.Reset(tileIconCam.transform);

			// Only this object's layer is drawn, e.g. layer 11 gives mask 2048.
			tileIconCam.cullingMask = 1 << gameObject.layer;
		}

		iconSize = Config.GameConfig.GameConfigSection.Show3DIcons;

		farmData = StageScript.Instance.FarmData;

	}

	void Awake()
	{
		tileIcons = new List<TileIcon>();

		// Keeps each offset whose Euclidean distance is at most radius, so the pool is a disc: (8,
		// 0) is kept and (6, 6), at about 8.49, is skipped.
		for (int z = -radius; z <= radius; z++)
		{
			for (int x = -radius; x <= radius; x++)
			{
				float dist = Mathf.Sqrt(x * x + z * z);
				if (dist > radius)
					continue;

				TileIcon icon = new TileIcon();
				icon.offset = new Int2(x, z);

				icon.renderer = createIcon();
				icon.transform = icon.renderer.transform;

				tileIcons.Add(icon);
			}
		}
	}

	/// <summary>
	/// Re-reads the icon size and re-syncs the viewport, preferring CameraEffects.ViewportRect when
	/// the main camera has that component.
	/// </summary>
	void OnSettingsChanged()
	{
		iconSize = Config.GameConfig.GameConfigSection.Show3DIcons;

		if (tileIconCam != null && mainCamera != null)
		{
			var cameraEffects = mainCamera.GetComponent<CameraEffects>();

			if (cameraEffects != null)
			{
				tileIconCam.rect = cameraEffects.ViewportRect;
			}
			else
			{
				tileIconCam.rect = mainCamera.rect;
			}
		}
	}

	void Update()
	{
		if (player == null || tileIconCam == null)
			return;

		if (iconSize == Config.GameConfigSection.IconSize.Disabled)
		{
			tileIconCam.enabled = false;
			return;
		}

		// Icons hide while the player is busy with anything but chat.
		tileIconCam.enabled = !(player.IsBusy && player.BusyState != LocalPlayerScript.BusyStates.Chat);

		closeIconScale = Mathf.Lerp(closeIconScale, player.State == PlayerScript.PlayerState.Working ? 0 : 1, Time.deltaTime * 12);

		var isInHouse = player.IsInHouse;

		// Without a chunk outdoors or a house indoors there is no tile to offset from, so the
		// icons keep last frame's state.
		if (!isInHouse && player.CurrentChunk == null)
			return;

		if (isInHouse && player.House == null)
			return;

		var icnCount = tileIcons.Count;

		var closeIconStartDist = 2;
		// Fading starts at 6 units indoors and 14 outdoors and runs over the next 2 units.
		var closeIconDist = 8 * (player.IsInHouse ? 1 : 2) - closeIconStartDist;

		Quaternion rot = mainCamera.transform.rotation;

		var playerPos = player.transform.position;

		var iconScale = iconSize == Config.GameConfigSection.IconSize.EnabledSmall ? 0.5f : 1;

		var scale = new Vector3(iconScale, iconScale, iconScale);

		for (int i = 0; i < icnCount; i++)
		{
			TileIcon icon = tileIcons[i];

			bool iconVisible;

			if (isInHouse)
			{
				var tileId = player.CurrentHouseTileId + icon.offset;
				iconVisible = setHouseTileIcon(tileId, icon, rot);
			}
			else
			{
				var tileId = player.CurrentTileId + icon.offset;
				iconVisible = setTileIcon(tileId, icon, rot);
			}

			icon.renderer.enabled = iconVisible;

			if (iconVisible)
			{
				var dist = (icon.transform.position._XZ() - playerPos._XZ()).magnitude;

				if (dist > closeIconDist)
				{
					// Scale is (1 - clamp01(excess / 2))² times the size factor. Outdoors at
					// distance 15 the excess is 1, giving 0.25, or 0.125 with small icons; at 16
					// the scale is 0.
					float scaleCoef = dist - closeIconDist;
					scaleCoef = 1 - Mathf.Clamp01(scaleCoef / closeIconStartDist);
					scaleCoef *= scaleCoef;

					scaleCoef *= iconScale;
					icon.transform.localScale = new Vector3(scaleCoef, scaleCoef, scaleCoef);
				}
				else
				{
					icon.transform.localScale = scale;
				}
				// Within 2 units icons rise by up to 0.5 along a smoothstep; at distance 1 the
				// lift is 0.25. The set methods rewrite the base position whenever it differs, so
				// the lift does not accumulate.
				if (dist < closeIconStartDist)
				{
					var f = 1 - Mathf.Clamp01(dist / closeIconStartDist);
					f = Mathf.SmoothStep(0, 1, f);
					icon.transform.position += new Vector3(0, f * 0.5f, 0);
				}
			}

		}
	}

	/// <summary>
	/// Returns false for missing or empty tiles, locked chunks and any state with nothing to
	/// report. Otherwise it sets the sprite by content category and state, floats the icon above
	/// the tile at that category's height and turns it to face the camera.
	/// </summary>
	bool setTileIcon(FarmTileId tile, TileIcon icon, Quaternion cameraRotation)
	{
		var farmTile = farmData.GetTile(tile);
		if (farmTile == null)
			return false;

		var content = farmTile.Contents;
		if (content == null)
			return false;

		if (!farmTile.Chunk.IsUnlocked)
			return false;

		float height = defaultIconHeight;
		var pos = farmTile.WorldPosition;

		switch (content.Category)
		{
			case FarmTileContentsType.Animal:
			{
				var animal = content as AnimalFieldContents;

				switch (animal.State)
				{
					case AnimalFieldContents.AnimalState.ReadyToHarvest:
						icon.renderer.sprite = AnimalHarvestSprite;
						break;
					case AnimalFieldContents.AnimalState.Growing:
					{
						// Growing animals show the feed sprite only on the field's main tile, and
						// only when the field's food is empty.
						if (animal.IsMainTile && animal.Field.FoodEmpty)
						{
							icon.renderer.sprite = AnimalFeedSprite;
						}
						else
						{
							return false;
						}
						break;
					}
				}
			}
			break;
			case FarmTileContentsType.Building:
			{
				height = buildingIconHeight;

				var building = content as BuildingTileContents;

				//check if tile is topleft; othrewise there is another TileContents
				if (building.Building.TopLeftTile != tile)
					return false;

				pos = building.Building.WorldPosition;

				FailedActionReason reason;
				// Needs both a permitted interaction and the building's consent to show an icon.
				// Periodic harvests get the crop sprite, the listed services get the ready sprite,
				// and other interactions get nothing.
				if (building.Building.CanInteract(player, out reason) && building.Building.ShowInteractTileIcon(player))
				{
					switch (building.Building.Definition.Interaction)
					{
						case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
							icon.renderer.sprite = CropHarvestSprite;
							break;
						case BuildingDefinition.BuildingInteractions.SellResources:
						case BuildingDefinition.BuildingInteractions.PurchaseResources:
						case BuildingDefinition.BuildingInteractions.RefillFuel:
						case BuildingDefinition.BuildingInteractions.ExchangeResources:
						case BuildingDefinition.BuildingInteractions.Feeder:
						case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
						case BuildingDefinition.BuildingInteractions.Farmhand:
						case BuildingDefinition.BuildingInteractions.BoostIncome:
						case BuildingDefinition.BuildingInteractions.PayFarmhands:
						case BuildingDefinition.BuildingInteractions.ExtraStorage:
							icon.renderer.sprite = BuildingReadySprite;
							break;
						default:
							return false;
					}
				}
				else
				{
					return false;
				}
			}
			break;
			case FarmTileContentsType.House:
			{
				height = buildingIconHeight;
				var house = content as HouseBuildingTileContents;

				//check if tile is topleft; othrewise there is another TileContents
				if (house.House.TopLeftTile != tile)
					return false;

				pos = house.House.WorldPosition;

				var layout = house.House.HouseData;
				// A finished house shows the first tool waiting for an interaction this player can
				// do, with the ready or advance-job sprite, at houseIconHeight. An unfinished
				// house shows the ready sprite when the player can interact with it.
				if (house.House.State == HouseBuilding.HouseConstructionState.Complete)
				{
					bool anyTool = false;
					foreach (var furniture in layout.Furniture)
					{
						if (furniture.Definition.Category != HouseItemType.Tools)
							continue;

						var tool = furniture as HouseTool;
						switch (tool.State)
						{
							case Logic.Farm.House.Furniture.HouseTool.ToolStates.NeedsInteraction:
							{
								if (tool.CanInteract(player, out FailedActionReason reason))
								{
									if (tool.IsReadyToHarvest)
									{
										icon.renderer.sprite = BuildingReadySprite;
									}
									else
									{
										icon.renderer.sprite = AdvanceJobSprite;
									}
									height = houseIconHeight;
									anyTool = true;
								}
							}
							break;
						}

						if (anyTool)
							break;
					}
					if (!anyTool)
						return false;
				}
				else if (house.House.CanInteract(player, out FailedActionReason reason))
				{
					icon.renderer.sprite = BuildingReadySprite;
				}
				else
				{
					return false;
				}
			}
			break;
			case FarmTileContentsType.Crop:
			{
				var crop = content as FarmCrop;

				switch (crop.State)
				{
					case FarmCrop.PlantState.ReadyToHarvest:
						icon.renderer.sprite = CropHarvestSprite;
						break;
					case FarmCrop.PlantState.Growing:
						// A growing crop asks for water below 0.1 unless it rains or snows, and at
						// 0.01 or below in any weather. So 0.05 in rain shows nothing, while 0.005
						// shows the icon. Irrigated tiles show nothing.
						if ((crop.WaterProgress < 0.1f && farmData.CurrentWeather != WeatherEffects.Rain && farmData.CurrentWeather != WeatherEffects.Snow) || crop.WaterProgress <= 0.01f)
						{
							if (!crop.Tile.Irrigated)
								icon.renderer.sprite = NeedsWaterSprite;
							else
								return false;
						}
						else
						{
							return false;
						}
						break;

					default:
						return false;
				}
			}
			break;
			case FarmTileContentsType.Pond:
			{
				height = pondIconHeight;
				var pond = content as PondContents;
				switch (pond.Pond.State)
				{
					case Pond.PondState.ReadyToHarvest:
						icon.renderer.sprite = PondHarvestSprite;
						break;
					case Pond.PondState.Waiting:
						return false;
				}
			}

			break;
			case FarmTileContentsType.Tree:
			{
				var tree = content as FarmTree;

				height = treeIconHeight;
				switch (tree.State)
				{
					case Logic.Farm.Contents.FarmTree.TreeState.ReadyToGather:
						icon.renderer.sprite = CropHarvestSprite;
						break;
					default:
						return false;
				}
			}
			break;
			case FarmTileContentsType.Flower:
			{
				var crop = content as FarmFlower;

				switch (crop.State)
				{
					case FarmFlower.FlowerState.ReadyToHarvest:
						icon.renderer.sprite = CropHarvestSprite;
						break;
					case FarmFlower.FlowerState.Growing:
						// Flowers use thresholds of 0.3 and 0.1 and skip the irrigation check.
						if ((crop.WaterProgress < 0.3f && farmData.CurrentWeather != WeatherEffects.Rain && farmData.CurrentWeather != WeatherEffects.Snow) || crop.WaterProgress <= 0.1f)
						{
							icon.renderer.sprite = NeedsWaterSprite;
						}
						else
						{
							return false;
						}
						break;
					default:
						return false;
				}
			}
			break;

			default:
				return false;
		}

		pos.y += height;
		if (icon.transform.position != pos)
			icon.transform.position = pos;

		if (icon.transform.rotation != cameraRotation)
			icon.transform.rotation = cameraRotation;

		return true;
	}

	/// <summary>
	/// Interior counterpart of setTileIcon that reads the middle content layer. Only tools waiting
	/// for interaction show an icon, at their top-left tile and a fixed height of 1, positioned for
	/// the player's house slot.
	/// </summary>
	bool setHouseTileIcon(Int2 tile, TileIcon icon, Quaternion cameraRotation)
	{
		var tileData = player.House.HouseData.GetTile(tile);

		if (tileData == null)
			return false;

		var content = tileData.ContentsMid;
		if (content == null)
			return false;

		float height = 1f;
		var layer = player.HouseSlot;
		var pos = tileData.WorldPosition(layer);

		switch (content.Category)
		{
			case HouseTileContentsType.Tool:
			{
				var setuptool = content as HouseToolTileContents;

				//check if tile is topleft; othrewise there is another TileContents
				if (setuptool.Tool.TopLeftTile != tile)
					return false;

				pos = setuptool.Tool.WorldPosition(layer);

				switch (setuptool.Tool.State)
				{
					case HouseTool.ToolStates.NeedsInteraction:
					{
						FailedActionReason reason;
						if (setuptool.Tool.CanInteract(player, out reason))
						{
							if (setuptool.Tool.IsReadyToHarvest)
							{
								icon.renderer.sprite = BuildingReadySprite;
							}
							else
							{
								icon.renderer.sprite = AdvanceJobSprite;
							}
						}
						else if (reason == FailedActionReason.NotEnoughResources)
						{
							icon.renderer.sprite = JobNeedsResourcesSprite;
						}
						else
						{
							return false;
						}
					}
					break;
					default:
						return false;
				}
			}
			break;
			default:
				return false;
		}

		pos.y += height;
		if (icon.transform.position != pos)
			icon.transform.position = pos;

		if (icon.transform.rotation != cameraRotation)
			icon.transform.rotation = cameraRotation;

		return true;
	}

	/// <summary>
	/// Pooled icon: its offset from the player's tile, plus its renderer and cached transform.
	/// </summary>
	class TileIcon
	{
		public Int2 offset;
		public SpriteRenderer renderer;
		public Transform transform;
	}
}
