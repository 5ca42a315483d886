/*
 * Builds a teleport minimap: it picks a square window of farm chunks around the unlocked area,
 * renders that window's tiles once into a RenderTexture through a temporary tilemap and camera,
 * and lays icons and teleport buttons over it. Start turns off the parent canvas scaler and starts
 * a coroutine that, one frame later, runs CheckMapBounds first, because minChunk and maxChunk feed
 * every later step, and allocates the view-state cache before GenerateTexture reads it. Each
 * tile's picture comes from GetTileIndex, which picks either a road autotile or a terrain autotile
 * chosen by comparing the tile's cached view state with its neighbours. Overlay positions share
 * one mapping, a base position and map size at ChunkSize * 2 world units per chunk, and a button
 * click teleports this panel's player and closes the panel. DoDestroy and OnDestroy undo the
 * scaler change, the player-event subscriptions and the generated texture.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using UnityEngine.EventSystems;
using TMPro;

using Lorrevia;
using Lorrevia.Utils;

using Logic.Farm;
using Logic.Farm.Buildings;
using UnityEngine.U2D;
using Config;
using Logic.Farm.Contents;

internal class TeleportPanel : MilkPanel
{
	/// <summary>
	/// ButtonPrefab is instantiated once per teleport building under ButtonRoot; setupButton
	/// expects a TextMeshProUGUI label and an Image whose name ends in Overlay, and the panel
	/// expects a Button for selection and clicks.
	/// </summary>
	[Header("Teleport Properties")]

	public GameObject ButtonPrefab;
	/// <summary>
	/// Parent of every overlay icon and button; its RectTransform rect turns fractional map
	/// positions into anchored positions, so its size must match the displayed map.
	/// </summary>
	public GameObject ButtonRoot;

	/// <summary>
	/// Receives one Image per chunk of the window; LoadChunkMaps sets its column count and cell
	/// size from the window and the RawImage rect.
	/// </summary>
	public GridLayoutGroup MapChunksRoot;

	/// <summary>
	/// Used only for this panel's player when it is the sole local player; with several local
	/// players every local icon uses SplitScreenPlayerPrefab, whose child 0 is read as an Image to
	/// tint.
	/// </summary>
	public GameObject PlayerPrefab;
	public GameObject SplitScreenPlayerPrefab;
	/// <summary>
	/// Must carry TeleportPanelRemotePlayerIcon, which receives the map base position and total
	/// size.
	/// </summary>
	public GameObject RemotePlayerPrefab;
	/// <summary>
	/// Must carry TeleportPanelFarmhandIcon, filled in the same way as remote player icons.
	/// </summary>
	public GameObject FarmhandPrefab;

	/// <summary>
	/// Holds one sprite per chunk definition, looked up by the definition Id.
	/// </summary>
	public SpriteAtlas ChunkAtlas;

	/// <summary>
	/// Teleport index of the point the player stands at: that button is preselected and gets no
	/// click listener. Non-Building entries use -1, so they count as current while this stays at
	/// its default; -2 asks minimapCoroutine for a preselection.
	/// </summary>
	[NonSerialized]
	public int CurrentTeleportIndex = -1;

	/// <summary>
	/// Layout of tilemapDefinition.Tiles: RoadTileCount road tiles first, then one block of
	/// TerrainTileCount autotiles per view state, as GetTileIndexOffset lays out.
	/// </summary>
	public const int RoadTileCount = 6;
	public const int TerrainTileCount = 15;

	/// <summary>
	/// Memoised GetViewState result for one tile; stored as a nullable in viewStateCache so null
	/// means not yet computed.
	/// </summary>
	private struct MinimapTileStateCache
	{
		public MinimapTileState State;
		public uint Id;
		public bool IsHarvestable;

		public MinimapTileStateCache(MinimapTileState state, uint id, bool isHarvestable)
		{
			State = state;
			Id = id;
			IsHarvestable = isHarvestable;
		}
	}
	/// <summary>
	/// Minimap category chosen by GetViewState; Quest replaces the contents' own category whenever
	/// they are a quest item.
	/// </summary>
	private enum MinimapTileState
	{
		Empty,
		UsedLand,
		Animal,
		Tree,
		Road,
		Decoration,
		Flower,
		Building,
		House,
		Pond,
		Fuel,
		Quest,
	}

	/// <summary>
	/// A four-connected region found by GenerateMapIcons whose contents share one shop definition.
	/// </summary>
	private class TileItemsGroup
	{
		public FarmItemDefinition Definition;
		public List<FarmTileId> Tiles;

		public TileItemsGroup(FarmItemDefinition def, List<FarmTileId> tiles)
		{
			Tiles = tiles;
			Definition = def;
		}
	}


	/// <summary>
	/// Player for whom distances, harvestability, input and teleporting are evaluated; SetPlayer
	/// must run before the panel updates or the coroutine runs.
	/// </summary>
	private LocalPlayerScript player;
	/// <summary>
	/// Remote player icons now shown, rebuilt as a whole by CreateRemotePlayerIcons.
	/// </summary>
	private List<GameObject> remotePlayers = new List<GameObject>();
	/// <summary>
	/// Indexed by absolute tile coordinates over the whole farm, not just the window, so neighbour
	/// lookups past the window edge still cache; allocated in minimapCoroutine before
	/// GenerateTexture.
	/// </summary>
	private TeleportPanel.MinimapTileStateCache?[,] viewStateCache;

	/// <summary>
	/// Inclusive chunk window shown on the map, set by CheckMapBounds; every size and position
	/// calculation uses maxChunk - minChunk + 1.
	/// </summary>
	private Int2 minChunk;
	private Int2 maxChunk;
	/// <summary>
	/// Window size in tiles, stored by GenerateTexture.
	/// </summary>
	private Int2 textureSize;
	public UnityEngine.UI.RawImage RawImage;

	/// <summary>
	/// Enabled state of the parent MilkUICanvasScaler before Start turned it off, restored in
	/// DoDestroy.
	/// </summary>
	private bool scalerEnabled = true;

	private const int TileSize = 8;

	public void SetPlayer(LocalPlayerScript player)
	{
		this.player = player;
	}

	/// <summary>
	/// Cycles through nine fixed colours by teleport index, so index 10 gives 10 % 9 = 1, the
	/// second colour.
	/// </summary>
	public static Color GetColor(int index)
	{
		var colors = new Color[]
		{
			new Color(231.0f / 255.0f, 54.0f / 255.0f, 54.0f / 255.0f),
			new Color(170.0f / 255.0f, 54.0f / 255.0f, 231.0f / 255.0f),
			new Color(60.0f / 255.0f, 107.0f / 255.0f, 80.0f / 255.0f),
			new Color(255.0f / 255.0f, 121.0f / 255.0f, 0.0f / 255.0f),
			new Color(116.0f / 255.0f, 133.0f / 255.0f, 10.0f / 255.0f),
			new Color(17.0f / 255.0f, 154.0f / 255.0f, 18.0f / 255.0f),
			new Color(60.0f / 255.0f, 60.0f / 255.0f, 107.0f / 255.0f),
			new Color(124.0f / 255.0f, 34.0f / 255.0f, 34.0f / 255.0f),
			new Color(0.0f / 255.0f, 128.0f / 255.0f, 255.0f / 255.0f)
		};

		return colors[index % colors.Length];
	}

	/// <summary>
	/// b2 is compared first, so buildings sort in descending world z order.
	/// </summary>
	private Int32 CompareTeleport(BaseBuilding b1, BaseBuilding b2)
	{
		return b2.WorldPosition.z.CompareTo(b1.WorldPosition.z);
	}

	/// <summary>
	/// Collects spawn-point internal buildings and buildings whose interaction is Teleport; both
	/// kinds become buttons, in CompareTeleport order.
	/// </summary>
	private List<BaseBuilding> getTeleportBuildings()
	{
		List<BaseBuilding> tlist = new List<BaseBuilding>();
		foreach (var b in StageScript.Instance.FarmData.Buildings)
		{
			if (b is InternalBuilding internalBuilding)
			{
				if ((internalBuilding).Definition.InternalType == InternalBuildingTypes.SpawnPoint)
					tlist.Add(b);
			}
			else if (b is Building building)
			{
				if ((building).Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport)
					tlist.Add(b);
			}
		}

		tlist.Sort(CompareTeleport);
		return tlist;
	}

	/// <summary>
	/// Spawns one icon per farmhand building and hands it the same base position and total map size
	/// the panel uses for its own icons.
	/// </summary>
	private void LoadFarmhands()
	{
		// The window in world units, at ChunkSize * 2 per chunk, as in minimapCoroutine and
		// CreateRemotePlayerIcons.
		Int2 tileSize = maxChunk - minChunk + Int2.One;
		Vector2 mapSize = tileSize * GameGlobals.ChunkSize * 2.0f;

		Vector2 basePosition = minChunk * GameGlobals.ChunkSize * 2.0f;

		var results = new List<BaseBuilding>();
		foreach (var b in StageScript.Instance.FarmData.Buildings)
		{
			if (!(b is Building building))
				continue;
			if (building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
			{
				var farmhandIcon = GameObject.Instantiate(FarmhandPrefab, ButtonRoot.transform);
				var instance = farmhandIcon.GetComponent<TeleportPanelFarmhandIcon>();
				instance.ButtonRoot = ButtonRoot;
				instance.Farmhand = building.Farmhand;
				instance.BasePosition = basePosition;
				instance.TotalSize = mapSize;
			}
		}
	}

	/// <summary>
	/// Finds the bounding box of unlocked chunks, then pads each axis to a square of at least 3
	/// chunks and slides it back inside the farm.
	/// </summary>
	private void CheckMapBounds()
	{
		// Min starts at the far corner and max at zero so the first unlocked chunk sets both.
		minChunk = GameGlobals.FarmChunkSize;
		maxChunk = Int2.Zero;

		for (Int32 x = 0; x < GameGlobals.FarmChunkSize.x; x++)
		{
			for (Int32 y = 0; y < GameGlobals.FarmChunkSize.y; y++)
			{
				bool isUnlocked = StageScript.Instance.FarmData.GetChunk(new Int2(x, y)).IsUnlocked;
				if (!isUnlocked)
					continue;

				if (x < minChunk.x)
					minChunk.x = x;
				if (y < minChunk.y)
					minChunk.y = y;

				if (x > maxChunk.x)
					maxChunk.x = x;
				if (y > maxChunk.y)
					maxChunk.y = y;
			}
		}


		Int2 tileSize = maxChunk - minChunk + Int2.One;
		// The floor of 3 means even a single unlocked chunk shows a 3 by 3 window.
		Int32 maxSize = Math.Max(tileSize.MaxAbsCoord, 3);

		// Padding splits the shortfall and gives the extra chunk of an odd shortfall to the min
		// side. Example: unlocked x 2..3 has width 2 and maxSize 3, so max.x gains 1 / 2 = 0 and
		// min.x loses 2 / 2 = 1, giving 1..3. The while loops then shift the whole window, keeping
		// its width, until it lies inside the farm.
		if (tileSize.x < maxSize)
		{
			maxChunk.x = maxChunk.x + (maxSize - tileSize.x) / 2;
			minChunk.x = minChunk.x - (maxSize - tileSize.x + 1) / 2;

			while (minChunk.x < 0)
			{
				minChunk.x++;
				maxChunk.x++;
			}

			while (maxChunk.x >= GameGlobals.FarmChunkSize.x)
			{
				minChunk.x--;
				maxChunk.x--;
			}
		}

		// Same padding and shifting on the y axis.
		if (tileSize.y < maxSize)
		{
			maxChunk.y = maxChunk.y + (maxSize - tileSize.y) / 2;
			minChunk.y = minChunk.y - (maxSize - tileSize.y + 1) / 2;

			while (minChunk.y < 0)
			{
				minChunk.y++;
				maxChunk.y++;
			}

			while (maxChunk.y >= GameGlobals.FarmChunkSize.y)
			{
				minChunk.y--;
				maxChunk.y--;
			}
		}
	}

	/// <summary>
	/// Builds the panel contents once the layout has settled; CheckMapBounds sets the window every
	/// later step reads, and viewStateCache must exist before GenerateTexture.
	/// </summary>
	private IEnumerator minimapCoroutine()
	{
		// We have to wait one frame so all CanvasScalers are fully updated and reflect proper sizes
		yield return null;

		CheckMapBounds();

		Int2 tileSize = maxChunk - minChunk + Int2.One;

		Vector2 mapSize = tileSize * GameGlobals.ChunkSize * 2.0f;

		Vector2 basePosition = minChunk * GameGlobals.ChunkSize * 2.0f;

		viewStateCache = new TeleportPanel.MinimapTileStateCache?[GameGlobals.FarmTotalTiles.x, GameGlobals.FarmTotalTiles.y];

		GenerateTexture();
		LoadChunkMaps();
		LoadFarmhands();

		var buildings = getTeleportBuildings();

		var builder = new StringBuilder();
		var buttonRootTransform = ButtonRoot.GetComponent<RectTransform>();

		// One icon per local player, placed from the player's world x and z.
		foreach (var player in StageScript.Instance.LocalPlayers)
		{
			GameObject prefab;
			if (player == this.player && StageScript.Instance.LocalPlayers.Count <= 1)
				prefab = PlayerPrefab;
			else
				prefab = SplitScreenPlayerPrefab;

			var position = player.transform.position;

			var b = GameObject.Instantiate(prefab, ButtonRoot.transform);

			// In split screen, other players' icons are kept still by disabling their Animation,
			// and each local icon's first child is tinted with the colour of that player's index
			// in LocalPlayers.
			if (StageScript.Instance.LocalPlayers.Count > 1)
			{
				if (player != this.player)
				{
					var animation = b.GetComponentInChildren<Animation>();
					if (animation != null)
						animation.enabled = false;
				}

				for (int i = 0; i < StageScript.Instance.LocalPlayers.Count; i++)
				{
					if (StageScript.Instance.LocalPlayers[i] == player)
					{
						var maskGraphic = b.transform.GetChild(0).GetComponent<Image>();
						maskGraphic.color = GameGlobals.GetPlayerColor(i);
					}
				}
			}

			// World x,z becomes a fraction of the window, then pixels of ButtonRoot. Example: a
			// window starting at world x 40 and 60 wide puts x 70 at 0.5, the middle of the rect.
			Vector2 percentPos = new Vector2((position.x - basePosition.x) / mapSize.x, (position.z - basePosition.y) / mapSize.y);
			percentPos.x *= buttonRootTransform.rect.width;
			percentPos.y *= buttonRootTransform.rect.height;

			b.GetComponent<RectTransform>().anchoredPosition = percentPos;

			// Both angles come from this panel's player and the main camera for every icon,
			// shifted by 45 degrees and applied about -forward.
			float angle = this.player.transform.rotation.eulerAngles.y - 45.0f;
			float cameraAngle = Camera.main.transform.rotation.eulerAngles.y - 45.0f;

			// Avatar and Camera children are optional; a missing one is skipped.
			GameObject avatar = b.GetChild("Avatar");
			if (avatar != null)
				avatar.transform.localRotation = Quaternion.AngleAxis(angle, -Vector3.forward);
			GameObject camera = b.GetChild("Camera");
			if (camera != null)
				camera.transform.localRotation = Quaternion.AngleAxis(cameraAngle, -Vector3.forward);
		}

		// Remote icons are rebuilt whenever a player joins or leaves; OnDestroy removes these
		// handlers.
		StageScript.Instance.OnPlayerAdded += RefreshPlayers;
		StageScript.Instance.OnPlayerRemoved += RefreshPlayers;

		CreateRemotePlayerIcons();
		// Teleports
		float selectedDistance = 1000000.0f;
		UnityEngine.UI.Button selectedButton = null;
		for (int i = 0; i < buildings.Count; i++)
		{
			var b = buildings[i];
			var buttonInstance = GameObject.Instantiate(ButtonPrefab, ButtonRoot.transform);
			// Later siblings draw over earlier ones, so teleport buttons are pushed after the
			// other icons.
			buttonInstance.transform.SetSiblingIndex(100 + i);

			// The builder is reused for every label, so it is cleared first.
			builder.Length = 0;
			int teleportIndex = -1;
			Color bgColor = Color.white;

			// Teleport buildings are numbered from 1 and coloured by index; spawn points keep
			// teleportIndex -1, a transparent overlay and the localised Bus text.
			if (b is Building)
			{
				teleportIndex = (int)(b as Building).TeleportIndex;
				bgColor = GetColor(teleportIndex);
				builder.AppendNumber(teleportIndex + 1);
			}
			else
			{
				bgColor = new Color(1, 1, 1, 0); // White transparent for bus
				builder.Append(Localization.GetSnippet("{Bus}"));
			}

			setupButton(buttonInstance, builder, bgColor);
			var button = buttonInstance.GetComponent<UnityEngine.UI.Button>();
			// The current point's button is only selected and has no click listener, so choosing
			// it does nothing; other buttons teleport through selectItem.
			var isCurrent = teleportIndex == CurrentTeleportIndex;
			if (isCurrent)
			{
				button.Select();
			}
			else
			{
				button.onClick.AddListener(() =>
				{
					selectItem(b);
				});
			}

			// -2 asks for a preselection. The BusStation preference picks the last non-Building entry.
			// Otherwise the point closest to this panel's player is picked, by squared distance.
			if (CurrentTeleportIndex == -2)
			{
				// Only entries that are not a Building leave teleportIndex at -1, so under the
				// BusStation preference the last such entry in sorted order wins.
				var preferredPoiConfiguration = GameConfig.GameConfigSection.PreferredPoi;
				if (preferredPoiConfiguration == Config.GameConfigSection.PoiFilter.BusStation)
				{
					if (teleportIndex == -1)
					{
						selectedButton = button;
					}
				}
				else
				{
					// player here is the panel's field, since the loop variable of that name is
					// out of scope.
					var distance = (b.WorldPosition - player.transform.position).sqrMagnitude;
					if (selectedButton == null)
					{
						selectedButton = button;
						selectedDistance = distance;
					}
					else
					{
						if (distance < selectedDistance)
						{
							selectedDistance = distance;
							selectedButton = button;
						}
					}
				}
			}

			// Same mapping as the player icons, so each button sits over its building.
			Vector2 percentPos = new Vector2((b.WorldPosition.x - basePosition.x) / mapSize.x, (b.WorldPosition.z - basePosition.y) / mapSize.y);
			percentPos.x *= buttonRootTransform.rect.width;
			percentPos.y *= buttonRootTransform.rect.height;
			buttonInstance.GetComponent<RectTransform>().anchoredPosition = percentPos;
		}

		// Runs after the loop, so a preselection replaces the Select made for a current button.
		if (selectedButton != null)
		{
			selectedButton.Select();
		}
	}

	public override void Start()
	{
		base.Start();

		// Provisional ratio from the whole farm; GenerateTexture replaces it with the window's
		// ratio.
		float aspectRatio = GameGlobals.FarmWorldSize.x / GameGlobals.FarmWorldSize.y;
		RawImage.GetComponentInParent<AspectRatioFitter>().aspectRatio = aspectRatio;

		// The scaler stays off while the panel is open; its prior state is saved for DoDestroy.
		var scaler = GetComponentInParent<MilkUICanvasScaler>();
		if (scaler != null)
		{
			scalerEnabled = scaler.enabled;
			scaler.enabled = false;
		}

		StartCoroutine(minimapCoroutine());
	}

	/// <summary>
	/// Backs the minimap with chunk artwork, one Image per chunk in the window, added row by row
	/// from minChunk.y upward with x left to right, so the GridLayoutGroup's fill order decides
	/// where each lands.
	/// </summary>
	private void LoadChunkMaps()
	{
		Int2 tileSize = maxChunk - minChunk + Int2.One;

		FarmData farmData = StageScript.Instance.FarmData;

		int numTilesX = tileSize.x;
		int numTilesY = tileSize.y;

		// Columns equal window width in chunks and cells split the RawImage rect evenly, e.g. a
		// 300 wide rect over 3 chunks gives 100 wide cells.
		MapChunksRoot.constraintCount = numTilesX;
		var rect = RawImage.GetComponent<RectTransform>().rect;
		Vector2 cellSize = new Vector2(rect.width / numTilesX, rect.height / numTilesY);
		MapChunksRoot.cellSize = cellSize;

		for (int y = minChunk.y; y <= maxChunk.y; y++)
		{
			for (int x = minChunk.x; x <= maxChunk.x; x++)
			{
				var chunk = farmData.GetChunk(new Int2(x, y));

				GameObject newObject = new GameObject(chunk.Definition.Id, typeof(RectTransform));
				var image = newObject.AddComponent<Image>();
				image.raycastTarget = false;
				image.sprite = ChunkAtlas.GetSprite(chunk.Definition.Id);
				// Locked chunks are tinted and half transparent; the tile texture leaves them
				// empty.
				if (!chunk.IsUnlocked)
				{
					image.color = new Color(0.6f, 0.5f, 0.3f, 0.5f);
				}
				newObject.transform.SetParent(MapChunksRoot.transform, false);
			}
		}
	}


	/// <summary>
	/// Renders the window's tiles once: a throwaway Tilemap on the preview layer is filled, a
	/// throwaway orthographic camera that sees only that layer renders it into a RenderTexture,
	/// then both objects are destroyed and the texture goes to RawImage.
	/// </summary>
	private void GenerateTexture()
	{
		// Pixels per tile in both the render texture and the Grid cell size, so one cell covers
		// TileSize by TileSize pixels.
		const int TileSize = 8;

		Int2 tileSize = maxChunk - minChunk + Int2.One;
		Int2 start = minChunk * GameGlobals.ChunkSize;
		Int2 size = tileSize * GameGlobals.ChunkSize;

		textureSize = size;

		var tilemapDefinition = Resources.Load<TilemapDefinition>("MinimapTilemap");

		// Example: a 3 by 3 chunk window is 3 * ChunkSize tiles wide, so the texture is 8 * 3 *
		// ChunkSize pixels across.
		RenderTexture tt = new RenderTexture(TileSize * textureSize.x, TileSize * textureSize.y, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);

		var tilemapParent = new GameObject("Tilemap");
		tilemapParent.layer = GameGlobals.LayerPreview;
		var grid = tilemapParent.AddComponent<UnityEngine.Grid>();
		grid.cellSize = new Vector3(TileSize, TileSize, 0);

		var cameraInstance = new GameObject("Camera");
		var rtCamera = cameraInstance.AddComponent<UnityEngine.Camera>();
		rtCamera.targetTexture = tt;
		rtCamera.cullingMask = 1 << GameGlobals.LayerPreview;
		rtCamera.orthographic = true;
		rtCamera.allowHDR = false;
		// Half the height in world units, with the camera centred on the tilemap, frames exactly
		// the window; the transparent clear keeps empty cells see-through.
		rtCamera.orthographicSize = textureSize.y * TileSize * 0.5f;
		rtCamera.transform.position = new Vector3(textureSize.x * TileSize * 0.5f, textureSize.y * TileSize * 0.5f, -20);
		rtCamera.clearFlags = CameraClearFlags.SolidColor;
		rtCamera.backgroundColor = new Color(0, 0, 0, 0);

		var tileMap = tilemapParent.AddComponent<UnityEngine.Tilemaps.Tilemap>();
		var renderer = tilemapParent.AddComponent<UnityEngine.Tilemaps.TilemapRenderer>();

		for (int x = 0; x < size.x; x++)
		{
			for (int y = 0; y < size.y; y++)
			{
				// Tilemap cell (x,y) is window-relative while tileId is in absolute farm
				// coordinates.
				var tileId = new FarmTileId(start + new Int2(x, y));

				var index = GetTileIndex(tileId, out var rot, out var hvst);
				// Index -1 leaves the cell empty. Harvestable tiles get CrossTile in a second cell
				// layer at z 1, and a nonzero rotation turns the base tile by quarter turns.
				tileMap.SetTile(new Vector3Int(x, y, 0), index >= 0 ? tilemapDefinition.Tiles[index] : null);
				if (hvst)
					tileMap.SetTile(new Vector3Int(x, y, 1), tilemapDefinition.CrossTile);
				if (rot != 0)
					tileMap.SetTransformMatrix(new Vector3Int(x, y, 0), Matrix4x4.Rotate(Quaternion.AngleAxis(90 * rot, Vector3.back)));
			}
		}

		// Map icons join the same parent before the single Render call so they end up in the
		// texture.
		tileMap.RefreshAllTiles();
		GenerateMapIcons(tilemapParent);

		rtCamera.Render();

		// The texture is detached before the camera is destroyed; it lives on in RawImage until
		// OnDestroy frees it.
		rtCamera.targetTexture = null;
		Destroy(cameraInstance);
		Destroy(tilemapParent);

		RawImage.texture = tt;

		// Example: a 3 by 4 chunk window gives 3 / 4 = 0.75.
		RawImage.GetComponentInParent<AspectRatioFitter>().aspectRatio = (float)size.x / (float)size.y;
	}

	/// <summary>
	/// Finds connected regions of crops, trees, animals, ponds and flowers sharing one shop
	/// definition, and draws a dark icon of that item over each region of at least 12 tiles that
	/// can hold a square of it.
	/// </summary>
	private void GenerateMapIcons(GameObject parent)
	{
		Int2 tileSize = maxChunk - minChunk + Int2.One;
		Int2 start = minChunk * GameGlobals.ChunkSize;
		Int2 size = tileSize * GameGlobals.ChunkSize;
		Int2 mapSize = tileSize * GameGlobals.ChunkSize;
		Vector2 basePosition = (Vector2)(minChunk * GameGlobals.ChunkSize);
		Vector2 mapDisplaySize = mapSize * GameGlobals.ChunkSize * 2.0f;
		// tileLookup, indexed by absolute tile coordinates, doubles as a visited set: a real group
		// marks its members and dummyGroup marks empty, locked or missing tiles so they are not
		// explored again.
		List<TileItemsGroup> tileGroups = new List<TileItemsGroup>();
		TileItemsGroup[,] tileLookup = new TileItemsGroup[GameGlobals.FarmTotalTiles.x, GameGlobals.FarmTotalTiles.y];
		Queue<FarmTileId> toSearch = new Queue<FarmTileId>(20);

		TileItemsGroup currentGroup = null;
		TileItemsGroup dummyGroup = new TileItemsGroup(null, null);

		// Each unclaimed tile of a grouping category seeds a breadth-first flood fill over
		// four-connected tiles with the same shop definition.
		for (int x = 0; x < size.x; x++)
		{
			for (int y = 0; y < size.y; y++)
			{
				var tileId = new FarmTileId(start + new Int2(x, y));
				FarmTile state = StageScript.Instance.FarmData.GetTile(tileId);
				if (state == null || !state.Chunk.IsUnlocked || state.IsEmpty)
				{
					continue;
				}

				switch (state.Contents.Category)
				{
					case FarmTileContentsType.Crop:
					case FarmTileContentsType.Tree:
					case FarmTileContentsType.Animal:
					case FarmTileContentsType.Pond:
					case FarmTileContentsType.Flower:
						var def = state.Contents.ShopItemDefinition;

						// Already claimed by an earlier fill, so it is not seeded again.
						if (tileLookup[tileId._TileX, tileId._TileY] != null)
							break;

						currentGroup = new TileItemsGroup(def, new List<FarmTileId>(8));
						currentGroup.Tiles.Add(tileId);
						tileGroups.Add(currentGroup);
						tileLookup[tileId._TileX, tileId._TileY] = currentGroup;

						toSearch.Clear();
						toSearch.Enqueue(tileId + Int2.Down);
						toSearch.Enqueue(tileId + Int2.Up);
						toSearch.Enqueue(tileId + Int2.Left);
						toSearch.Enqueue(tileId + Int2.Right);

						// A tile can be queued more than once before it is processed, so the
						// lookup check on dequeue keeps it from joining twice.
						while (toSearch.Count > 0)
						{
							var t = toSearch.Dequeue();
							if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.x - 1, t._TileX))
								continue;
							if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.y - 1, t._TileY))
								continue;
							if (tileLookup[t._TileX, t._TileY] != null)
								continue;

							var ft = StageScript.Instance.FarmData.GetTile(t);

							if (ft == null || !ft.Chunk.IsUnlocked || ft.IsEmpty)
							{
								tileLookup[t._TileX, t._TileY] = dummyGroup;
								continue;
							}

							switch (state.Contents.Category)
							{
								case FarmTileContentsType.Crop:
								case FarmTileContentsType.Tree:
								case FarmTileContentsType.Animal:
								case FarmTileContentsType.Pond:
								case FarmTileContentsType.Flower:
									// Neighbours with another definition stay unmarked so they can
									// seed or join their own group later.
									if (ft.Contents.ShopItemDefinition == def)
									{
										currentGroup.Tiles.Add(t);
										tileLookup[t._TileX, t._TileY] = currentGroup;

										// Check all neighbors for same type.
										for (Border b = Border.Top; b <= Border.Left; b++)
										{
											var tt = t + b.GetBorderOffset();

											if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.x - 1, tt._TileX))
												continue;
											if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.y - 1, tt._TileY))
												continue;
											if (tileLookup[tt._TileX, tt._TileY] != null)
												continue;

											toSearch.Enqueue(tt);
										}
									}
									break;
								default:
									tileLookup[t._TileX, t._TileY] = dummyGroup;
									break;
							}

						}

						currentGroup = null;
						break;
					default:
						// We are not a vegetable tile, skip.
						break;
				}


			}
		}

		// Each large group gets at most one icon, at the largest square size that fits.
		foreach (var group in tileGroups)
		{
			// Find big areas with contents
			if (group.Tiles.Count < 12)
				continue;

			Int2 maxTile = new Int2(int.MinValue, int.MinValue);
			Int2 minTile = new Int2(int.MaxValue, int.MaxValue);
			Vector2 centroid = Vector2.zero;

			// Calculate centroid
			foreach (var tile in group.Tiles)
			{
				maxTile = Int2.Max(maxTile, tile.WorldTile);
				minTile = Int2.Min(minTile, tile.WorldTile);
				centroid += tile.WorldTile;
			}
			// Mean tile coordinate of the group; for an irregular region it can fall outside, and
			// the square test below then rejects every size.
			centroid /= group.Tiles.Count;


			// Tries square sizes from 6 down to 2 and takes the first where every tile around the
			// centroid belongs to this group. Example: centroid x 10.3 with i 6 spans floor(7.42)
			// = 7 to floor(13.18) = 13, seven columns.
			for (int i = 6; i >= 2; i--)
			{
				// Check for big areas
				var good = true;

				var tileMinX = Mathf.FloorToInt(centroid.x - i * 0.48f);
				var tileMaxX = Mathf.FloorToInt(centroid.x + i * 0.48f);
				var tileMinY = Mathf.FloorToInt(centroid.y - i * 0.48f);
				var tileMaxY = Mathf.FloorToInt(centroid.y + i * 0.48f);

				for (int x = tileMinX; x <= tileMaxX; x++)
				{
					for (int y = tileMinY; y <= tileMaxY; y++)
					{
						var tileId = new FarmTileId(new Int2(x, y));
						// Leaving the farm, or meeting another group, a dummy or an unvisited
						// tile, rejects this size.
						if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.x - 1, tileId._TileX))
						{
							good = false;
							break;
						}

						if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.y - 1, tileId._TileY))
						{
							good = false;
							break;
						}

						var t = tileLookup[tileId._TileX, tileId._TileY];
						if (t != group)
						{
							good = false;
							break;
						}
					}
					if (!good)
						break;
				}

				if (!good)
					continue;


				var icon = new GameObject();

				icon.layer = GameGlobals.LayerPreview;
				// Cell (x,y) covers 8x to 8x + 8 pixels in the tilemap, so adding 0.5 and
				// subtracting the window origin in tiles centres the icon on the centroid tile; z
				// -0.1 puts it nearer the camera than the tiles.
				icon.transform.position = new Vector3((centroid.x + 0.5f - basePosition.x) * 8, (centroid.y + 0.5f - basePosition.y) * 8, -0.1f);
				icon.transform.parent = parent.transform;

				// Scale grows by 8 per tile of square size, matching the tile cell size.
				icon.transform.localScale = new Vector3(i * 8, i * 8, 1);

				SpriteRenderer iconRenderer = icon.AddComponent<SpriteRenderer>();
				iconRenderer.sprite = SpriteLibrary.GetSprite(group.Definition.SpriteId);
				// Black at 55% alpha turns the item sprite into a dark silhouette over the tiles.
				iconRenderer.color = new Color(0, 0, 0, 0.55f);
				// Stop at the largest fitting size.
				break;
			}
		}
	}

	/// <summary>
	/// Returns an index into the minimap tile list, or -1 for a missing or locked tile. Speed-up
	/// roads use the road autotile; every other tile, other roads included, goes through
	/// GetStandardTileIndex. Both out values are assigned on every path.
	/// </summary>
	private int GetTileIndex(FarmTileId tileId, out int rotation, out bool isHarvestable)
	{
		FarmTile state = StageScript.Instance.FarmData.GetTile(tileId);
		isHarvestable = false;
		if (state == null || !state.Chunk.IsUnlocked)
		{
			rotation = 0;
			return -1;
		}

		if (!state.IsEmpty)
		{
			if (state.Contents.Category == FarmTileContentsType.Road)
			{
				var road = state.Contents as FarmRoad;
				if (road.Definition.SpeedUp)
					return GetRoadTileIndex(state.Contents as FarmRoad, out rotation);
			}
		}

		return GetStandardTileIndex(state, out rotation, out isHarvestable);
	}

	/// <summary>
	/// Start of a view state's block of TerrainTileCount autotiles. Example: Pond starts at 6 + 2 *
	/// 15 = 36. States without a case, such as Animal, Tree, Flower and Road, share UsedLand's
	/// block at RoadTileCount.
	/// </summary>
	private int GetTileIndexOffset(MinimapTileState viewState)
	{
		switch (viewState)
		{
			// Farmland
			case MinimapTileState.Empty: return 0;
			case MinimapTileState.UsedLand: return RoadTileCount;

			// Buildings
			case MinimapTileState.Building: return RoadTileCount + TerrainTileCount;

			// Pond
			case MinimapTileState.Pond: return RoadTileCount + 2 * TerrainTileCount;

			case MinimapTileState.House: return RoadTileCount + 3 * TerrainTileCount;
			case MinimapTileState.Fuel: return RoadTileCount + 4 * TerrainTileCount;
			case MinimapTileState.Quest: return RoadTileCount + 5 * TerrainTileCount;
		}

		return RoadTileCount;
	}

	/// <summary>
	/// Overload for callers that need only state and id.
	/// </summary>
	private MinimapTileState GetCachedViewState(FarmTile ft, out uint id)
	{
		bool isHarvestable;
		return GetCachedViewState(ft, out id, out isHarvestable);
	}

	/// <summary>
	/// Memoises GetViewState in viewStateCache; tiles outside the farm read as Empty with id 0 and
	/// are not cached. Cached values, harvestability included, stay fixed for the panel's lifetime.
	/// </summary>
	private MinimapTileState GetCachedViewState(FarmTile ft, out uint id, out bool isHarvestable)
	{
		int x = ft.TileId._TileX;
		int y = ft.TileId._TileY;
		if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.x - 1, x))
		{
			id = 0;
			isHarvestable = false;
			return TeleportPanel.MinimapTileState.Empty;
		}
		if (!GameMath.Between(0, GameGlobals.FarmTotalTiles.y - 1, y))
		{
			id = 0;
			isHarvestable = false;
			return TeleportPanel.MinimapTileState.Empty;
		}

		var entry = viewStateCache[x, y];
		if (entry == null)
		{
			var state = GetViewState(ft, out var i, out var hvst);
			entry = new MinimapTileStateCache(state, i, hvst);
			viewStateCache[x, y] = entry;
		}

		id = entry.Value.Id;
		isHarvestable = entry.Value.IsHarvestable;
		return entry.Value.State;
	}

	/// <summary>
	/// Maps floor and contents to a minimap state. id is nonzero only for animal fields and ponds,
	/// so neighbouring fields or ponds with different ids draw as separate shapes; isHarvestable
	/// asks the contents about this panel's player. Quest items turn trees, crops, animals, flowers
	/// and ponds into Quest.
	/// </summary>
	private MinimapTileState GetViewState(FarmTile ft, out uint id, out bool isHarvestable)
	{
		id = 0;
		isHarvestable = false;
		switch (ft.Floor)
		{
			// Building floor covers trees, roads, houses and buildings; a road with a Pond floor
			// type draws as Pond and a fuel refill building as Fuel.
			case FarmTileState.Building:
				{
					if (ft.Contents is FarmTree)
					{
						FailedActionReason reason;
						isHarvestable = ft.Contents.CanWork(player, WorkType.Harvest, out reason);
						if (ft.FarmData.IsQuestItem(ft.Contents.ShopItemDefinition))
							return MinimapTileState.Quest;
						return MinimapTileState.Tree;
					}
					if (ft.Contents is FarmRoad)
					{
						if ((ft.Contents as FarmRoad).Definition.FloorType == FarmTileViewState.Pond)
							return MinimapTileState.Pond;

						return MinimapTileState.Road;
					}
					if (ft.Contents is HouseBuildingTileContents)
						return MinimapTileState.House;

					if (ft.Contents is BuildingTileContents)
					{
						if (((BuildingTileContents)ft.Contents).Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.RefillFuel)
							return MinimapTileState.Fuel;
					}

					return MinimapTileState.Building;
				}

			// Plowed land draws as UsedLand unless a crop on it is a quest item.
			case FarmTileState.Plow:
				{
					if (ft.Contents is FarmCrop)
					{
						FailedActionReason reason;
						isHarvestable = ft.Contents.CanWork(player, WorkType.Harvest, out reason);
						if (ft.FarmData.IsQuestItem(ft.Contents.ShopItemDefinition))
							return MinimapTileState.Quest;
					}
					return MinimapTileState.UsedLand;
				}
			case FarmTileState.Gravel:
				return MinimapTileState.UsedLand;

			case FarmTileState.Animal:
				{
					var animalContents = ft.Contents as AnimalFieldContents;
					FailedActionReason reason = new FailedActionReason();
					if (animalContents != null)
					{
						isHarvestable = animalContents.CanWork(player, WorkType.Harvest, out reason);
						id = animalContents.Field.Id;
						if (ft.FarmData.IsQuestItem(animalContents.ShopItemDefinition))
							return MinimapTileState.Quest;
					}
					return MinimapTileState.Animal;
				}

			case FarmTileState.Flower:
				if (ft.Contents != null)
				{
					FailedActionReason reason = new FailedActionReason();
					isHarvestable = ft.Contents.CanWork(player, WorkType.Harvest, out reason);
					if (ft.FarmData.IsQuestItem(ft.Contents.ShopItemDefinition))
						return MinimapTileState.Quest;
				}
				return MinimapTileState.Flower;

			// Pond floor is read as PondContents to get the pond id.
			case FarmTileState.Pond:
				var pondContents = (ft.Contents as PondContents);
				id = pondContents.Pond.Id;
				if (ft.FarmData.IsQuestItem(pondContents.ShopItemDefinition))
					return MinimapTileState.Quest;
				return MinimapTileState.Pond;

			case FarmTileState.Grass:
			default:
				return MinimapTileState.Empty;
		}
	}

	/// <summary>
	/// True when neighbour nt may join this tile's shape: same view state, and ids equal unless
	/// either is 0, which matches anything.
	/// </summary>
	private bool ViewStateCompatible(FarmTile tile, MinimapTileState viewState, uint id, FarmTile nt, Int2 offset)
	{
		var st = GetCachedViewState(nt, out var nid);
		if (st != viewState)
			return false;

		if (nid != 0 && id != 0 && nid != id)
			return false;

		// For a diagonal, the two tiles sharing the corner, at (offset.x, 0) and (0, offset.y),
		// must both exist, share a state with each other and agree on nonzero ids. Example: tile
		// and diagonal in pond 5 but both side tiles in pond 7 fails, so the corner is not filled
		// across another pond.
		if (offset.SumAbsCoords == 2)
			{
				// We are on a diagonal. There is no way we match the opposite type if we match the current ones
				var b = tile.FarmData.GetTile(tile.TileId + new Int2(offset.x, 0));
				if (b == null)
					return false;

				var st2 = GetCachedViewState(b, out var n2id);
				if (n2id != 0 && nid != 0 && n2id != nid)
					return false;

				var c = tile.FarmData.GetTile(tile.TileId + new Int2(0, offset.y));

				if (c == null)
					return false;

				var st3 = GetCachedViewState(c, out var n3id);

				if (st2 != st3)
					return false;

				if (n3id != 0 && nid != 0 && n3id != nid)
					return false;
				if (n2id != 0 && n3id != 0 && n2id != n3id)
					return false;
			}


		return true;
	}

	/// <summary>
	/// Autotiles a non-road tile: records which neighbours match in a TileGroup, asks
	/// FarmTileViewManager for index and rotation, then adds the view state's block offset. Empty
	/// tiles return -1 and draw nothing.
	/// </summary>
	private int GetStandardTileIndex(FarmTile tile, out int rotation, out bool isHarvestable)
	{
		TileGroup tileGroup = new TileGroup();
		var viewState = GetCachedViewState(tile, out var id, out isHarvestable);
		if (viewState == TeleportPanel.MinimapTileState.Empty)
		{
			rotation = 0;
			return -1;
		}

		CheckTile(tile, viewState, id, Int2.Down, out tileGroup.bottom);
		CheckTile(tile, viewState, id, Int2.Up, out tileGroup.top);
		CheckTile(tile, viewState, id, Int2.Left, out tileGroup.left);
		CheckTile(tile, viewState, id, Int2.Right, out tileGroup.right);


		bool bottomLeftCheck, bottomRightCheck, topLeftCheck, topRightCheck;
		// Diagonals are checked only where RequireCorners asks for them.
		FarmTileViewManager.RequireCorners(tileGroup, out bottomLeftCheck, out bottomRightCheck, out topLeftCheck, out topRightCheck);

		if (bottomLeftCheck)
			CheckTile(tile, viewState, id, new Int2(-1, -1), out tileGroup.bottomLeft);

		if (bottomRightCheck)
			CheckTile(tile, viewState, id, new Int2(1, -1), out tileGroup.bottomRight);

		if (topLeftCheck)
			CheckTile(tile, viewState, id, new Int2(-1, 1), out tileGroup.topLeft);

		if (topRightCheck)
			CheckTile(tile, viewState, id, new Int2(1, 1), out tileGroup.topRight);

		// Example of the fallback: a Pond miss gives 14 + 36 = 50, the last tile of the Pond
		// block.
		int result = FarmTileViewManager.GetTileIndex(tileGroup, out rotation);
		if (result == -1)
		{
			// We did not find a matching tile, try flat tile
			result = TeleportPanel.TerrainTileCount - 1;
		}
		return result + GetTileIndexOffset(viewState);
	}

	/// <summary>
	/// Sets checkResult when the tile at offset matches, then clears it if the neighbour's side
	/// facing this tile carries a jump fence, so the fence reads as an edge.
	/// </summary>
	private void CheckTile(FarmTile tile, MinimapTileState viewState, uint viewId, Int2 offset, out bool checkResult)
	{
		var currentTileId = tile.TileId;
		FarmTile t = tile.FarmData.GetTile(currentTileId + offset);

		checkResult = false;
		if (t == null)
			return;

		checkResult = ViewStateCompatible(tile, viewState, viewId, t, offset);
		if (checkResult)
		{
			Border? border = null;
			Border? border2 = null;
			// Side of the neighbour facing this tile: one below faces with its Top, one to the
			// left with its Right. For diagonals the x rule overwrites border and border2 takes
			// the y side, so (1, -1) checks Left and Top.
			if (offset.y == -1)
				border = Border.Top;
			if (offset.y == 1)
				border = Border.Bottom;
			if (offset.x == -1)
				border = Border.Right;
			if (offset.x == 1)
				border = Border.Left;

			if (offset.x != 0 && offset.y == -1)
				border2 = Border.Top;
			if (offset.x != 0 && offset.y == 1)
				border2 = Border.Bottom;

			if (border != null)
			{
				var fence = tile.FarmData.GetFence(t.TileId, border.Value);
				if (fence != null && fence.Definition.AllowJump)
				{
					// We do not match if the other tile has a jump fence. This means we are considered an edge.
					checkResult = false;
				}
			}
			if (border2 != null)
			{
				var fence = tile.FarmData.GetFence(t.TileId, border2.Value);
				if (fence != null && fence.Definition.AllowJump)
				{
					// We do not match if the other tile has a jump fence. This means we are considered an edge.
					checkResult = false;
				}
			}
		}
	}

	/// <summary>
	/// Asks FarmRoadView which sides continue the same road and turns that into an index and
	/// rotation. No block offset is added, so the index lands among the first RoadTileCount
	/// entries.
	/// </summary>
	private int GetRoadTileIndex(FarmRoad road, out int rotation)
	{
		var top = FarmRoadView.IsSameRoad(road, Border.Top, out var topData);
		var bottom = FarmRoadView.IsSameRoad(road, Border.Bottom, out var bottomData);
		var left = FarmRoadView.IsSameRoad(road, Border.Left, out var leftData);
		var right = FarmRoadView.IsSameRoad(road, Border.Right, out var rightData);

		var tileResult = FarmRoadView.GetTileIndex(top, right, bottom, left, out rotation);
		return tileResult;
	}

	/// <summary>
	/// Undoes minimapCoroutine's subscriptions and frees the texture GenerateTexture made;
	/// StageScript can already be gone during teardown.
	/// </summary>
	private void OnDestroy()
	{
		if (StageScript.Instance != null)
		{
			StageScript.Instance.OnPlayerRemoved -= RefreshPlayers;
			StageScript.Instance.OnPlayerAdded -= RefreshPlayers;
		}
		if (RawImage.texture != null)
			Destroy(RawImage.texture);
	}

	/// <summary>
	/// The argument is ignored; every remote icon is rebuilt.
	/// </summary>
	private void RefreshPlayers(PlayerScript _)
	{
		this.CreateRemotePlayerIcons();
	}

	/// <summary>
	/// Destroys the previous remote icons and makes one per remote player with the current window
	/// mapping. Sibling indices start at 0, so these sit under local icons and teleport buttons.
	/// </summary>
	private void CreateRemotePlayerIcons()
	{
		foreach (var rp in this.remotePlayers)
		{
			if (rp != null)
				GameObject.Destroy(rp);
		}
		this.remotePlayers.Clear();

		Int2 tileSize = (maxChunk - minChunk + Int2.One);
		Vector2 mapSize = tileSize * GameGlobals.ChunkSize * 2.0f;

		Vector2 basePosition = minChunk * GameGlobals.ChunkSize * 2.0f;

		var buttonRootTransform = ButtonRoot.GetComponent<RectTransform>();
		int siblingIdx = 0;

		foreach (var player in StageScript.Instance.Players)
		{
			if (!player.IsRemote) continue;

			var b = GameObject.Instantiate(this.RemotePlayerPrefab, ButtonRoot.transform);
			var rpi = b.GetComponent<TeleportPanelRemotePlayerIcon>();
			rpi.ButtonRoot = ButtonRoot;
			rpi.Player = player;
			rpi.BasePosition = basePosition;
			rpi.TotalSize = mapSize;
			b.transform.SetSiblingIndex(siblingIdx++);

			this.remotePlayers.Add(b);
		}
	}

	/// <summary>
	/// Writes the label text and tints the child Image whose name ends in Overlay.
	/// </summary>
	private static void setupButton(GameObject buttonInstance, StringBuilder text, Color color)
	{
		var label = buttonInstance.GetComponentInChildren<TextMeshProUGUI>();
		label.SetText(text);

		var panelGraphic = buttonInstance.GetComponentInChildWithSuffix<Image>("Overlay");
		panelGraphic.color = color;
	}

	/// <summary>
	/// Deferred to the end of the frame; teleports only if the building still exists, and in every
	/// case resumes the stage and pops this panel.
	/// </summary>
	private void selectItem(BaseBuilding b)
	{
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			if (StageScript.Instance.FarmData.Buildings.Contains(b)) // Hack to prevent possible crash when teleporting if it was destroyed
				player.TeleportTo(b);
			StageScript.Instance.Resume();
			PanelManager.Instance.Pop();
		}));
	}

	/// <summary>
	/// Clicks whatever is selected, which for a teleport button runs selectItem. With nothing
	/// selected it only resumes the stage at end of frame and leaves the panel open.
	/// </summary>
	public void ActionOK()
	{
		if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
		{
			var button = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Button>();
			button.onClick.Invoke();
		}
		else
		{
			StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
			{
				StageScript.Instance.Resume();
			}));
		}
	}

	public override void ActionBack()
	{
		// Resume is scheduled before base.ActionBack runs.
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
		{
			StageScript.Instance.Resume();
		}));
		base.ActionBack();
	}

	protected override void DoDestroy()
	{
		base.DoDestroy();

		// Restores the scaler state saved in Start.
		var scaler = (MilkUICanvasScaler)GetComponentInParent<MilkUICanvasScaler>();
		if (scaler != null)
		{
			scaler.enabled = scalerEnabled;
		}
	}

	public override void Update()
	{
		// Reads the panel player's input, so SetPlayer must have been called before the first
		// Update.
		if (Interactable && player.Input.InputGroup.IsPressed(InputType.Cancel))
			ActionBack();

		base.Update();
	}

}
