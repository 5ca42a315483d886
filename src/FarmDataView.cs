/*
 * Creates and tracks the scene views for a farm's chunks, buildings, animal fields and ponds.
 * Initialize sets up an AutoDisabler that switches far-away objects on and off around local
 * players, creates views for every item that already exists and one chunk view per chunk, then
 * subscribes to the farm's events so later changes create, refresh or destroy views. Views live in
 * dictionaries keyed by their data objects, and the Get…View lookups return null for unknown
 * items. When the stage finishes, ponds and fields are notified.
 */
using System;
using System.Collections.Generic;
using Logic.Farm;
using Logic.Farm.Buildings;
using UnityEngine;
using Lorrevia.Utils;

public class FarmDataView : MonoBehaviour
{
    private FarmData farmData;
    private List<FarmChunkView> farmChunks = new List<FarmChunkView>();
    /// <summary>
    /// Each data object maps to one view; Add throws if the same object is placed twice.
    /// </summary>
    private Dictionary<BaseBuilding, BaseBuildingView> buildings = new Dictionary<BaseBuilding, BaseBuildingView>();
    private Dictionary<AnimalField, AnimalFieldView> fields = new Dictionary<AnimalField, AnimalFieldView>();
    private Dictionary<Pond, PondView> ponds = new Dictionary<Pond, PondView>();
    private GameObject buildingsRoot;
    private AutoDisabler autoDisabler;

    public FarmData FarmData
    {
        get { return farmData; }
    }

    public GameObject BuildingsRoot
    {
        get { return buildingsRoot; }
    }

    public AutoDisabler AutoDisabler
    {
        get { return autoDisabler; }
    }

    public BaseBuildingView GetBuildingView(BaseBuilding building)
    {
        BaseBuildingView result;
        buildings.TryGetValue(building, out result);
        return result;
    }

    public AnimalFieldView GetFieldView(AnimalField field)
    {
        AnimalFieldView result;
        fields.TryGetValue(field, out result);
        return result;
    }

    /// <summary>
    /// Recomputes the activation radius for the current quality level and local player count.
    /// </summary>
    private void OnSettingsChanged()
    {
        if (autoDisabler != null)
        {
            autoDisabler.EnableRadius = GetEnableRadius(StageScript.Instance.LocalPlayers.Count);
        }
    }

    /// <summary>
    /// Returns the AutoDisabler activation radius, smaller at low quality and with more
    /// split-screen players. Quality 0 gives 15, 12 or 10; quality 1 gives 20 for one slot or fewer
    /// and 15 otherwise; quality 3 gives 40, 30 or 25; quality 4 gives 50, 40 or 35.
    /// </summary>
    public float GetEnableRadius(int splitScreenSlots)
    {
        switch (QualitySettings.GetQualityLevel())
        {
            case 0:
                switch (splitScreenSlots)
                {
                    case 0:
                    case 1:
                    default:
                        return 15;
                    case 2:
                        return 12;
                    case 3:
                    case 4:
                        return 10;
                }

            case 1:

                return splitScreenSlots <= 1 ? 20 : 15;

            // The default branch covers quality level 2 and any level other than 0, 1, 3 and 4,
            // giving 30, 25 or 20.
            default:
                switch (splitScreenSlots)
                {
                    case 0:
                    case 1:
                    // Slot counts of 1 or fewer, and any count above 4, fall through to the
                    // single-player value.
                    default:
                        return 30;
                    case 2:
                        return 25;
                    case 3:
                    case 4:
                        return 20;
                }

            case 3:
                switch (splitScreenSlots)
                {
                    case 0:
                    case 1:
                    default:
                        return 40;
                    case 2:
                        return 30;
                    case 3:
                    case 4:
                        return 25;
                }

            case 4:
                switch (splitScreenSlots)
                {
                    case 0:
                    case 1:
                    default:
                        return 50;
                    case 2:
                        return 40;
                    case 3:
                    case 4:
                        return 35;
                }
        }
    }

    public PondView GetPondView(Pond pond)
    {
        PondView result;
        ponds.TryGetValue(pond, out result);
        return result;
    }

    public void Initialize(FarmData farmData, int splitScreenSlots)
    {
        // Created here, so it must exist before any chunk or fence view registers with it through
        // the AutoDisabler property.
        autoDisabler = gameObject.AddComponent<AutoDisabler>();
        autoDisabler.EnableRadius = GetEnableRadius(splitScreenSlots);
        autoDisabler.GridSize = 4;
        autoDisabler.UpdateRate = 15;
        autoDisabler.MaxActivationsPerFrame = 75;

        StageScript.Instance.OnPlayersLoaded += Instance_OnPlayersLoaded;

        buildingsRoot = new GameObject("BuildingsRoot");
        buildingsRoot.transform.parent = transform;
        buildingsRoot.transform.Reset();

        // Existing items are passed straight to the same handlers that later events use, before
        // the event subscriptions below are added.
        foreach (var item in farmData.Buildings)
        {
            OnBuildingPlaced(item);
        }

        foreach (var item in farmData.AnimalFields)
        {
            OnAnimalFieldPlaced(item);
        }

        foreach (var item in farmData.Ponds)
        {
            OnPondPlaced(item);
        }

        this.farmData = farmData;

        // One chunk view is created per cell of the farm's chunk grid.
        for (int x = 0; x < farmData.Chunks.GetLength(0); x++)
        {
            for (int y = 0; y < farmData.Chunks.GetLength(1); y++)
            {
                LoadChunk(x, y, farmData.Chunks[x, y]);
            }
        }

        farmData.OnBuildingPlaced += OnBuildingPlaced;
        farmData.OnBuildingRemoved += OnBuildingRemoved;
        farmData.OnAnimalFieldPlaced += OnAnimalFieldPlaced;
        farmData.OnAnimalFieldUpdated += OnAnimalFieldUpdated;
        farmData.OnAnimalFieldRemoved += OnAnimalFieldRemoved;
        farmData.OnPondPlaced += OnPondPlaced;
        farmData.OnPondUpdated += OnPondUpdated;
        farmData.OnPondRemoved += OnPondRemoved;

        StageScript.Instance.OnStageFinished += Instance_OnStageFinished;
    }

    private void Instance_OnStageFinished()
    {
        foreach (var item in ponds)
        {
            if (item.Value != null)
            {
                item.Value.StageFinished();
            }
        }

        foreach (var item in fields)
        {
            if (item.Value != null)
            {
                item.Value.StageFinished();
            }
        }
    }

    /// <summary>
    /// Hands every local player's transform to the AutoDisabler as a reference point for
    /// activation.
    /// </summary>
    private void Instance_OnPlayersLoaded()
    {
        var references = new List<Transform>(StageScript.Instance.LocalPlayers.Count);
        for (int i = 0; i < StageScript.Instance.LocalPlayers.Count; i++)
        {
            references.Add(StageScript.Instance.LocalPlayers[i].transform);
        }
        autoDisabler.SetRefTransforms(references);
    }

    private void LoadChunk(int x, int y, FarmChunk chunkData)
    {
        // A null chunk or definition is logged and skipped, leaving a gap in farmChunks.
        if (chunkData == null)
        {
            Debug.LogError("Chunk Data is null!");
            return;
        }
        if (chunkData.Definition == null)
        {
            Debug.LogError("Chunk Definition is null!");
            return;
        }

        // The chunk prefab is chosen by its definition and must carry a FarmChunkView component.
        GameObject chunkRes = ShopManager.GetChunkResource(chunkData.Definition);

        // Chunks are laid out on a grid of ChunkWorldSize; chunk (2, 1) is placed at (2 ×
        // ChunkWorldSize.x, 0, ChunkWorldSize.y).
        var position = new Vector3(x * GameGlobals.ChunkWorldSize.x, 0, y * GameGlobals.ChunkWorldSize.y);
        GameObject chunkGo = GameObject.Instantiate(chunkRes, position, Quaternion.identity);

        var chunk = chunkGo.GetComponent<FarmChunkView>();
        chunk.Initialize(this, chunkData);

        farmChunks.Add(chunk);
    }

    private void OnBuildingPlaced(BaseBuilding obj)
    {
        buildings.Add(obj, BaseBuildingView.Create(this, obj));
    }

    private void OnBuildingRemoved(BaseBuilding obj)
    {
        // The entry is removed only when a view exists, so events for unknown buildings do
        // nothing.
        var view = GetBuildingView(obj);
        if (view != null)
        {
            buildings.Remove(obj);
            GameObject.Destroy(view.gameObject);
        }
    }

    private void OnAnimalFieldPlaced(AnimalField obj)
    {
        fields.Add(obj, AnimalFieldView.Create(this, obj));
    }

    /// <summary>
    /// Only the existing view's path is refreshed; no view is created here.
    /// </summary>
    private void OnAnimalFieldUpdated(AnimalField obj)
    {
        var view = GetFieldView(obj);
        if (view != null)
        {
            view.UpdatePath();
        }
    }

    private void OnAnimalFieldRemoved(AnimalField obj)
    {
        var view = GetFieldView(obj);
        if (view != null)
        {
            fields.Remove(obj);
            GameObject.Destroy(view.gameObject);
        }
    }

    private void OnPondPlaced(Pond obj)
    {
        ponds.Add(obj, PondView.Create(this, obj));
    }

    private void OnPondUpdated(Pond obj)
    {
        var view = GetPondView(obj);
        if (view != null)
        {
            view.UpdatePath();
        }
    }

    private void OnPondRemoved(Pond obj)
    {
        var view = GetPondView(obj);
        if (view != null)
        {
            ponds.Remove(obj);
            GameObject.Destroy(view.gameObject);
        }
    }
}
