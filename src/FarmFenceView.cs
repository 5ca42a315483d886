/*
 * Shows one fence, lets the farm's AutoDisabler switch it on and off, and can keep a newly placed
 * jumpable fence passable until no player is touching it. Create instantiates the prefab, places
 * and orients it, then calls Init, which deactivates the object and registers it with the
 * AutoDisabler. SetEnabled is the only path that reactivates the fence. Each change of state
 * starts a wobble, and on activation it also starts the pending player check. OnDestroy
 * unregisters the fence at the position it was registered with.
 */
using System.Collections;
using System.Collections.Generic;
using Logic.Farm;
using Lorrevia.Utils;
using UnityEngine;

public class FarmFenceView : NightLightsView, AutoDisabler.IAutoDisable
{
    private FarmFence fence;
    private FarmChunkView chunkView;
    private Collider collider;

    /// <summary>
    /// Starts false, so a first SetEnabled(false) does nothing while the object is already inactive
    /// from Init.
    /// </summary>
    private bool targetEnabledValue;
    private IEnumerator wobbleCoroutine;
    /// <summary>
    /// Set for jumpable fences while players are present, and cleared only when the collision check
    /// finishes, so an interrupted check starts again on the next activation.
    /// </summary>
    private bool checkPlayersPending;
    private IEnumerator collisionCoroutine;

    public FarmFence Fence
    {
        get { return fence; }
    }

    public FarmChunkView ChunkView
    {
        get { return chunkView; }
    }

    protected override void Awake()
    {
        collider = GetComponentInChildren<Collider>();
        base.Awake();
    }

    public Collider Collider
    {
        get { return collider; }
    }

    public void Init(FarmChunkView view, FarmFence fence)
    {
        chunkView = view;
        this.fence = fence;

        gameObject.SetActive(false);

        // Because of the SetActive(false) above, the check is started once the fence is activated,
        // which AddItem does at once when the fence is in range.
        if (fence.Definition.AllowJump && StageScript.Instance.LocalPlayers.Count >= 1)
        {
            checkPlayersPending = true;
        }

        // Registered by current world position, which Create sets before calling Init; OnDestroy
        // unregisters by position, so the fence should not move in between.
        view.FarmDataView.AutoDisabler.AddItem(transform.position, this);
    }

    void AutoDisabler.IAutoDisable.SetEnabled(bool value)
    {
        if (targetEnabledValue != value)
        {
            targetEnabledValue = value;
            // Scale is reset so each wobble starts from full size even if a previous wobble was
            // interrupted.
            transform.localScale = Vector3.one;
            if (value)
            {
                gameObject.SetActive(value);
                if (checkPlayersPending)
                {
                    // Any running check is stopped first, so at most one check runs per fence.
                    if (collisionCoroutine != null) StopCoroutine(collisionCoroutine);
                    collisionCoroutine = CheckPlayersCollision();
                    StartCoroutine(collisionCoroutine);
                }
            }
            DoWobbles(value);
        }
    }

    protected void DoWobbles(bool value)
    {
        // Only one wobble runs at a time; a new state replaces the old animation.
        if (wobbleCoroutine != null) StopCoroutine(wobbleCoroutine);
        wobbleCoroutine = FarmTileContentsView.Wobble_Vertical(transform, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    protected override void OnDestroy()
    {
        if (chunkView != null)
        {
            chunkView.FarmDataView.AutoDisabler.RemoveItem(transform.position, this);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Turns off the fence colliders, waits 0.7 seconds, then checks every frame whether any player
    /// stands on either tile beside the fence or overlaps one of its colliders. Once no player
    /// does, the colliders are turned back on and the check ends for good.
    /// </summary>
    private IEnumerator CheckPlayersCollision()
    {
        var playersAmount = StageScript.Instance.LocalPlayers.Count;
        if (playersAmount == 0) yield break;

        FarmTileId tileId = fence.TileId;
        FarmTileId otherTileId = fence.OtherTileId;

        var fenceColliders = GetComponentsInChildren<Collider>();
        if (fenceColliders == null || fenceColliders.Length == 0) yield break;

        for (int i = 0; i < fenceColliders.Length; i++)
        {
            fenceColliders[i].enabled = false;
        }

        yield return new WaitForSeconds(0.7f);

        while (true)
        {
            bool playerOnFenceTile = false;
            for (int j = 0; j < playersAmount; j++)
            {
                LocalPlayerScript player = StageScript.Instance.LocalPlayers[j];
                SphereCollider playerCollider = player.GetComponent<SphereCollider>();

                var playerTileId = player.CurrentTileId;

                if (playerTileId == tileId || playerTileId == otherTileId)
                {
                    playerOnFenceTile = true;
                    break;
                }

                // Each fence collider is switched on only while it is tested with
                // ComputePenetration and is switched off again right after.
                playerCollider.enabled = true;
                for (int k = 0; k < fenceColliders.Length; k++)
                {
                    fenceColliders[k].enabled = true;
                    Vector3 direction;
                    float distance;

                    bool onFence = Physics.ComputePenetration(
                        playerCollider, player.transform.position,
                        player.transform.rotation, fenceColliders[k],
                        fenceColliders[k].transform.position,
                        fenceColliders[k].transform.rotation,
                        out direction, out distance
                        );
                    fenceColliders[k].enabled = false;

                    if (onFence)
                    {
                        playerOnFenceTile = true;
                        break;
                    }
                }
                // The player's sphere collider is left disabled after its test.
                playerCollider.enabled = false;

                if (playerOnFenceTile)
                {
                    break;
                }
            }

            if (!playerOnFenceTile)
            {
                for (int k = 0; k < fenceColliders.Length; k++)
                {
                    fenceColliders[k].enabled = true;
                }
                checkPlayersPending = false;
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Returns null when no prefab exists, or when the prefab has no FarmFenceView; in the second
    /// case the instantiated object stays in the scene.
    /// </summary>
    public static FarmFenceView Create(FarmChunkView chunk, FarmFence fence)
    {
        var resource = ShopManager.GetPrefab(fence.Definition);
        if (resource != null)
        {
            var prefab = GameObject.Instantiate(resource, chunk.FencesRoot.transform);

            Int2 tileId = fence.Tile;
            prefab.transform.position = fence.WorldPosition;
            // Horizontal fences keep the prefab's facing and other fences are turned 90 degrees
            // about the vertical axis.
            prefab.transform.localRotation = Quaternion.AngleAxis(fence.Orientation == FenceOrientation.Horizontal ? 0 : 90, Vector3.up);
            if (fence.Flip)
            {
                // A flipped fence is moved two units, one tile, back along its forward axis and
                // turned 180 degrees.
                prefab.transform.position -= prefab.transform.forward * 2;
                prefab.transform.localRotation *= Quaternion.AngleAxis(180, Vector3.up);
            }

            FarmFenceView switchView = prefab.GetComponent<FarmFenceView>();
            if (switchView != null)
            {
                switchView.Init(chunk, fence);
                fence.View = switchView;
            }
            else
            {
                Debug.LogWarning("No 'FarmFenceView' found in fence " + prefab.name);
            }

            return switchView;
        }

        return null;
    }
}
