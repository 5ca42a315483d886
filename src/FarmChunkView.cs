/*
 * Builds the visual floor, fences and border walls for one farm chunk, and keeps them in step with
 * the chunk's data. Initialize must run first: it creates the parent objects and tile views, binds
 * each view to its data tile, creates views for existing fences and then subscribes to fence and
 * unlock events. Tile floor meshes are combined per merge group into child objects of the matching
 * merged root. Tile views request re-merging through SetRequiresMerge, and all requests made in
 * one frame are served by a single merge at the end of that frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Logic;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

public class FarmChunkView : MonoBehaviour
{
    /// <summary>
    /// The chunk is split into 2 by 1 merge groups, so there are two groups, side by side along x,
    /// each combined into its own meshes.
    /// </summary>
    private static readonly Int2 MergeGroups = new Int2(2, 1);
    private static readonly int MergeGroupCount = MergeGroups.x * MergeGroups.y;
    /// <summary>
    /// Tile extent of one merge group; GetMergeGroup and MergeTiles(int) divide and multiply by it
    /// to map tiles to groups and back.
    /// </summary>
    private static readonly Int2 MergeGroupSize = GameGlobals.ChunkSize / MergeGroups;
    private static readonly float? MergeLOD = null;

    private FarmDataView farmDataView;
    private FarmChunk chunkData;

    private FarmTileView[,] floorTiles;

    private GameObject floorRoot;
    private GameObject fencesRoot;
    private List<FarmFenceView> fences = new List<FarmFenceView>();
    private GameObject[] mergedRoots;
    public GameObject Limits_Top;
    public GameObject Limits_Bottom;
    public GameObject Limits_Left;
    public GameObject Limits_Right;
    /// <summary>
    /// One flag per merge group; MergeTiles() rebuilds only the groups whose flag is set and then
    /// clears it.
    /// </summary>
    private bool[] pendingMerges = new bool[MergeGroupCount];
    /// <summary>
    /// Non-null while an end-of-frame merge is scheduled, so further requests in the same frame
    /// only set flags.
    /// </summary>
    private IEnumerator waitForMerge;
    /// <summary>
    /// Scratch list shared by every chunk view; MergeTiles(int) clears it before filling it with
    /// the meshes to combine.
    /// </summary>
    private static List<GameObject> tempList = new List<GameObject>(GameGlobals.ChunkSize.x * GameGlobals.ChunkSize.y);

    public FarmDataView FarmDataView
    {
        get { return farmDataView; }
    }

    public FarmChunk ChunkData
    {
        get { return chunkData; }
    }

    public GameObject FencesRoot
    {
        get { return fencesRoot; }
    }

    public void Initialize(FarmDataView farmDataView, FarmChunk chunkData)
    {
        this.farmDataView = farmDataView;

        floorRoot = new GameObject("FloorRoot");
        floorRoot.transform.parent = transform;
        floorRoot.transform.Reset();

        fencesRoot = new GameObject("FencesRoot");
        fencesRoot.transform.parent = transform;
        fencesRoot.transform.Reset();

        mergedRoots = new GameObject[MergeGroupCount];
        for (var i = 0; i < MergeGroupCount; i++)
        {
            mergedRoots[i] = new GameObject("MergedRoot");
            mergedRoots[i].transform.parent = transform;
            mergedRoots[i].transform.Reset();
        }

        floorTiles = new FarmTileView[GameGlobals.ChunkSize.x, GameGlobals.ChunkSize.y];

        this.chunkData = chunkData;
        // LoadTiles must run before the loop below, which reads floorTiles.
        LoadTiles();

        chunkData.OnFencePlaced += ChunkData_OnFencePlaced;
        chunkData.OnFenceRemoved += ChunkData_OnFenceRemoved;

        chunkData.FarmData.OnChunkUnlocked += FarmData_OnChunkUnlocked;

        var tiles = chunkData.Tiles;
        for (var x = 0; x < GameGlobals.ChunkSize.x; x++)
        {
            for (var y = 0; y < GameGlobals.ChunkSize.y; y++)
            {
                var tile = tiles[x, y];
                var tileView = floorTiles[x, y];

                // A data tile and its view must both exist or both be missing; a mismatch is
                // logged and that cell is left unbound.
                if ((tile != null) != (tileView != null))
                {
                    Debug.LogError("Chunk Visual and Data tiles do not match!");
                    continue;
                }

                if (tile != null)
                {
                    tileView.SetTile(tile, this);
                }
            }
        }

        // The fence grid has one more row and column than the tile grid and two slots per point,
        // indexed 0 and 1; each existing fence gets a view through the same handler used for later
        // placements.
        for (int x = 0; x < GameGlobals.ChunkSize.x + 1; x++)
        {
            for (int y = 0; y < GameGlobals.ChunkSize.y + 1; y++)
            {
                var fence = chunkData.Fences[x, y, 0];
                if (fence != null)
                    ChunkData_OnFencePlaced(fence);

                fence = chunkData.Fences[x, y, 1];
                if (fence != null)
                    ChunkData_OnFencePlaced(fence);
            }
        }

        CheckLimits();

        StartCoroutine(startUpdateFloor());
    }

    private IEnumerator startUpdateFloor()
    {
        yield return null; // give tile views time to Awake, then allow them to update immediately

        for (int x = 0; x < GameGlobals.ChunkSize.x; x++)
        {
            for (int y = 0; y < GameGlobals.ChunkSize.y; y++)
            {
                var tile = floorTiles[x, y];
                if (tile != null)
                {
                    tile.UpdateFloor();
                }
            }
        }
    }

    private void FarmData_OnChunkUnlocked(FarmChunk obj)
    {
        CheckLimits();
    }

    /// <summary>
    /// Hides the border walls toward neighbours: right and top whenever a neighbouring chunk
    /// exists, left and bottom only when this chunk and the neighbour are both unlocked. Walls are
    /// only ever turned off here, never back on.
    /// </summary>
    private void CheckLimits()
    {
        var chunkPos = chunkData.ChunkPosition;

        if (chunkData.FarmData.GetChunk(chunkPos + Int2.Right) != null)
        {
            Limits_Right.SetActive(false);
        }

        if (chunkData.FarmData.GetChunk(chunkPos + Int2.Up) != null)
        {
            Limits_Top.SetActive(false);
        }

        FarmChunk limitsChunk = null;

        if (chunkData.IsUnlocked)
        {
            limitsChunk = chunkData.FarmData.GetChunk(chunkPos + Int2.Left);
            bool isLimitsChunkUnlocked = limitsChunk != null && limitsChunk.IsUnlocked;
            if (isLimitsChunkUnlocked)
            {
                Limits_Left.SetActive(false);
            }
        }

        if (chunkData.IsUnlocked)
        {
            limitsChunk = chunkData.FarmData.GetChunk(chunkPos + Int2.Down);
            bool isLimitsChunkUnlocked = limitsChunk != null && limitsChunk.IsUnlocked;
            if (isLimitsChunkUnlocked)
            {
                Limits_Bottom.SetActive(false);
            }
        }
    }

    private void ChunkData_OnFencePlaced(FarmFence obj)
    {
        // Create returns null when the fence has no prefab, so null entries can end up in this
        // list.
        fences.Add(FarmFenceView.Create(this, obj));
    }

    private void ChunkData_OnFenceRemoved(FarmFence obj)
    {
        FarmFenceView removing = null;

        // Linear search for the first view showing this fence; null entries are skipped.
        foreach (var item in fences)
        {
            if (item == null) continue;

            if (item.Fence == obj)
            {
                removing = item;
                break;
            }
        }

        if (removing != null)
        {
            fences.Remove(removing);
            GameObject.Destroy(removing.gameObject);
        }
    }

    private void LoadTiles()
    {
        var definition = chunkData.Definition;

        // The maximum height computed here is not read anywhere else in this method.
        float maxHeight = -50;
        foreach (var item in definition.Tiles)
        {
            maxHeight = Mathf.Max(maxHeight, item.Height);
        }

        var parent = floorRoot.transform;

        // The template is inactive, so each clone also starts inactive and its FarmTileView does
        // not wake until it has been positioned and stored in floorTiles.
        var tilePrefab = new GameObject("Tile");
        tilePrefab.AddComponent<FarmTileView>();
        tilePrefab.SetActive(false);

        for (int x = 0; x < GameGlobals.ChunkSize.x; x++)
        {
            for (int y = 0; y < GameGlobals.ChunkSize.y; y++)
            {
                TileDefinition def;
                // Cells with no definition, or an invalid one, stay null in floorTiles.
                if (!definition.HasTile(new Int2(x, y), out def)) continue;
                if (!def.IsValid) continue;

                GameObject tileView = GameObject.Instantiate(tilePrefab, parent);
                // Tiles are two world units wide, so the centre of tile x is at 2x + 1; for
                // example tile (3, 0) sits at local x 7, z 1.
                tileView.transform.localPosition = new Vector3(x * 2 + 1, def.Height, y * 2 + 1);

                var farmTileView = tileView.GetComponent<FarmTileView>();
                floorTiles[x, y] = farmTileView;

                tileView.SetActive(true);
            }
        }

        GameObject.Destroy(tilePrefab);

        // merge 
        for (var i = 0; i < MergeGroupCount; i++)
        {
            // Every group is flagged so that the first merge, one frame later, combines the whole
            // chunk.
            pendingMerges[i] = true;
        }
        StartCoroutine(Coroutines.DelayOneFrame(() => MergeTiles(), true));

    }

    /// <summary>
    /// Called when a tile's floor changes; the tile's chunk coordinate selects its merge group.
    /// </summary>
    public void SetRequiresMerge(FarmTileView tileView)
    {
        Int2 tileId = tileView.Tile.ChunkTile;
        var group = GetMergeGroup(tileId);
        pendingMerges[group] = true;

        if (waitForMerge == null)
        {
            waitForMerge = Coroutines.DelayUntilEndOfFrame(() =>
            {
                MergeTiles();
                waitForMerge = null;
            });
            StartCoroutine(waitForMerge);
        }
    }

    /// <summary>
    /// Returns the row-major group index. For a chunk 8 tiles wide the group width is 4, so tile x
    /// = 5 gives xGroup 1 and, with one row of groups, index 1.
    /// </summary>
    private int GetMergeGroup(Int2 tile)
    {
        var yGroup = tile.y / MergeGroupSize.y;
        var xGroup = tile.x / MergeGroupSize.x;
        return yGroup * MergeGroups.x + xGroup;
    }

    public void MergeTiles()
    {
        for (var i = 0; i < MergeGroupCount; i++)
        {
            if (pendingMerges[i])
            {
                MergeTiles(i);
                pendingMerges[i] = false;
            }
        }
    }

    public void MergeTiles(int group)
    {
        tempList.Clear();

        // Inverse of GetMergeGroup: group 1 starts at (MergeGroupSize.x, 0) and covers
        // MergeGroupSize tiles.
        var start = new Int2(MergeGroupSize.x * (group % MergeGroups.x), MergeGroupSize.y * (group / MergeGroups.x));
        var end = start + MergeGroupSize;

        for (int x = start.x; x < end.x; x++)
        {
            for (int y = start.y; y < end.y; y++)
            {
                var view = floorTiles[x, y];
                if (view == null) continue;

                tempList.AddRange(view.FloorMeshes);
            }
        }

        var root = mergedRoots[group];

        // Meshes from the previous combine are destroyed explicitly, because destroying their
        // objects does not free the mesh assets.
        var filters = root.GetComponentsInChildren<MeshFilter>(true);
        foreach (var item in filters)
        {
            var mesh = item.sharedMesh;
            if (mesh != null) GameObject.Destroy(mesh);
        }

        // Destroy is deferred to the end of the frame, so children keep their indices while this
        // loop walks them.
        for (var i = 0; i < root.transform.childCount; i++)
        {
            Destroy(root.transform.GetChild(i).gameObject);
        }

        SceneUtils.CombineByMaterialAndLayer(tempList, root, 2048, lod: MergeLOD, inactive: false);
    }

    private void drawGrid()
    {
        Gizmos.color = new Color(.1f, .1f, .1f);
        // Interior grid lines only, starting at 1, drawn every two units just below the floor.
        for (var x = 1; x < GameGlobals.ChunkSize.x; x++)
        {
            var start = transform.position + new Vector3(2 * x, -0.02f, 0);
            Gizmos.DrawLine(start, start + new Vector3(0, 0, 2 * GameGlobals.ChunkSize.y));
        }

        for (var y = 1; y < GameGlobals.ChunkSize.y; y++)
        {
            var start = transform.position + new Vector3(0, -0.02f, 2 * y);
            Gizmos.DrawLine(start, start + new Vector3(2 * GameGlobals.ChunkSize.x, 0, 0));
        }
    }

    private void drawBounds()
    {
        Gizmos.color = Color.magenta;

        var x = GameGlobals.ChunkSize.x * 2;
        var y = GameGlobals.ChunkSize.y * 2;
        Vector3 a = transform.position;
        Vector3 b = a + new Vector3(x, 0, 0);
        Vector3 c = a + new Vector3(0, 0, y);
        Vector3 d = b + new Vector3(0, 0, y);

        Gizmos.DrawLine(a, b);
        Gizmos.DrawLine(a, c);
        Gizmos.DrawLine(c, d);
        Gizmos.DrawLine(d, b);
    }

    private void OnDrawGizmosSelected()
    {
        drawBounds();
    }

    /// <summary>
    /// Chunk bounds are drawn in edit and play mode, but the tile grid only in edit mode.
    /// </summary>
    private void OnDrawGizmos()
    {
        drawBounds();
        if (Application.isPlaying) return;
        drawGrid();
    }
}
