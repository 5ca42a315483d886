/*
 * Keeps one pond's tile set and a path table over it, so swimmers can pick targets and step along
 * routes. Create parents the component under the farm's buildings root and sets the pond. Start
 * schedules the first build, and UpdatePath restarts a two-second delay so only the last request
 * in a burst runs CalculatePaths. CalculatePaths refills the tile set, destroys the old table and
 * builds a new one; until that table reports Calculated, callers fall back to the tile they are
 * on.
 */
using System.Collections.Generic;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Swimming paths between the tiles of one pond, recalculated a moment after the pond changes.
/// </summary>
public class PondView : MonoBehaviour
{
    private Pond pond;
    private CellPaths paths;
    /// <summary>
    /// Holds the same ids passed to the current CellPaths, so CellPathsValid rejects a tile added
    /// to the pond after the last build.
    /// </summary>
    private readonly HashSet<FarmTileId> tiles = new HashSet<FarmTileId>();
    private Coroutine delayedUpdate;

    public Pond Pond => pond;

    public bool CellPathsValid(FarmTileId tile)
    {
        return paths != null && paths.Calculated && tiles.Contains(tile);
    }

    public FarmTileId GetRandomPathTarget(FarmTileId currentTile)
    {
        return paths != null && paths.Calculated ? paths.GetPathTarget(currentTile) : currentTile;
    }

    public FarmTileId GetNextTileInPath(FarmTileId current, FarmTileId target)
    {
        // Unlike GetRandomPathTarget, this does not wait for Calculated; with no table it returns
        // the target itself as the next step.
        return paths != null ? paths.GetNextTile(current, target) : target;
    }

    private void Start()
    {
        UpdatePath();
    }

    /// <summary>
    /// Repeated calls within two seconds collapse into one recalculation.
    /// </summary>
    public void UpdatePath()
    {
        if (delayedUpdate != null)
        {
            StopCoroutine(delayedUpdate);
        }
        delayedUpdate = StartCoroutine(Coroutines.DelayTask(2f, CalculatePaths));
    }

    private void CalculatePaths()
    {
        var tileIds = new List<FarmTileId>(pond.Tiles.Count);
        tiles.Clear();
        foreach (var contents in pond.Tiles)
        {
            tileIds.Add(contents.Tile.TileId);
            tiles.Add(contents.Tile.TileId);
        }

        // The old table is destroyed before it is replaced, which also nulls paths during
        // construction.
        StageFinished();
        paths = new CellPaths(tileIds, false);
        // Clearing the handle keeps the next UpdatePath from stopping a coroutine that has already
        // ended.
        delayedUpdate = null;
    }

    public void StageFinished()
    {
        if (paths != null)
        {
            paths.Destroy();
            paths = null;
        }
    }

    private void OnDestroy()
    {
        StageFinished();
    }

    public static PondView Create(FarmDataView farmDataView, Pond pond)
    {
        var go = new GameObject("Pond");
        go.transform.parent = farmDataView.BuildingsRoot.transform;

        var view = go.AddComponent<PondView>();
        view.pond = pond;
        return view;
    }
}
