/*
 * Displays one piece of placed house furniture and keeps it in sync with its model. The static
 * Create looks up the prefab for the furniture's definition and spawns it under the house's
 * furniture root at the model's position and rotation, then calls Init. Init stores the model and
 * house view, subscribes to the model's OnMoved event, starts a wobble, and starts a coroutine
 * that holds the colliders off while a local player overlaps the piece. Building_OnMoved repeats
 * the reposition, wobble and collider check after each move, and OnDestroy unsubscribes. The
 * subclasses shown override Init, Building_OnMoved and OnDestroy and call the base versions.
 */
using Logic.Farm.House.Furniture;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class BaseFurnitureView : MonoBehaviour
{
    #region Exposed Variables

    /// <summary>
    /// When true, Init (given a house view) and every active move start the wobble coroutine.
    /// </summary>
    [Header("Base Building Properties")]
    public bool Wobble = true;

    /// <summary>
    /// When true, placing or moving the piece turns its colliders off until no local player stands
    /// in its area or touches it.
    /// </summary>
    public bool DisableCollisionOnPlacement = true;
    #endregion

    #region Public Properties

    public BaseFurniture BaseFurniture { get => baseFurniture;}

    public HouseDataView HouseDataView { get => houseDataView;}
    #endregion

    #region Private variables

    private BaseFurniture baseFurniture;

    private HouseDataView houseDataView;

    /// <summary>
    /// Handle to the running wobble, kept so that a new wobble stops the old one and two never
    /// drive the transform at once.
    /// </summary>
    private IEnumerator wobbleCoroutine;
    /// <summary>
    /// Scale captured from the prefab in Awake; OnEnable puts it back so that re-enabling undoes
    /// any scale the wobble left behind.
    /// </summary>
    private Vector3 baseScale;
    #endregion



    #region Unity Methods

    protected virtual void Awake()
    {
        baseScale = this.transform.localScale;
    }


    private void OnEnable()
    {
        this.transform.localScale = baseScale;
    }


    #endregion

    #region Public Methods
    /// <summary>
    /// A null building skips the OnMoved subscription and the collision check, and a null
    /// farmDataView skips the scale reset and the wobble. Building_OnMoved depends on
    /// houseDataView, which is stored here.
    /// </summary>
    public virtual void Init(HouseDataView farmDataView, BaseFurniture building)
    {
        baseFurniture = building;
        houseDataView = farmDataView;

        if (building != null)
        {
            building.OnMoved += Building_OnMoved;
        }

        if (farmDataView != null)
        {
            transform.localScale = Vector3.one;
        
            if (Wobble)
            {
                DoWobbles(true);
            }
        }

        // StartCoroutine cannot start a coroutine on an inactive GameObject, so inactive pieces
        // skip the check.
        if (DisableCollisionOnPlacement && building != null && StageScript.Instance.LocalPlayers.Count>=1 && gameObject.activeInHierarchy)
        {
            StartCoroutine(CheckPlayersCollision());
        }
    }

    /// <summary>
    /// Stops any running wobble before it starts the new one, so only one wobble runs at a time.
    /// </summary>
    protected void DoWobbles(bool value)
    {
        if (wobbleCoroutine != null)
        {
            StopCoroutine(wobbleCoroutine);
        }

        wobbleCoroutine = FarmTileContentsView.Wobble(transform, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    protected virtual void OnDestroy()
    {
        if (baseFurniture != null)
        {
            baseFurniture.OnMoved -= Building_OnMoved;
        }
    }

    /// <summary>
    /// Rotation counts quarter turns and is negated around Y. For example, Rotation 1 gives -90
    /// degrees and Rotation 2 gives -180.
    /// </summary>
    protected virtual void Building_OnMoved(BaseFurniture building)
    {
        transform.position = baseFurniture.WorldPosition(houseDataView.HouseSlot);
        transform.localRotation = Quaternion.AngleAxis(-baseFurniture.Rotation * 90, Vector3.up);

        // An inactive piece only updates its position and rotation, because coroutines can't start
        // on it.
        if(gameObject.activeInHierarchy)
        {
            transform.localScale = Vector3.one;
        
            if (Wobble)
            {
                if (wobbleCoroutine != null)
                {
                    StopCoroutine(wobbleCoroutine);
                }

                wobbleCoroutine = FarmTileContentsView.Wobble(transform, true, gameObject);
                StartCoroutine(wobbleCoroutine);
            }

            if (DisableCollisionOnPlacement && StageScript.Instance.LocalPlayers.Count >= 1 && gameObject.activeInHierarchy)
            {
                StartCoroutine(CheckPlayersCollision());
            }
        }
    }

    /// <summary>
    /// Hashes are initialised before the loop gives each child Animator its own cycle offset.
    /// </summary>
    protected virtual void Start()
    {
        Animator[] animators = GetComponentsInChildren<Animator>();
        CharacterAnimator.InitHashes();
        foreach (Animator a in animators)
        {
            CharacterAnimator.InitCycleOffset(a);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Reads the player count once, switches off every child collider, and waits 0.7 seconds. It
    /// then retests every frame: a player counts as colliding if its current house tile is inside
    /// the piece's area or if its sphere collider penetrates any of the piece's colliders. Once no
    /// player collides, it turns all colliders back on and ends.
    /// </summary>
    IEnumerator CheckPlayersCollision()
    {
        int playerCount = StageScript.Instance.LocalPlayers.Count;
        if (playerCount == 0) yield break;

        Collider[] colliders = GetComponentsInChildren<Collider>();
        if (colliders == null || colliders.Length == 0) yield break;

        /// disable colliders until no player overlaps them
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }

        /// yield wait for a little to wait for any animation and for the furniture to be properly positioned.
        yield return new WaitForSeconds(0.7f);

        /// allow multiple check in case the player
        while(true)
        {
            bool playerCollides = false;

            for (int i = 0; i < playerCount; ++i)
            {
                LocalPlayerScript player = StageScript.Instance.LocalPlayers[i];

                SphereCollider playerCollider = player.GetComponent<SphereCollider>();

                if (baseFurniture.InsideArea(player.CurrentHouseTileId))
                {
                    playerCollides = true;
                }
                else
                {
                    // Both colliders are switched on only for the penetration test. Afterwards the
                    // player's sphere collider is left disabled and the piece's collider is turned
                    // off again until the final pass.
                    playerCollider.enabled = true;
                    for (int c = 0; c < colliders.Length; c++)
                    {
                        colliders[c].enabled = true;

                        Vector3 dir;
                        float dist;
                        bool overlapped = Physics.ComputePenetration(playerCollider, player.transform.position, player.transform.rotation,
                                        colliders[c], colliders[c].transform.position, colliders[c].transform.rotation,
                                        out dir, out dist);

                        colliders[c].enabled = false;

                        if (overlapped)
                        {
                            playerCollides = true;
                            break;
                        }
                    }
                    playerCollider.enabled = false;
                }
                if (playerCollides) break;
            }

            /// if it collides with any player, wait until next iteration
            if (playerCollides)
            {
                // At least one player still overlaps, so it waits one frame and runs the whole
                // check again.
                yield return null;
                continue;
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = true;
            }

            break;
        }
    }


    #endregion

    #region Static Methods

    /// <summary>
    /// Returns null, with no view, when the definition has no prefab or when the spawned prefab has
    /// no BaseFurnitureView (a warning is logged in that case). Position and rotation are set
    /// before Init, so the wobble and the collision check start from the final pose.
    /// </summary>
    public static BaseFurnitureView Create(HouseDataView data, BaseFurniture building)
    {
        GameObject prefab = ShopManager.GetPrefab(building.Definition);

        if(prefab != null)
        {
            GameObject instance = Instantiate(prefab, data.FurnitureRoot.transform);

            instance.transform.position = building.WorldPosition(data.HouseSlot);
            instance.transform.localRotation = Quaternion.AngleAxis(-building.Rotation * 90, Vector3.up);

            BaseFurnitureView farmTileContentView = instance.GetComponent<BaseFurnitureView>();

            if(farmTileContentView == null)
            {
                Debug.LogWarning("No 'BaseFurnitureView' found in item " + building.Id + " " + instance.name);
                return null;
            }

            farmTileContentView.Init(data, building);

            return farmTileContentView;
        }

        return null;
    }

    #endregion
}
