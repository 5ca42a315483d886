/*
 * Keeps walking paths for the animals of one AnimalField. Create adds this view to a new object
 * under the chunk's buildings root, and Start schedules the first path build. CalculatePaths then
 * turns the field's tile ids into a CellPaths object. Any earlier CellPaths is destroyed before it
 * is replaced, and the current one is destroyed again when the stage finishes or the object is
 * destroyed. Movement code asks GetRandomPathTarget and GetNextTileInPath for each step, and both
 * fall back to a tile passed in while no usable paths exist.
 */
using System.Collections;
using System.Collections.Generic;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

public class AnimalFieldView : MonoBehaviour
{
    private AnimalField field;
    public AnimalField Field {
        get { return field; }
    }

    private CellPaths paths;
    private bool pendingUpdate;
    private IEnumerator delayedUpdate;

    public bool CellPathsValid
    {
        get
        {
            return paths != null && paths.Calculated;
        }
    }

    public virtual void Init(AnimalField field)
    {
        this.field = field;
    }

    public FarmTileId GetRandomPathTarget(FarmTileId currentTile)
    {
        if (paths == null || !paths.Calculated)
        {
            // With no finished paths the animal gets its own tile as the target, so it stays where
            // it is instead of walking.
            return currentTile;
        }

        return paths.GetPathTarget(currentTile);
    }

    public FarmTileId GetNextTileInPath(FarmTileId current, FarmTileId target)
    {
        if (paths == null)
        {
            // This checks only for null, not Calculated, so callers get the target itself as the
            // next step whenever no CellPaths exists yet.
            return target;
        }

        return paths.GetNextTile(current, target);
    }

    void Start()
    {
        UpdatePath();
    }

    public void UpdatePath()
	{
        // Stopping the earlier delayed task means a burst of UpdatePath calls leaves only the
        // newest one running, so CalculatePaths runs once for the whole burst.
        if(delayedUpdate != null) StopCoroutine(delayedUpdate);
        pendingUpdate = true;
        delayedUpdate = Coroutines.DelayTask(2f, CalculatePaths);
        StartCoroutine(delayedUpdate);
    }

    private void CalculatePaths()
    {
        List<FarmTileId> tileIds = new List<FarmTileId>(field.Tiles.Count);
        for (int i = 0; i < field.Tiles.Count; i++)
        {
            tileIds.Add(field.Tiles[i].Tile.TileId);
        }

        if (paths != null)
        {
            // The old CellPaths is released before the reference is overwritten, so a rebuild
            // never leaves the previous one undestroyed.
            paths.Destroy();
        }
        paths = new CellPaths(tileIds, false);
        pendingUpdate = false;
        delayedUpdate = null;
    }

    void OnDestroy()
    {
        if (paths != null)
        {
            paths.Destroy();
        }
    }

    public void StageFinished()
	{
        if (paths != null)
        {
            paths.Destroy();
        }
    }

    public static AnimalFieldView Create(FarmDataView chunk, AnimalField field)
	{
        GameObject fieldGo = new GameObject("AnimalField");
        fieldGo.transform.parent = chunk.BuildingsRoot.transform;

        AnimalFieldView view = fieldGo.AddComponent<AnimalFieldView>();
        view.Init(field);
        return view;
	}

}
