/*
 * Draws tile outlines and translucent ghost previews around whatever a local player is pointing
 * at, on the farm or inside a house. Awake builds a pool of 50 flat, looped LineRenderers and up
 * to nine preview slots. SetPlayer then assigns layers per split-screen slot, and Start subscribes
 * to the player's shop-selection and move events, which rebuild the ghost preview through
 * OnSelectedShopItemChanged. Each Update takes either the farm path or the house path. That path
 * places the lines, shapes them through updatePointData and the building, fence and multi-tile
 * helpers, colours them, appends outlines for items being moved, and ends with showPreview. Border
 * colours act as keys: they choose line materials and layers, and they decide which lines get a
 * preview.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic.Farm;
using Lorrevia.Utils;
using Logic.Farm.House;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Farm.House.Furniture;
using System;

partial class SelectedTiles : MonoBehaviour {
    /// <summary>
    /// Shared scratch buffer holding the four outline corners. It is static, so every instance uses
    /// the same array. Each caller fills it with updatePointData and passes it to a LineRenderer
    /// with SetPositions before the next fill, because that fill overwrites it.
    /// </summary>
    private static Vector3[] linePoints;
    private static readonly Quaternion lineBaseRotation = Quaternion.Euler(90f, 0f, 0f);
    /// <summary>
    /// Pose that showPreview uses instead of the line's own pose when asked to. Only
    /// applyFenceSettings and applyHouseApplianceSettings write it.
    /// </summary>
    private Vector3 customPreviewPosition;
    private Quaternion customPreviewRotation;

    /// <summary>
    /// These colours are compared by value elsewhere. setBorderColor picks a material and layer
    /// from them, and showPreview shows a preview only over lines coloured PlacingColor or
    /// NotValidColor. Changing one constant therefore changes behaviour as well as looks.
    /// </summary>
    static UnityEngine.Color SelectionColor      = new UnityEngine.Color(0.5f, 0.5f, 0.5f, 1);
    static UnityEngine.Color InteractableColor   = new UnityEngine.Color(1f, 0.5f, 0f, 1);
    static UnityEngine.Color PlacingColor        = new UnityEngine.Color(0f, 1f, 1f, 1);
    static UnityEngine.Color NotValidColor       = new UnityEngine.Color(1f, 0f, 0f, 1);
    static UnityEngine.Color MovingColor         = new UnityEngine.Color(1f, 0.12f, 0f, 1);
    static UnityEngine.Color MassRecycleColor    = new UnityEngine.Color(0.4f, 0f, 0, 1);
    static UnityEngine.Color FarmhandRangeColor  = new UnityEngine.Color(0.85f, 0.85f, 0.2f, 1f);

    /// <summary>
    /// Pool of MaxTiles border lines, created as children of this object. Index 0 is the main
    /// outline and index 1 may hold a farmhand range. Later indices hold per-tile or moved-item
    /// outlines.
    /// </summary>
    LineRenderer[] lines;

    /// <summary>
    /// Chosen by setBorderColor: BorderWorkerMaterial goes with FarmhandRangeColor,
    /// BorderMoveMaterial with MovingColor, BorderRecycleMaterial with MassRecycleColor, and
    /// BorderMaterial with any other colour.
    /// </summary>
    public UnityEngine.Material BorderMaterial;
    public UnityEngine.Material BorderMoveMaterial;
    public UnityEngine.Material BorderRecycleMaterial;
    public UnityEngine.Material BorderWorkerMaterial;

    /// <summary>
    /// Template copied once for each distinct source material when a preview is built. The copies
    /// are collected in previewMaterials.
    /// </summary>
    public UnityEngine.Material PreviewMaterial;

    //Layer Number's
    int StandardLayer;
    /// <summary>
    /// SetPlayer overwrites both layers with values offset by the player's split-screen slot.
    /// Before that call, StandardLayer is 0 and FarmhandLayer is 15.
    /// </summary>
    int FarmhandLayer = 15;

    /// <summary>
    /// Definition whose preview is currently built. OnSelectedShopItemChanged compares against it
    /// so that selecting the same item again skips the rebuild.
    /// </summary>
    ShopItemDefinition previewDef;
    /// <summary>
    /// Preview instances, filled from index 0 with no gaps. Most items use only slot 0; items
    /// cloned per tile fill all MaxPreviews slots. The cleanup loop stops at the first null and
    /// relies on that ordering.
    /// </summary>
    UnityEngine.GameObject[] previews;
    /// <summary>
    /// Preview material copies that showPreview tints every frame. The list is cleared whenever the
    /// preview definition changes.
    /// </summary>
    List<Material> previewMaterials;

    /// <summary>
    /// Read from the game config in Start. When set, all outlines are hidden while the player is in
    /// the default control state.
    /// </summary>
    bool expertMode;

    /// <summary>
    /// MaxTiles bounds the line pool, so at most 50 outlines show at once. Previews only cover the
    /// first MaxPreviews lines.
    /// </summary>
    const int MaxTiles = 50;
    const int MaxPreviews = 9;

    /// <summary>
    /// The offsets lift lines above the farm and house floors, and the insets pull each outline in
    /// from its tile edges. A 1x1 farm tile is 2 units wide and gets corners at ±0.9, which leaves
    /// a 0.2 gap between the outlines of neighbouring tiles.
    /// </summary>
    const float LineWidth = 0.12f;
    const float LineOffsetY = 0.102f;
    const float LineOffsetY_House = 0.03f;
    const float LineInset = 0.1f;
    const float LineInset_House = 0.05f;

    /// <summary>
    /// Shader property ids for _Color and _RimColor, looked up once in Awake.
    /// </summary>
    int PreviewColorHash;
    int PreviewRimColorHash;
    /// <summary>
    /// shownTiles is the number of lines setActiveBorders believes are active; shownPreviews is the
    /// number of lines showPreview handled on its last call. Both must match the real active state,
    /// because only the difference is ever toggled.
    /// </summary>
    int shownTiles;
    int shownPreviews;

    LocalPlayerScript player;

    /// <summary>
    /// Builds the line pool. Every line starts inactive, matching shownTiles being 0. Points are in
    /// local space, so moving or rotating a line's transform moves its outline, and loop closes the
    /// four corners into a rectangle.
    /// </summary>
    void initLines() {
        linePoints = new UnityEngine.Vector3[4];
        // Fills linePoints with the default 1x1 farm square before each line copies it.
        updatePointData();
        lines = new UnityEngine.LineRenderer[MaxTiles];
        for (int i = 0; i < MaxTiles; ++i) {
            UnityEngine.GameObject go = new UnityEngine.GameObject("LineBorder " + i);
            go.transform.parent = transform;
            go.transform.rotation = lineBaseRotation;
            go.SetActive(false);
            lines[i] = go.AddComponent<UnityEngine.LineRenderer>();
            lines[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lines[i].sharedMaterial = BorderMaterial;
            lines[i].startWidth = lines[i].endWidth = 1;
            lines[i].widthMultiplier = LineWidth;
            lines[i].useWorldSpace = false;
            lines[i].alignment = UnityEngine.LineAlignment.TransformZ;
            lines[i].textureMode = UnityEngine.LineTextureMode.Tile;
            lines[i].loop = true;
            lines[i].positionCount = 4;
            lines[i].numCornerVertices = 5; // for smooth-ish curved corners
            lines[i].SetPositions(linePoints);
            UnityEngine.Color col = new UnityEngine.Color(0.0f, 1.0f, 1.0f);
            lines[i].endColor = lines[i].startColor = col;
            lines[i].motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
        }
    }

    /// <summary>
    /// Writes into linePoints the four corners of an outline xTiles by yTiles tiles in size,
    /// centred on the origin. Farm tiles are 2 units and house tiles 1 unit. Negative counts are
    /// clamped to 0, and each half-extent is at least twice the inset, so a zero count gives a thin
    /// strip rather than a collapsed line. For example, (1, 0) on the farm gives half-extents of
    /// 0.9 by 0.2.
    /// </summary>
    void updatePointData(int xTiles = 1, int yTiles = 1, bool forHouse = false) {
        float tileSize = forHouse ? 1f : 2f;
        xTiles = Mathf.Max(0, xTiles);
        yTiles = Mathf.Max(0, yTiles);

        float inset = 0;
        if (forHouse) {
            inset = LineInset_House;
        } else {
            inset = LineInset;
        }

        // Example: a 3x2 farm footprint gives maxX = 3*2*0.5 - 0.1 = 2.9 and maxY = 2*2*0.5 - 0.1
        // = 1.9.
        float maxX = Mathf.Max(inset * 2, (xTiles * tileSize * 0.5f) - inset);
        float maxY = Mathf.Max(inset * 2, (yTiles * tileSize * 0.5f) - inset);
        float zOffset = forHouse ? LineOffsetY_House : LineOffsetY;
        linePoints[0] = new UnityEngine.Vector3(-maxX, -maxY, -zOffset);
        linePoints[1] = new UnityEngine.Vector3(maxX, -maxY, -zOffset);
        linePoints[2] = new UnityEngine.Vector3(maxX, maxY, -zOffset);
        linePoints[3] = new UnityEngine.Vector3(-maxX, maxY, -zOffset);
    }

    /// <summary>
    /// Makes exactly the first visibleLines lines active. Only the range between the previous count
    /// and the new one is touched, so every other line is assumed to be in the right state already.
    /// Toggling lines elsewhere would leave shownTiles out of step. visibleLines must not exceed
    /// MaxTiles.
    /// </summary>
    void setActiveBorders(int visibleLines) {
        //Turn on visible lines
        for (int i = shownTiles; i < visibleLines; ++i) {
            var go = lines[i].gameObject;
            if (!go.activeSelf)
                go.SetActive(true);
        }

        //Turn off invisible lines
        for (int i = visibleLines; i < shownTiles; ++i) {
            var go = lines[i].gameObject;
            if (go.activeSelf) {
                go.SetActive(false);
            }
        }
        shownTiles = visibleLines;
    }

    /// <summary>
    /// Recolours only the lines that are currently active, and leaves their materials and layers
    /// unchanged, unlike setBorderColor.
    /// </summary>
    void setActiveBordersColor(UnityEngine.Color c) {
        for (int i = 0; i < MaxTiles; ++i) {
            UnityEngine.LineRenderer lr = lines[i];
            if (lr.gameObject.activeSelf)
                lr.endColor = lr.startColor = c;
        }
    }

    /// <summary>
    /// Sets one line's colour and, by comparing that colour with the constants, also its material
    /// and layer. Farmhand range lines go on FarmhandLayer; every other colour puts the line back
    /// on StandardLayer. Except for the moving and mass-recycle colours, every other colour also
    /// restores BorderMaterial.
    /// </summary>
    void setBorderColor(int index, UnityEngine.Color c) {
        UnityEngine.LineRenderer lr = lines[index];
        lr.endColor = lr.startColor = c;

        // check for farmhand coloring, fallback to standard material
        if (c == FarmhandRangeColor) {
            lr.sharedMaterial = BorderWorkerMaterial;
            lr.gameObject.layer = FarmhandLayer;
        } else if (c == MovingColor) { //Change color of line when choosing place
            lr.sharedMaterial = BorderMoveMaterial;
            lr.gameObject.layer = StandardLayer;
        } else if (c == MassRecycleColor) {
            lr.sharedMaterial = BorderRecycleMaterial;
            lr.gameObject.layer = StandardLayer;
        } else {
            lr.sharedMaterial = BorderMaterial;
            lr.gameObject.layer = StandardLayer;
        }
    }

    /// <summary>
    /// Creates the line pool and the preview storage. SetPlayer touches the lines, so this must run
    /// first.
    /// </summary>
    void Awake() {
        initLines();
        previews = new GameObject[MaxPreviews];
        previewMaterials = new List<Material>();
        PreviewColorHash = UnityEngine.Shader.PropertyToID("_Color");
        PreviewRimColorHash = UnityEngine.Shader.PropertyToID("_RimColor");
    }

    /// <summary>
    /// Puts this object and every line on a layer offset by the player's split-screen slot, and
    /// derives the farmhand layer the same way. It must be called before Start, which subscribes to
    /// events on player.
    /// </summary>
    public void SetPlayer(LocalPlayerScript player) {
        this.player = player;
        StandardLayer = GameGlobals.LayerPlayerSpecific0 + player.PlayerSelection.SplitScreenSlot;
        FarmhandLayer = GameGlobals.LayerUI3D0 + player.PlayerSelection.SplitScreenSlot;
        gameObject.layer = StandardLayer;
        for (int i = 0; i < lines.Length; ++i) {
            lines[i].gameObject.layer = StandardLayer;
        }
    }

    /// <summary>
    /// These events drive preview rebuilding: selecting a farm or house shop item, starting a move,
    /// and ending all moves. Expert mode is read once, here.
    /// </summary>
    void Start() {
        player.OnSelectedShopItemChanged += OnSelectedShopItemChanged;
        player.OnSelectedHouseShopItemChanged += OnSelectedShopItemChanged;
        player.OnStartMovingOrDeletingItem += OnStartMovingItem;
        player.OnEndMovingItems += OnEndMovingItems;
        OnSettingsChanged();
    }

    void OnSettingsChanged() {
        bool newExpertMode = Config.GameConfig.GameConfigSection.ExpertMode;
        expertMode = newExpertMode;
    }

    /// <summary>
    /// Builds a preview of the item being picked up by passing on its definition as if it had been
    /// chosen in the shop. Deletions keep the current preview, and so do items with no contents or
    /// no definition.
    /// </summary>
    void OnStartMovingItem(LocalPlayerScript.MoveItemData moveItem, bool isDelete) {
        if (isDelete) {
            return;
        }
        switch (moveItem.itemType) {
            case LocalPlayerScript.MoveItemData.ItemType.FarmTile: {
                    if (moveItem.farmTile != null) {
                        if (moveItem.farmTile.Contents != null) {
                            OnSelectedShopItemChanged(moveItem.farmTile.Contents.ShopItemDefinition);
                        }
                    }
                    break;
                }
            case LocalPlayerScript.MoveItemData.ItemType.Fence: {
                    if (moveItem.fence != null) {
                        OnSelectedShopItemChanged(moveItem.fence.Definition);
                    }
                    break;
                }
            case LocalPlayerScript.MoveItemData.ItemType.HouseTile: {
                    if (moveItem.houseTile != null) {
                        if (moveItem.houseTile.ContentsAny != null) {
                            OnSelectedShopItemChanged(moveItem.houseTile.ContentsAny.Definition);
                        }
                    }
                    break;
                }
            case LocalPlayerScript.MoveItemData.ItemType.Appliance: {
                    if (moveItem.appliance != null) {
                        OnSelectedShopItemChanged(moveItem.appliance.Definition);
                    }
                    break;
                }
        }
    }
    /// <summary>
    /// Passing null destroys the current preview and clears previewDef.
    /// </summary>
    void OnEndMovingItems() {
        OnSelectedShopItemChanged(null);
    }

    /// <summary>
    /// Instantiates the prefab for a farm or house definition, preferring its dedicated preview
    /// prefab; isPreview reports which one was used. clone is true only for crops, trees, animals,
    /// ponds and flowers, which get one preview per tile. Any other definition type returns null
    /// with both flags false.
    /// </summary>
    UnityEngine.GameObject InstantiatePreviewPrefab(ShopItemDefinition def, out bool isPreview, out bool clone) {
        if (def is FarmItemDefinition) {
            FarmItemDefinition fmdef = def as FarmItemDefinition;
            ShopResourceDefinition shopResources = ShopManager.GetResources(fmdef);
            isPreview = shopResources.PreviewPrefab != null;
            var def_prefab = isPreview ? shopResources.PreviewPrefab : shopResources.Prefab;
            switch (fmdef.Category) {
                default: {
                        clone = false;
                        break;
                    }
                case ShopItemType.Crop:
                case ShopItemType.Tree:
                case ShopItemType.Animal:
                case ShopItemType.Pond:
                case ShopItemType.Flower: {
                        clone = true;
                        break;
                    }
            }
            return UnityEngine.Object.Instantiate(def_prefab);
        } else if (def is HouseItemDefinition) {
            HouseResourceDefinition shopResources = ShopManager.GetResources(def as HouseItemDefinition);
            isPreview = shopResources.PreviewPrefab != null;
            var def_prefab = isPreview ? shopResources.PreviewPrefab : shopResources.Prefab;
            clone = false;
            return UnityEngine.Object.Instantiate(def_prefab);
        }
        isPreview = false;
        clone = false;
        return null;
    }

    /// <summary>
    /// Rebuilds the preview when the selected definition changes, after first dropping the old
    /// previews and their materials. For a non-null definition it instantiates the prefab and
    /// strips it down unless it is a dedicated preview. It then gives the result copies of
    /// PreviewMaterial, clones it into every slot if needed, and leaves it inactive for showPreview
    /// to show.
    /// </summary>
    void OnSelectedShopItemChanged(ShopItemDefinition def) {
        if (def != previewDef) {
            //Cleanup old preview materials
            previewMaterials.Clear();

            // Stops at the first empty slot; this reaches every preview only because slots are
            // filled contiguously from 0.
            for (int i = 0; i < previews.Length && previews[i] != null; ++i) {
                UnityEngine.Object.Destroy(previews[i]);
                previews[i] = null;
            }
        }

        if (def != null && def != previewDef) {
            //Setup new preview materials
            bool isPreview, clone;
            GameObject previewGo = InstantiatePreviewPrefab(def, out isPreview, out clone);
            previewGo.layer = gameObject.layer;

            // A regular prefab is reduced to its visible meshes. Every MeshRenderer is moved under
            // a fresh root at the prefab's position and loses its Collider, Animation and Animator
            // components.
            if (!isPreview) {
                //Parent the previewed materials to new root
                MeshRenderer[] gos = previewGo.GetComponentsInChildren<MeshRenderer>();
                GameObject parentGo = new GameObject();
                parentGo.transform.position = previewGo.transform.position;
                for (int i = 0; i < gos.Length; ++i) {
                    var x = gos[i];
                    x.transform.parent = parentGo.transform;
                    var c = x.GetComponent<Collider>();
                    if (c != null)
                        UnityEngine.Object.Destroy(c);
                    var a = x.GetComponent<Animation>();
                    if (a != null)
                        UnityEngine.Object.Destroy(a);
                    var an = x.GetComponent<Animator>();
                    if (an != null)
                        UnityEngine.Object.Destroy(an);
                }
                // This runs as a separate pass so that every mesh renderer, including any nested
                // under another, is already under the new root before anything beneath it is
                // removed.
                for (int i = 0; i < gos.Length; ++i) {
                    Lorrevia.Utils.SceneUtils.DestroyChildren(gos[i].gameObject);
                }
                // Once its renderers have been moved out, the original instance is destroyed and
                // the new root takes its place.
                UnityEngine.Object.Destroy(previewGo);
                previewGo = parentGo;
            }
            previewGo.name = "Preview";
            previewGo.transform.parent = transform;
            previews[0] = previewGo;

            Renderer[] previewRenderers = previewGo.GetComponentsInChildren<Renderer>();

            // Each distinct source material maps to one new PreviewMaterial copy. Renderers that
            // share a material therefore share its copy, and one tint in showPreview covers them
            // all.
            if (previewRenderers.Length > 0) {
                Dictionary<Material, Material> mats = new Dictionary<Material, Material>();
                int BumpMapHash = UnityEngine.Shader.PropertyToID("_BumpMap");
                int CutoffHash = UnityEngine.Shader.PropertyToID("_Cutoff");
                int MainTexHash = UnityEngine.Shader.PropertyToID("_MainTex");
                foreach (Renderer r in previewRenderers) {
                    r.gameObject.layer = gameObject.layer;
                    Material[] renMats = r.sharedMaterials;
                    for (int i = 0; i < renMats.Length; ++i) {
                        Material renMat = renMats[i];
                        if (renMat == null) {
                            UnityEngine.Debug.LogWarning("Null material!" + def.name);
                            continue;
                        }
                        if (!mats.ContainsKey(renMat)) {
                            Material newMat = new Material(PreviewMaterial);
                            var bump = renMat.GetTexture(BumpMapHash);
                            var cutoff = 0f;
                            if (renMat.HasProperty(CutoffHash)) {
                                cutoff = renMat.GetFloat(CutoffHash);
                            }
                            Texture main = null;
                            // The main texture is copied only when the source has a positive alpha
                            // cutoff, so cut-out shapes keep their outline; other materials keep
                            // the preview material's own texture. The bump map is always copied,
                            // and the cutoff is written as 0 when the source has none.
                            if (cutoff > 0) {
                                main = renMat.GetTexture(MainTexHash);
                            }
                            if (main != null) {
                                newMat.SetTexture(MainTexHash, main);
                            }
                            newMat.SetTexture(BumpMapHash, bump);
                            newMat.SetFloat(CutoffHash, cutoff);
                            mats[renMat] = newMat;
                            previewMaterials.Add(newMat);
                        }
                    }
                }

                // This second pass swaps each renderer's materials for the mapped copies. Null
                // slots stay null, which also keeps the dictionary from being asked for a key it
                // never stored.
                foreach (Renderer r in previewRenderers) {
                    // we don't care about particle systems
                    if (r is UnityEngine.ParticleSystemRenderer) {
                        r.enabled = false;
                        continue;
                    }
                    r.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
                    Material[] rendMats = r.sharedMaterials;
                    Material[] newMats = r.materials;
                    for (int i = 0; i < rendMats.Length; ++i) {
                        newMats[i] = rendMats[i] != null ? mats[rendMats[i]] : null;
                    }
                    r.materials = newMats;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }

            //Copy the instance for every tile
            if (clone) {
                // Items cloned per tile fill every preview slot with a copy of slot 0 under the
                // same parent, so showPreview can put one preview on each of the first MaxPreviews
                // lines.
                for (int i = 1; i < previews.Length; ++i) {
                    previews[i] = UnityEngine.Object.Instantiate(previews[0]);
                    previews[i].transform.parent = previews[0].transform.parent;
                    previews[i].SetActive(false);
                }
            }

            //Finally deactivate preview, so Show() actually does its job.
            previews[0].SetActive(false);
        }

        // Recorded even when null, so selecting nothing twice does no work and any later selection
        // counts as a change.
        previewDef = def;
    }

    /// <summary>
    /// Runs either the farm or the house outline logic each frame, depending on where the player
    /// is.
    /// </summary>
    void Update() {
        if (!player.IsInHouse) {
            UpdateFarm();
        } else {
            UpdateHouse();
	    }
    }

	//Inside Farm:
	void UpdateFarm() {
		// While the player is working, the work tiles are used; otherwise, the tiles the current
		// action would affect.
		FarmData farm = StageScript.Instance.FarmData;
		List<FarmTile> WorkableTiles;
		if (player.State == PlayerScript.PlayerState.Working) {
			WorkableTiles = player.WorkState.WorkTiles;
		} else {
			WorkableTiles = player.WorkableTiles;
		}

		// It is used negated below, so the early exit applies when expert mode is on and the
		// player is in the default control state.
		bool hideWhenNotInteracting = !expertMode;


		if (player.CurrentTile == null && player.ControlState != LocalPlayerScript.ControlStates.Default) {
			//Show single hidden border
			setActiveBorders(1);
			setBorderColor(0, NotValidColor);
			FarmTileId tileId = player.CurrentTileId;
            float avgHeight = player.gameObject.transform.position.y;
            // Height is rounded to the nearest half unit: y = 1.3 gives RoundToInt(2.6) = 3, then
            // 1.5.
            avgHeight = Mathf.RoundToInt(avgHeight * 2) * 0.5f;
            transform.position = GameGlobals.GetTilePosition(tileId, avgHeight);

			updatePointData(1, 1, false);

			lines[0].SetPositions(linePoints);
			lines[0].gameObject.transform.position = transform.position;

			showPreview(true, false);

			CheckMoveTiles(1);
			return;
		}

		// Edge cases
		if ((player.CurrentTile == null || WorkableTiles.Count <= 0 || StageScript.Instance.PhotoMode
			|| player.State == PlayerScript.PlayerState.Working || (!hideWhenNotInteracting && player.ControlState == LocalPlayerScript.ControlStates.Default))) {
				setActiveBorders(0);
				showPreview(false);
				if (!StageScript.Instance.PhotoMode)
					CheckMoveTiles(0);
				return;
		}

		// Default outline: a gray 1x1 square on the first workable tile, with this object moved to
		// the player's tile. The cases below reshape it, recolour it or add lines on top of it.
		lines[0].gameObject.transform.rotation = lineBaseRotation;
		transform.position = player.CurrentTile.WorldPosition;
		updatePointData();
		lines[0].SetPositions(linePoints);
		lines[0].gameObject.transform.position = WorkableTiles[0].WorldPosition;
		setActiveBorders(1);
		setBorderColor(0, SelectionColor);

		// Orange, unless the action below picks another colour.
		var interactableColor = InteractableColor;
		bool useCustomPreviewPosition = false;
		if (player.State == PlayerScript.PlayerState.Working) {
			// Working mode. Hovering actions that are being performed
			if (player.WorkPerformed) {
				setActiveBorders(0);
				showPreview(false);
				CheckMoveTiles(0);
				return;
			}
			else {
				switch (player.WorkState.WorkType) {
					default: {
							var worker = player.WorkState;

							// Multiple tiles
							if (worker.WorkItemDefinition != null && ShopItemTypeHelper.IsBuilding(worker.WorkItemDefinition.Category)) {
								applyBuildingSettings(interactableColor, worker.WorkItemDefinition as BaseBuildingDefinition);
							} else
						    // Fence
						    if (worker.WorkItemDefinition != null && worker.WorkItemDefinition.Category == ShopItemType.Fence) {
								applyFenceSettings(interactableColor);
								useCustomPreviewPosition = true;
							}
							// Baseline building
							else if (!worker.WorkTiles[0].IsEmpty && worker.WorkTiles[0].Contents.IsBaseBuilding) {
								applyBuildingSettings(interactableColor, worker.WorkTiles[0].Contents as Logic.Farm.Contents.BaseBuildingTileContents);
							}
							else {
								applyMultipleTileSettings(worker.WorkType);
							}
							break;
						}
					case WorkType.Move: {
							if (player.WorkState.WorkTiles[0].Contents.IsBaseBuilding) {
								applyBuildingSettings(interactableColor, player.WorkState.WorkTiles[0].Contents.ShopItemDefinition as BaseBuildingDefinition);
							}
							else {
								setBorderColor(0, interactableColor);
							}
							CheckMoveTiles(1);
							break;
						}
					case WorkType.MoveFence: {
							applyFenceSettings(interactableColor);
							useCustomPreviewPosition = true;
							CheckMoveTiles(1);
							break;
						}
					case WorkType.Recycle: {
							if (!player.WorkState.WorkTiles[0].IsEmpty && player.WorkState.WorkTiles[0].Contents.IsBaseBuilding) {
								applyBuildingSettings(interactableColor, player.WorkState.WorkTiles[0].Contents as Logic.Farm.Contents.BaseBuildingTileContents);
							} else {
								setBorderColor(0, interactableColor);
							}
							CheckMoveTiles(1);
							break;
						}
				}
			}
		} else {
			// Non-working mode, so following controller action
			switch (player.AvailableAction) {
				// The first pass only picks the colour. No action and the denied feed, harvest,
				// trade, refuel and wonder actions give gray; allowed buying, moving and recycling
				// give cyan; their denied forms give red. Cyan and red are the colours that let
				// showPreview display ghosts.
				case PlayerAvailableAction.FeedDenied:
				case PlayerAvailableAction.HarvestDenied:
				case PlayerAvailableAction.SellResourcesDenied:
				case PlayerAvailableAction.BuyResourcesDenied:
				case PlayerAvailableAction.RefuelDenied:
				case PlayerAvailableAction.ImproveWonderDenied:
				case PlayerAvailableAction.NoAction: {
						interactableColor = SelectionColor;
						break;
					}
				case PlayerAvailableAction.BuyShopItem: {
						interactableColor = PlacingColor;
						break;
					}
				case PlayerAvailableAction.BuyShopItemDenied:
				case PlayerAvailableAction.MoveDenied:
                case PlayerAvailableAction.RecycleDenied: {
						interactableColor = NotValidColor;
						break;
					}

				case PlayerAvailableAction.Move:
				case PlayerAvailableAction.Recycle: {
						interactableColor = PlacingColor;
						break;
					}
				default: {
						break;
					}
			}
			// The second pass picks the shape. Building actions outline the building under the
			// player. applyBuildingSettings returns early for contents that are not a base
			// building, which leaves the gray square.
			switch (player.AvailableAction) {
				case PlayerAvailableAction.SellResources:
				case PlayerAvailableAction.BuyResources:
                case PlayerAvailableAction.Refuel:
                case PlayerAvailableAction.ImproveWonder:
                case PlayerAvailableAction.BuyChunk:
                case PlayerAvailableAction.Teleport:
				case PlayerAvailableAction.TeleportDenied: {
						if (player.CurrentTile.Contents != null) {
							applyBuildingSettings(interactableColor, player.CurrentTile.Contents as Logic.Farm.Contents.BaseBuildingTileContents);
						}
						break;
					}
                // BuyChunkDenied is still orange after the first pass, so the explicit gray
                // matters for it.
                case PlayerAvailableAction.SellResourcesDenied:
                case PlayerAvailableAction.BuyResourcesDenied:
                case PlayerAvailableAction.RefuelDenied:
                case PlayerAvailableAction.ImproveWonderDenied:
                case PlayerAvailableAction.BuyChunkDenied: {
                        applyBuildingSettings(SelectionColor, player.CurrentTile.Contents as Logic.Farm.Contents.BaseBuildingTileContents);
                        break;
                    }

				case PlayerAvailableAction.NoAction:
				case PlayerAvailableAction.Interact:
				case PlayerAvailableAction.Harvest:
				case PlayerAvailableAction.HarvestDenied:
				case PlayerAvailableAction.Fish:
				case PlayerAvailableAction.FishDenied: {
						// Multi-tile buildings, houses and decorations are outlined as a whole.
						// Crops, trees, animals and flowers outline every workable tile as a
						// harvest check, and anything else gets a single square.
						if (player.CurrentTile.Contents != null) {
							//Highlight big perennial
							switch (player.CurrentTile.Contents.Category) {
								case FarmTileContentsType.Building:
								case FarmTileContentsType.House:
								case FarmTileContentsType.Decoration:
								case FarmTileContentsType.InternalBuilding: {
										applyBuildingSettings(interactableColor, player.CurrentTile.Contents as Logic.Farm.Contents.BaseBuildingTileContents);
										break;
									}
								case FarmTileContentsType.Crop:
								case FarmTileContentsType.Tree:
								case FarmTileContentsType.Animal:
								case FarmTileContentsType.Flower: {
										applyMultipleTileSettings(WorkType.Harvest);
										break;
									}
								default: {
										setBorderColor(0, interactableColor);
										lines[0].gameObject.transform.position = WorkableTiles[0].WorldPosition;
										break;
									}
							}
						} else {
							setBorderColor(0, interactableColor);
							lines[0].gameObject.transform.position = WorkableTiles[0].WorldPosition;
						}
						break;
					}
				case PlayerAvailableAction.Feed:
				case PlayerAvailableAction.FeedDenied: {
						setBorderColor(0, interactableColor);
						break;
					}
				// Plowing and watering check each workable tile separately, as Plow and Refill
				// work.
				case PlayerAvailableAction.Plow: {
						applyMultipleTileSettings(WorkType.Plow);
						break;
					}
				case PlayerAvailableAction.Water: {
						applyMultipleTileSettings(WorkType.Refill);
						break;
					}
				// Buying: buildings get a footprint outline at the computed placement tile, and
				// fences get a border preview with a custom pose. Items bought per tile get one
				// checked line per workable tile, and anything else gets a single square.
				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.BuyShopItemDenied: {
						var selected = player.SelectedShopItem;
						if (selected == null) {
							break;
						}
						var shopCategory = player.SelectedShopItem.Category;
						if (ShopItemTypeHelper.IsBuilding(shopCategory)) {
							applyBuildingSettings(interactableColor, player.SelectedShopItem as BaseBuildingDefinition);
						} else {
							switch (shopCategory) {
								case ShopItemType.Fence: {
										applyFenceSettings(interactableColor);
										useCustomPreviewPosition = true;
										for (int i = 0; i < WorkableTiles.Count; ++i) {
											lines[i].gameObject.transform.position = WorkableTiles[i].WorldPosition;
										}
										break;
									}
								case ShopItemType.Crop:
								case ShopItemType.Tree:
								case ShopItemType.Animal:
								case ShopItemType.Pond:
								case ShopItemType.Flower: {
										applyMultipleTileSettings(WorkType.Place);
										break;
									}
								default: {
										setBorderColor(0, interactableColor);
										lines[0].gameObject.transform.position = WorkableTiles[0].WorldPosition;
										break;

									}
							}
						}
						break;
					}
				// linesUsed counts the lines taken by the outline of the next item to move, so
				// CheckMoveTiles can append the already picked items after them. Recycling draws
				// no outline for a next item. A building with a farmhand range takes 2 lines.
				case PlayerAvailableAction.Move:
				case PlayerAvailableAction.MoveDenied:
				case PlayerAvailableAction.Recycle:
				case PlayerAvailableAction.RecycleDenied: {
						var next = player.GetNextMoveItem();

						int linesUsed = 1;

						// isAvail makes the outline red for the denied variants.
						var isAvail = player.AvailableAction == PlayerAvailableAction.Move || player.AvailableAction == PlayerAvailableAction.Recycle;
						var isRecycling = player.AvailableAction == PlayerAvailableAction.Recycle || player.AvailableAction == PlayerAvailableAction.RecycleDenied;
						if (!isRecycling && next != null) {
							switch (next.Value.itemType) {
								case LocalPlayerScript.MoveItemData.ItemType.Fence: {
										if (next.Value.fence != null) {
											applyFenceSettings(isAvail ? interactableColor : NotValidColor);
											useCustomPreviewPosition = true;
										}
										break;
									}
								case LocalPlayerScript.MoveItemData.ItemType.FarmTile: {
										if (next.Value.farmTile != null && ShopItemTypeHelper.IsBuilding(next.Value.farmTile.Contents.Category)) {
											linesUsed = applyBuildingSettings(isAvail ? interactableColor : NotValidColor, next.Value.farmTile.Contents.ShopItemDefinition as BaseBuildingDefinition);
										} else {
											setBorderColor(0, isAvail ? interactableColor : NotValidColor);
											lines[0].gameObject.transform.position = WorkableTiles[0].WorldPosition;
										}
										break;
									}
							}
						}
						CheckMoveTiles(linesUsed);
						break;
					}
				// Outlines a building under the player in gray; otherwise only the square is
				// recoloured gray.
				case PlayerAvailableAction.Shop: {
						if (player.CurrentTile != null && player.CurrentTile.Contents != null && ShopItemTypeHelper.IsBuilding(player.CurrentTile.Contents.Category)) {
							applyBuildingSettings(SelectionColor, player.CurrentTile.Contents as Logic.Farm.Contents.BaseBuildingTileContents);
						} else {
							setBorderColor(0, SelectionColor);
						}
						break;
					}
			}
		}
		// Previews are never forced off here. Fences use the custom pose set by
		// applyFenceSettings.
		showPreview(false, useCustomPreviewPosition);
	}

	//Inside House:
	void UpdateHouse() {
		HouseData House = player.House.HouseData;

		HouseTile House_CurrentTile;

		// While working, the first house tile being worked on stands in for the current tile.
		if (player.State == PlayerScript.PlayerState.Working) {
			House_CurrentTile = player.WorkState.HouseTiles[0];
		} else {
			House_CurrentTile = player.CurrentHouseTile;
		}

		bool hideWhenNotInteracting = !expertMode;


		// Edge cases
		if (player.CurrentHouseTile == null || House_CurrentTile == null || StageScript.Instance.PhotoMode
			|| player.State == PlayerScript.PlayerState.Working || (!hideWhenNotInteracting && player.ControlState == LocalPlayerScript.ControlStates.Default)) {
				setActiveBorders(0);
				showPreview(false);

				CheckMoveTiles(0);
				return;
		}

		// Render relative to player slot:
		lines[0].gameObject.transform.rotation = lineBaseRotation;

		bool isHouseAppliance = false;
		bool useCustomPreviewPosition = false;
		var houseSlot = player.HouseSlot;

		transform.position = player.CurrentHouseTile.WorldPosition(houseSlot);

		// House outlines use 1-unit tiles and the smaller inset and lift.
		updatePointData(1, 1, true);

		lines[0].SetPositions(linePoints);
		lines[0].gameObject.transform.position = House_CurrentTile.WorldPosition(houseSlot);
		setActiveBorders(1);
		setBorderColor(0, SelectionColor);

		var interactableColor = InteractableColor;

		if (player.State == PlayerScript.PlayerState.Working) {
			// Working mode. Hovering actions that are being performed
			if (player.WorkPerformed) {
				setActiveBorders(0);
				showPreview(false, false);
				CheckMoveTiles(0);
				return;
			} else {
				switch (player.WorkState.WorkType) {
					case WorkType.Move: {
							applyHouseFurnitureSettings(interactableColor, player.WorkState.HouseTiles[0].ContentsAny.Definition);
							CheckMoveTiles(1);
							break;
						}
					case WorkType.Recycle: {
							if (!player.WorkState.HouseTiles[0].IsEmptyAny) {
								applyHouseBuildingSettings(interactableColor, player.WorkState.HouseTiles[0].ContentsAny);
							} else {
								setBorderColor(0, interactableColor);
							}
							CheckMoveTiles(1);
							break;
						}
					default: {
							var worker = player.WorkState;
							if (worker.WorkHouseItemDefinition != null && ShopItemTypeHelper.IsFurniture(worker.WorkHouseItemDefinition.Category)) {
								applyHouseFurnitureSettings(interactableColor, worker.WorkHouseItemDefinition as HouseFurnitureDefinition);
							} else if (!worker.HouseTiles[0].IsEmptyAny) {
								applyHouseBuildingSettings(interactableColor, worker.HouseTiles[0].ContentsAny);
							}
							break;
						}
				}
			}
		} else {
			// Non-working mode, so following controller action
			switch (player.AvailableAction) {
				// Only no action, buying, moving and recycling, plus their denied forms, change
				// the colour here; every other action stays orange.
				case PlayerAvailableAction.NoAction: {
						interactableColor = SelectionColor;
						break;
					}
				case PlayerAvailableAction.BuyShopItemDenied:
				case PlayerAvailableAction.MoveDenied:
				case PlayerAvailableAction.RecycleDenied: {
						interactableColor = NotValidColor;
						break;
					}

				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.Move:
				case PlayerAvailableAction.Recycle: {
						interactableColor = PlacingColor;
						break;
					}
				default: {
						break;
					}
			}
			switch (player.AvailableAction) {
				// Any action not listed below outlines the furniture on the current tile, or only
				// the square when the tile is empty.
				default: {
						if (player.CurrentHouseTile.ContentsAny != null) {
							applyHouseBuildingSettings(interactableColor, player.CurrentHouseTile.ContentsAny);
						} else {
							setBorderColor(0, interactableColor);
							lines[0].gameObject.transform.position = House_CurrentTile.WorldPosition(houseSlot);
						}
						break;
					}
				// Furniture gets a footprint outline at the computed placement tile. For an
				// appliance, useCustomPreviewPosition ends up true only when no free surface slot
				// was found, and isHouseAppliance is set either way.
				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.BuyShopItemDenied: {
						if (player.SelectedHouseShopItem == null) {
							break;
						}
						var shopCategory = player.SelectedHouseShopItem.Category;
						if (ShopItemTypeHelper.IsFurniture(shopCategory)) {
							applyHouseFurnitureSettings(interactableColor, player.SelectedHouseShopItem as HouseFurnitureDefinition);
						} else if (shopCategory == HouseItemType.Appliance) {
							useCustomPreviewPosition = !applyHouseApplianceSettings(interactableColor, player.SelectedHouseShopItem as HouseApplianceDefinition);
							isHouseAppliance = true;
						}
						break;
					}
				case PlayerAvailableAction.Move:
				case PlayerAvailableAction.MoveDenied:
				case PlayerAvailableAction.Recycle:
				case PlayerAvailableAction.RecycleDenied: {
						var isRecycling = player.AvailableAction == PlayerAvailableAction.Recycle || player.AvailableAction == PlayerAvailableAction.RecycleDenied;
						var next = player.GetNextMoveItem();
						if (!isRecycling && next != null) {
							var isAvail = player.AvailableAction == PlayerAvailableAction.Move || player.AvailableAction == PlayerAvailableAction.Recycle;
							switch (next.Value.itemType) {
								case LocalPlayerScript.MoveItemData.ItemType.HouseTile: {
										if (next.Value.houseTile != null) {
											applyHouseFurnitureSettings(isAvail ? interactableColor : NotValidColor, next.Value.houseTile.ContentsAny.Definition);
										}
										break;
									}
								case LocalPlayerScript.MoveItemData.ItemType.Appliance: {
										if (next.Value.appliance != null) {
											useCustomPreviewPosition = !applyHouseApplianceSettings(isAvail ? interactableColor : NotValidColor, next.Value.appliance.Definition);
											isHouseAppliance = true;
										}
										break;
									}
							}
						}
						CheckMoveTiles(1);
						break;
					}
			}
		}
		// useCustomPreviewPosition goes in as forceDisable and isHouseAppliance as
		// useCustomPosition. So an appliance without a free slot has its preview hidden, one with
		// a slot is shown at the slot pose, and furniture is shown on its outline.
		showPreview(useCustomPreviewPosition, isHouseAppliance);
	}

	/// <summary>
	/// Appends outlines for every picked move item, starting at line tilesUsedSoFar and capped so
	/// the total stays within MaxTiles. Example: with 2 lines used and 60 items, 48 items are drawn
	/// and 50 lines end up active. With no picked items it does nothing, and the active count stays
	/// as the caller set it.
	/// </summary>
	void CheckMoveTiles(int tilesUsedSoFar) {
		if (player.MoveItems.Count > 0) {
			bool isMassRecycling = player.ControlState == LocalPlayerScript.ControlStates.MassRecycle;
			for (int i = 0; i < Math.Min(MaxTiles - tilesUsedSoFar, player.MoveItems.Count); ++i) {
				var item = player.MoveItems[i];

				// Dark red while mass recycling, orange-red otherwise; these colours also select
				// the recycle or move material.
				setBorderColor(i + tilesUsedSoFar, isMassRecycling ? MassRecycleColor : MovingColor);
				switch (item.itemType) {
					case LocalPlayerScript.MoveItemData.ItemType.FarmTile: {
							// Base buildings are outlined over their whole footprint where they
							// stand; other farm tiles get a 1x1 square with its rotation reset.
							if (!item.farmTile.IsEmpty && item.farmTile.Contents.IsBaseBuilding) {
								var baseBuilding = item.farmTile.Contents as Logic.Farm.Contents.BaseBuildingTileContents;
								setForBuilding(isMassRecycling ? MassRecycleColor : MovingColor, baseBuilding.BaseBuilding.Definition.Size, baseBuilding.BaseBuilding.WorldPosition, baseBuilding.BaseBuilding.Rotation, true,false, i + tilesUsedSoFar);
							}
							else {
								lines[i + tilesUsedSoFar].gameObject.transform.position = item.farmTile.WorldPosition;
								lines[i + tilesUsedSoFar].gameObject.transform.rotation = lineBaseRotation;
								updatePointData();
								lines[i + tilesUsedSoFar].SetPositions(linePoints);
							}
							break;
						}
					case LocalPlayerScript.MoveItemData.ItemType.Fence: {
							// Fences are outlined as a thin strip along their orientation, using
							// (1, 0) for horizontal and (0, 1) for vertical. On the farm that is
							// 1.8 by 0.4 units.
							lines[i + tilesUsedSoFar].gameObject.transform.position = item.fence.ModelWorldPosition;
							lines[i + tilesUsedSoFar].gameObject.transform.rotation = lineBaseRotation;
							bool horz = item.fence.Orientation == FenceOrientation.Horizontal;
							updatePointData(horz ? 1 : 0, horz ? 0 : 1);
							lines[i + tilesUsedSoFar].SetPositions(linePoints);
							break;
						}
					case LocalPlayerScript.MoveItemData.ItemType.HouseTile: {
							var houseSlot = player.HouseSlot;
							if (!item.houseTile.IsEmptyAny) {
								setForBuilding(isMassRecycling ? MassRecycleColor : MovingColor, item.houseTile.ContentsAny.BaseFurniture.Definition.Size, item.houseTile.ContentsAny.BaseFurniture.WorldPosition(houseSlot), item.houseTile.ContentsAny.BaseFurniture.Rotation, true, true, i + tilesUsedSoFar);
							}
							else {
								lines[i + tilesUsedSoFar].gameObject.transform.position = item.houseTile.WorldPosition(houseSlot);
								updatePointData(1, 1, true);
								lines[i + tilesUsedSoFar].SetPositions(linePoints);
							}
							break;
						}
					case LocalPlayerScript.MoveItemData.ItemType.Appliance: {
							var houseSlot = player.HouseSlot;
							// Appliances are outlined with the size, position in the player's
							// house slot, and rotation of their Decoration.
							setForBuilding(isMassRecycling ? MassRecycleColor : MovingColor, item.appliance.Decoration.Definition.Size, item.appliance.Decoration.WorldPosition(houseSlot), item.appliance.Decoration.Rotation, true, true, i + tilesUsedSoFar);
							break;
						}

				}
			}
			// Each setForBuilding call above sets the active count to its own line index + 1, and
			// plain tile and fence lines are never activated above, so the full count is set only
			// here.
			setActiveBorders(Math.Min(MaxTiles, player.MoveItems.Count + tilesUsedSoFar));
		}
	}


	/// <summary>
	/// Outlines each workable tile separately and colours it by whether the work would succeed
	/// there. Place work also needs the farm to afford the item. spent holds the summed price of
	/// the tiles before the current one, so with a price of 10 the checks use 0, 10, 20 and so on.
	/// All lines share one 1x1 square.
	/// </summary>
	void applyMultipleTileSettings(WorkType work) {
		FarmData farm = StageScript.Instance.FarmData;

		List<FarmTile> WorkableTiles;

		if (player.State == PlayerScript.PlayerState.Working) {
			WorkableTiles = player.WorkState.WorkTiles;
		} else {
			WorkableTiles = player.WorkableTiles;//Get tiles that can are in the farm bounds
		}
		FailedActionReason reason;

		int LinesToUse = WorkableTiles.Count;

		FarmMoney spent = new FarmMoney();

		for (int i = 0; i < LinesToUse; ++i) {
			bool isEnough = work != WorkType.Place ||
				farm.CanPay(spent, out reason);

			//Can apply for each individual tile
			bool isValidTarget = farm.Work(player, false, WorkableTiles[i], work, out reason, player.SelectedShopItem);


			// Successful tiles are cyan when placing, which gives them a preview, and orange
			// otherwise. Failed tiles are red when placing and gray otherwise.
			if (isEnough && isValidTarget) {
				setBorderColor(i, work == WorkType.Place ? PlacingColor : InteractableColor);
			} else {
				// If the first tile fails, only its line is shown, and lowering LinesToUse to 1
				// also ends the loop.
				if (i <= 0) {
					LinesToUse = 1;
				}

				//Show red border if:
				setBorderColor(i, work == WorkType.Place ? NotValidColor : SelectionColor);
			}

			if (player.SelectedShopItem != null) {
				spent += StageScript.Instance.FarmData.GetPrice(player.SelectedShopItem);
			}
		}

		// One square fits every tile, so the shared buffer is filled once and copied to each line.
		updatePointData();
		setActiveBorders(LinesToUse);
		for (int i = 0; i < LinesToUse; ++i) {
			lines[i].SetPositions(linePoints);
			lines[i].gameObject.transform.position = WorkableTiles[i].WorldPosition;
		}
	}

	void showPreview(bool forceDisable = false, bool useCustomPosition = false) {
		if (lines[0].gameObject.activeSelf && previewMaterials.Count > 0) {
			//Update ghost preview color based on line 0 color
			UnityEngine.Color newColor = new UnityEngine.Color(0.2f, 1.0f, 1.0f);
			if (lines[0].startColor == NotValidColor) {
				newColor = new UnityEngine.Color(1.0f, 0.2f, 0.2f);
			}

			// For example, a tint of (0.2, 1, 1) gives a rim colour of (0.25, 1.25, 1.25); each
			// material then keeps its own alpha for both colours.
			foreach (Material mat in previewMaterials) {
				//keep alpha
				newColor.a = mat.GetColor(PreviewColorHash).a;
				mat.SetColor(PreviewColorHash, newColor);

				//brighten it up a bit
				UnityEngine.Color rimColor = newColor * 1.25f;
				rimColor.a = mat.GetColor(PreviewRimColorHash).a;
				mat.SetColor(PreviewRimColorHash, rimColor);
			}
		}

		//Add new previews, as more lines are activated
		for (int i = 0; i < shownTiles; ++i) {
			// Only lines below both shownTiles and the number of preview slots are considered.
			// Empty slots, as with items that are not cloned, are skipped.
			if (previews.Length <= i) {
				break;
			}
			var preview = previews[i];
			if (preview == null) {
				continue;
			}

			bool parLinesActive = lines[i].gameObject.activeSelf;
			bool parHasValidColor = (parLinesActive && (lines[i].startColor == PlacingColor || lines[i].startColor == NotValidColor));
			if (parLinesActive && parHasValidColor && !forceDisable) {
				if (!preview.activeSelf) {
					preview.SetActive(true);
				}
				if (useCustomPosition) {
					preview.transform.position = customPreviewPosition;
					preview.transform.rotation = customPreviewRotation;
				} else {
					preview.transform.position = lines[i].gameObject.transform.position;
					// Multiplying by the inverse of the ground tilt leaves only the yaw. A line
					// rotated by AngleAxis(-90, up) * lineBaseRotation gives the preview
					// AngleAxis(-90, up).
					preview.transform.rotation = lines[i].gameObject.transform.rotation * Quaternion.Inverse(lineBaseRotation);
				}
			} else {
				if (preview.activeSelf) {
					preview.SetActive(false);
				}
			}
		}

		//Remove leftover previews
		for (int i = shownTiles; i < shownPreviews; ++i) {
			// Previews for lines that were shown last time but no longer are turned off.
			if (previews.Length <= i) {
				break;
			}
			if (previews[i] != null && previews[i].activeSelf)
				previews[i].SetActive(false);
		}
		shownPreviews = shownTiles;
	}

	void applyBuildingSettings(UnityEngine.Color color, BaseBuildingTileContents bbtc) {
		if (bbtc == null || bbtc.BaseBuilding == null) {
			return;
		}
		//We have a building which is at least 1x1
        BuildingTileContents btc = bbtc as BuildingTileContents;
        if (btc != null && btc.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
        {
            //Show farmhand area
            setForBuilding(color, (bbtc.ShopItemDefinition as BaseBuildingDefinition).Size, bbtc.BaseBuilding.WorldPosition, bbtc.BaseBuilding.Rotation, true,false,0);
            Int2 farmhandArea = bbtc.BaseBuilding.Definition.Size + new Int2(12, 12);
            updatePointData(farmhandArea.x, farmhandArea.y);


            if (bbtc.BaseBuilding.WorldPosition.y > 0)
            {
                for (int i = 0; i < linePoints.Length; ++i)
                {
                    linePoints[i].z += Mathf.Floor(bbtc.BaseBuilding.WorldPosition.y);
                }
            }

            lines[1].gameObject.transform.position = btc.BaseBuilding.WorldPosition;
            lines[1].SetPositions(linePoints);
            setBorderColor(1, FarmhandRangeColor);
            setActiveBorders(2);
        } 
        else
        {
            setForBuilding(color, (bbtc.ShopItemDefinition as BaseBuildingDefinition).Size, bbtc.BaseBuilding.WorldPosition, bbtc.BaseBuilding.Rotation,true,false,0);
        }
	}

	/// <summary>
	/// Outlines a building definition and returns how many lines it used: 2 when a farmhand range
	/// is drawn, otherwise 1. Outside of work, the farm picks the placement tile from the player's
	/// position and placement rotation. If the farm data has no such tile, the position is computed
	/// from its id at the current tile's floor height, or at 0.
	/// </summary>
	int applyBuildingSettings(UnityEngine.Color color, BaseBuildingDefinition def) {
		bool isAlreadyPlaced = false;
		int rot = player.PlacementRotation;


		Vector3 worldPos = Vector3.zero;


		if (player.State == PlayerScript.PlayerState.Working) {
			var state = player.WorkState;
			var worldTile = state.WorkTiles[0];

			if (state.WorkType == WorkType.Place || state.WorkType == WorkType.Move) {
				rot = state.WorkRotation;
			}

			if (state.WorkType == WorkType.Recycle) {
				//Show where the building currently is, so just use tile itself

				var baseBuilding = (worldTile.Contents as Logic.Farm.Contents.BaseBuildingTileContents).BaseBuilding;
				rot = baseBuilding.Rotation;
				worldPos = baseBuilding.WorldPosition;
				isAlreadyPlaced = true;
			} else {// Not recycling
				//Real preview, item doesn't exist at this tile

				if (worldTile.Contents is BaseBuildingTileContents) {
					rot = (worldTile.Contents as BaseBuildingTileContents).BaseBuilding.Rotation;
				}


				if (state.WorkType == WorkType.Move) {
					worldPos = state.WorkTiles[1].WorldPosition;
				} else {
					worldPos = worldTile.WorldPosition;
				}
			}
		} else {
			//Preview a building that is going to be placed

			FarmTileId placeTile = StageScript.Instance.FarmData.GetBuildingPlacementTile(def, player.transform.position, rot);
			FarmTile worldTile = StageScript.Instance.FarmData.GetTile(placeTile);
			if (worldTile != null) {
				worldPos = worldTile.WorldPosition;
			} else {
				float avgTerrainHeight = 0f;
				if (player.CurrentTile != null) {
					avgTerrainHeight = player.CurrentTile.FloorHeight;
				}
				worldPos = GameGlobals.GetTilePosition(placeTile, avgTerrainHeight);
			}

            //Show farmhand area if possible
            BuildingDefinition bdef = def as BuildingDefinition;
            if (bdef != null && bdef.Interaction == BuildingDefinition.BuildingInteractions.Farmhand)
            {
                // The building is not placed yet, so setForBuilding shifts the outline from the
                // placement tile to the footprint's centre.
                setForBuilding(color, def.Size, worldPos, rot, isAlreadyPlaced);

                // Same 12-tile enlargement as for a placed farmhand building, centred on the
                // placement tile's position.
                Int2 farmhandArea = bdef.Size + new Int2(12, 12);
                updatePointData(farmhandArea.x, farmhandArea.y);

                if (worldPos.y > 0)
                {
                    for (int i = 0; i < linePoints.Length; ++i)
                    {
                        linePoints[i].z += Mathf.Floor(worldPos.y);
                    }
                }

                lines[1].gameObject.transform.position = worldPos;
                lines[1].SetPositions(linePoints);
                setBorderColor(1, FarmhandRangeColor);
                setActiveBorders(2);
                return 2;
            }
		}

		setForBuilding(color, def.Size, worldPos, rot, isAlreadyPlaced);
		return 1;
	}

	/// <summary>
	/// Draws a size.x by size.y footprint on line lineIndex, turned by rotation quarter turns. For
	/// a placed item, worldPos is the footprint centre. Otherwise worldPos is the anchor tile, and
	/// the centre is offset from it by half the rotated footprint minus one tile.
	/// </summary>
	void setForBuilding(UnityEngine.Color color, Int2 size, Vector3 worldPos, int rotation, bool isAlreadyPlaced = false, bool forHouse = false, int lineIndex = 0) {
        float tileSize = forHouse ? 1f : 2f;
		updatePointData(size.x, size.y, forHouse);
		lines[lineIndex].SetPositions(linePoints);
		// This sets the active count to lineIndex + 1, so callers that draw further lines must set
		// the count again afterwards.
		setActiveBorders(lineIndex + 1);

		if (isAlreadyPlaced) {
			lines[lineIndex].gameObject.transform.position = worldPos;
		} else {
			//Starting position is lower left corner
			int zSize = rotation % 2 == 0 ? size.y : size.x;
			int xSize = rotation % 2 == 0 ? size.x : size.y;
			bool xNeg = rotation == 1 || rotation == 2;
			bool zNeg = rotation == 2 || rotation == 3;
			Vector2 offset = new Vector2((xSize - 1) * 0.5f * tileSize * (xNeg ? -1 : 1), (zSize - 1) * 0.5f * tileSize * (zNeg ? -1 : 1));
			lines[lineIndex].gameObject.transform.position = worldPos + new Vector3(offset.x, 0, offset.y);
		}

        // The footprint is drawn unrotated, and the transform turns it by -90° about up for each
        // rotation step, on top of the ground tilt.
        lines[lineIndex].gameObject.transform.rotation = Quaternion.AngleAxis(-rotation * 90, Vector3.up) * lineBaseRotation;
        setBorderColor(lineIndex, color);
    }

    /// <summary>
    /// Outlines placed furniture over its footprint, in house tile units, at its position for the
    /// player's house slot. Null contents or furniture change nothing.
    /// </summary>
    void applyHouseBuildingSettings(UnityEngine.Color color, HouseTileContents btc) {
        if (btc == null || btc.BaseFurniture == null) {
            return;
        }

        var houseSlot = player.HouseSlot;
        setForBuilding(color, btc.Definition.Size, btc.BaseFurniture.WorldPosition(houseSlot), btc.BaseFurniture.Rotation, true,true,0);
    }

	/// <summary>
	/// House counterpart of the building-definition overload. Outside of work, the house data picks
	/// the placement tile from the player's house placement position, rotation and slot. If that
	/// tile does not exist, the position of the player's current house tile id is used.
	/// </summary>
	void applyHouseFurnitureSettings(UnityEngine.Color color, HouseFurnitureDefinition def) {
		bool isAlreadyPlaced = false;
		int rot = player.PlacementRotation;


		Vector3 worldPos = Vector3.zero;
		int houseSlot = player.HouseSlot;

		if (player.State == PlayerScript.PlayerState.Working) {
			var state = player.WorkState;
			var worldTile = state.HouseTiles[0];

			if (state.WorkType == WorkType.Place || state.WorkType == WorkType.Move) {
				rot = state.WorkRotation;
			}

			if (state.WorkType == WorkType.Recycle) {
				//Show where the building currently is, so just use tile itself

				var houseFurniture = (worldTile.ContentsAny).BaseFurniture;
				rot = houseFurniture.Rotation;
				worldPos = houseFurniture.WorldPosition(houseSlot);
				isAlreadyPlaced = true;
			} else {// Not recycling
				//Real preview, item doesn't exist at this tile

				if (worldTile.ContentsAny != null) {
					rot = worldTile.ContentsAny.BaseFurniture.Rotation;
				}

				if (state.WorkType == WorkType.Move) {
					worldPos = state.HouseTiles[1].WorldPosition(houseSlot);
				} else {
					worldPos = worldTile.WorldPosition(houseSlot);
				}
			}
		} else {
			//Preview a building that is going to be placed
			Int2 placeTile = player.House.HouseData.GetFurniturePlacementTile(def, player.HousePlacementPosition, rot, player.HouseSlot);
			HouseTile worldTile = player.House.HouseData.GetTile(placeTile);
			if (worldTile != null) {
				worldPos = worldTile.WorldPosition(houseSlot);
			} else {
				worldPos = GameGlobals.House_GetTilePosition(player.CurrentHouseTileId);
			}
		}

		setForBuilding(color, def.Size, worldPos, rot, isAlreadyPlaced, true, 0);
	}

	bool applyHouseApplianceSettings(UnityEngine.Color color, HouseApplianceDefinition def) {
		var currentTile = player.CurrentHouseTile;
		if (currentTile != null && !currentTile.IsEmptyAny) {
            applyHouseBuildingSettings(color, currentTile.ContentsAny);
            if (currentTile.ContentsAny.BaseFurniture.Definition.Category == HouseItemType.Decoration) {
                HouseDecoration deco = currentTile.ContentsAny.BaseFurniture as HouseDecoration;
                if (deco.Definition.IsSurface && deco.HasFreeApplianceSlots) {
                    Vector3 decoPos = GameGlobals.House_BaseChunkPosition(player.HouseSlot);
                    // Both the player position and the slot base position are taken relative to
                    // the house chunk base for this slot.
                    int closestSlot = deco.GetClosestFreeApplianceSlot(player.transform.position - decoPos);                    
                    customPreviewPosition = decoPos + deco.GetApplianceBasePosition(closestSlot);
                    customPreviewRotation = deco.GetApplianceWorldRotation(def, closestSlot, player.AppliancePlacementRotation);
                    return true;
                }
            }
		}
		else {
			setBorderColor(0, color);
		}
		return false;
	}

	void applyFenceSettings(UnityEngine.Color color) {
		Border dir = Border.Top;
		bool flip = false;

		if (player.State == PlayerScript.PlayerState.Working) {
			if (player.WorkState.WorkTiles.Count > 0) {
				if (player.WorkState.WorkType == WorkType.Move) {
					Border oldDir;
					BorderHelper.DecodeBorder_Move(player.WorkState.WorkRotation, out oldDir, out dir, out flip);
				} else {
					dir = BorderHelper.DecodeBorderFlip(player.WorkState.WorkRotation, out flip);
				}
			}
		} else {
			// Outside of work, the direction comes from the player's position and facing, and the
			// flip from the player's fence placement setting.
			FarmTileId tile = StageScript.Instance.FarmData.GetPosToBorder(player.transform.position, player.OrientationRotation, out dir);
			flip = player.PlacementFenceFlip;
		}

		Vector3 borderPos = Vector3.zero;
		// Flipped fences are shifted by twice the direction's border offset.
		if (flip) {
			borderPos = GameMath._X0Y(BorderHelper.GetBorderOffset(dir) * 2);
		}

		setBorderColor(0, color);
		customPreviewPosition = lines[0].gameObject.transform.position + borderPos;
		// The rotation is 90° per direction value, plus 180° unless flipped. A direction with
		// value 1 gives 270° unflipped and 90° flipped.
		customPreviewRotation = Quaternion.AngleAxis((int)dir * 90 + (flip ? 0 : 180), Vector3.up);
	}
}
