/*
 * Drives the visuals of one tree tile. Init randomizes the tree's rotation, offset and scale,
 * subscribes to its harvest and state events, and disables its colliders while a local player
 * stands on its tile. A coroutine started in Start runs once per second and maps the time until
 * the next fruit to the alpha of the renderer's albedo color through a property block. The alpha
 * is set to full when the tree is ready to gather. Both coroutines are kept as enumerators, so
 * OnEnable can resume them after a deactivation.
 */
using Logic.Farm;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// View/controller for trees. Provides visuals & effects.
/// </summary>
internal class TreeView : FarmTileContentsView
{
    #region public fields
    /// <summary>
    /// Scales the random planar offset from the tile center. At 1 the offset reaches up to 0.2
    /// times the random circle point.
    /// </summary>
    [Range(0f, 1f)]
    public float PositionVariation = 1f;
    #endregion

    #region private data
    private FarmTree tree;

    /// <summary>
    /// Stored so a new check can stop the previous one, and so OnEnable can resume it.
    /// </summary>
    private IEnumerator playerCollisionCoroutine;

    // visual growth controller
    private const float growth_time = 8 * 60f;

    /// <summary>
    /// One block is reused for every color update, which avoids allocating on each call.
    /// </summary>
    private MaterialPropertyBlock treePropertyBlock;
    private MeshRenderer treeRenderer;
    private IEnumerator updateCoroutine;
    #endregion

    protected override void Awake()
    {
        base.Awake();

        treePropertyBlock = new MaterialPropertyBlock();
    }

    /// <summary>
    /// Runs only if Init has already assigned the tree.
    /// </summary>
    protected void Start()
    {
        if (this.tree != null)
        {
            updateCoroutine = updateTree();
            StartCoroutine(updateCoroutine);
        }
    }

    /// <summary>
    /// A shared size in the range 0.95 to 1.15, multiplied per axis by 0.95 to 1.05. For example,
    /// 1.1 times 1.02 gives an x scale of 1.122.
    /// </summary>
    public static Vector3 GetRandomTreeScale()
    {
        float scaleSize = GameMath.Random.NextFloat(0.95f, 1.15f);
        return new Vector3(scaleSize * GameMath.Random.NextFloat(0.95f, 1.05f), scaleSize * GameMath.Random.NextFloat(0.95f, 1.05f), scaleSize * GameMath.Random.NextFloat(0.95f, 1.05f));
    }

    public override void Init(FarmTileView tileView, FarmTileContents content)
    {
        this.tree = content as FarmTree;

        this.gameObject.transform.localRotation = Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);

        this.gameObject.transform.localPosition = GameMath._X0Y(GameMath.RandomPointInCircle() * 2f * 0.1f * PositionVariation);

        float scaleSize = GameMath.Random.NextFloat(0.95f, 1.15f);
        // Stored as baseScale for the base class.
        baseScale = this.gameObject.transform.localScale = GetRandomTreeScale();

        base.Init(tileView, content);

        this.tree.OnHarvest += Tree_OnHarvest;
        this.tree.OnStateChange += Tree_OnStateChange;

        // cache components
        treeRenderer = this.GetComponentInChildren<MeshRenderer>();
        // Applies the current state's visual immediately, without waiting for the growth
        // coroutine's first tick.
        Tree_OnStateChange(this.tree.State);

        CheckPlayerCollision();
    }

    /// <summary>
    /// Unity cannot start coroutines on an inactive object, so the check starts only when the
    /// object is active and at least one local player exists.
    /// </summary>
    protected void CheckPlayerCollision()
    {
        // stop any previous coroutine first
        if (playerCollisionCoroutine != null)
        {
            StopCoroutine(playerCollisionCoroutine);
        }

        if (StageScript.Instance.LocalPlayers.Count >= 1 && gameObject.activeInHierarchy)
        {
            playerCollisionCoroutine = this.CheckPlayersCollision(gameObject);
            StartCoroutine(playerCollisionCoroutine);
        }
    }

    /// <summary>
    /// Disables every child collider, waits 0.7 seconds, and then polls every 0.25 seconds until no
    /// local player stands on the tree's tile. After that it re-enables the colliders. The player
    /// count is read once at the start.
    /// </summary>
    protected IEnumerator CheckPlayersCollision(GameObject gameObject)
    {
        // Disable colliders
        int playerCount = StageScript.Instance.LocalPlayers.Count;
        if (playerCount == 0)
        {
            yield break;
        }

        Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
        if (colliders == null || colliders.Length == 0)
        {
            yield break;
        }

        for (int colliderIx = 0; colliderIx < colliders.Length; colliderIx++)
        {
            Collider collider = colliders[colliderIx];
            collider.enabled = false;
        }

        // Active colliders after some time
        yield return new WaitForSeconds(0.7f);
        while (true)
        {
            bool collided = false;
            for (int playerIx = 0; playerIx < playerCount; playerIx++)
            {
                LocalPlayerScript player = StageScript.Instance.LocalPlayers[playerIx];
                SphereCollider playerCollider = player.GetComponent<SphereCollider>();
                if (player.CurrentTileId == this.tree.Tile.TileId)
                {
                    collided = true;
                    break;
                }
                else
                {
                    collided = false;
                }
            }

            if (!collided)
            {
                break;
            }

            yield return new WaitForSeconds(0.25f);
        }

        for (int colliderIx = 0; colliderIx < colliders.Length; colliderIx++)
        {
            Collider collider = colliders[colliderIx];
            collider.enabled = true;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (tree != null)
        {
            this.tree.OnHarvest -= Tree_OnHarvest;
            this.tree.OnStateChange -= Tree_OnStateChange;
            this.tree = null;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (updateCoroutine != null)
        {
            StartCoroutine(updateCoroutine);
        }

        // Resumes a collision check that deactivation interrupted, so the colliders are turned back on.
        if (playerCollisionCoroutine != null)
        {
            StartCoroutine(playerCollisionCoroutine);
        }
    }

    /// <summary>
    /// Once per second, progress is recomputed as 1 minus TimeUntilNextFruit divided by 480,
    /// clamped to the range 0 to 1. For example, 120 gives 0.75, and 480 or more gives 0.
    /// </summary>
    protected IEnumerator updateTree()
    {
        float progress = 0f;
        while (true)
        {
            // Update growth progress
            if (tree.State == FarmTree.TreeState.ReadyToGather)
            {
                progress = 1f;
            }
            else
            {
                progress = Mathf.Clamp01(1f - ((tree.TimeUntilNextFruit / growth_time)));
            }

            updateVisualGrowth(progress);

            yield return wait;
        }
    }

    /// <summary>
    /// Shared by all trees, since the same WaitForSeconds can be yielded repeatedly.
    /// </summary>
    private static WaitForSeconds wait = new WaitForSeconds(1f);
    /// <summary>
    /// Reads the renderer's current block first, so other properties already set on it are kept.
    /// </summary>
    private void updateVisualGrowth(float progress)
    {
        // only update color
        treeRenderer.GetPropertyBlock(treePropertyBlock);
        treePropertyBlock.SetColor(FarmCropView.AlbedoHash, new Color(1f, 1f, 1f, progress));
        treeRenderer.SetPropertyBlock(treePropertyBlock);
    }

    /// <summary>
    /// Sets full growth when the tree becomes ready and zero otherwise. While not ready, the
    /// coroutine's next tick replaces the zero with the timer-based value.
    /// </summary>
    private void Tree_OnStateChange(FarmTree.TreeState state)
    {
        // if ready, set to full visual growth, otherwise zero.
        updateVisualGrowth(state == FarmTree.TreeState.ReadyToGather ? 1 : 0);
    }

    private void Tree_OnHarvest(bool isSuperHarvest)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        FarmTileContentsView.InstantiateHarvestFX(this.tree.Definition, this.transform, isSuperHarvest);
    }
}
