/*
 * Spawns and animates the fish that belong to one pond tile. Start works out how many fish this
 * tile owns from the pond's tiles-per-fish ratio and instantiates the Animal prefab once per fish,
 * with a random rotation, position, scale and animation offset. It then starts one MoveAround
 * coroutine per fish. MoveAround alternates between FollowPath, which steers a fish tile by tile
 * toward a random target supplied by the PondView, and DoCircles, which swims to a random point on
 * the current tile. Both share the same smoothed turning, speed and bobbing logic. Pond events
 * re-place the fish when tiles are removed or the pond is replaced, and a harvest spawns an
 * effect.
 */
using Logic.Farm;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides functionality to control the population animals within a pond.
/// </summary>
internal class PondContentsView : FarmTileContentsView
{
    #region public fields
    /// <summary>
    /// Prefab cloned once per fish. Awake captures its local scale, and each fish's random scale is
    /// built on that.
    /// </summary>
    public GameObject Animal;

    public float WalkSpeed = 0.75f;

    /// <summary>
    /// Used as the local y when a fish is placed. During movement it is added to the tile's world
    /// height captured in Start.
    /// </summary>
    [Tooltip("Base Y position of the fish")]
    public float BasePosY = 0f;

    /// <summary>
    /// With the defaults, a fish bobs between 0.1 below and 0.1 above BasePosY plus the tile
    /// height.
    /// </summary>
    [Tooltip("Wavy Y movement while advancing")]
    public float OffsetY = 0.1f;

    [Tooltip("Frequence of the Y Offset wave movement")]
    public float OffsetYFrequency = 1.2f;

    /// <summary>
    /// Passed to Mathf.SmoothDampAngle as the smoothing time and the maximum turn rate in degrees
    /// per second.
    /// </summary>
    public float TurnLerp = 0.2f;
    public float TurnSpeed = 90f;

    /// <summary>
    /// Floor on the speed factor, so a fish facing away from its target still moves forward slowly
    /// instead of stopping or reversing.
    /// </summary>
    public float MinSpeedFactor = 0.2f;

    [Tooltip("Speed damping time (higher -> smoother)")]
    public float SpeedLerp = 0.2f;

    /// <summary>
    /// The delay between idle variations is drawn uniformly between these two values. If the
    /// maximum is zero, CheckIdleVariation never fires.
    /// </summary>
    [Header("Idle Variation Anim")]
    public float MinIdleVariationTime = 0f;
    public float MaxIdleVariationTime = 0f;

    #endregion

    #region private data
    private PondContents pond;
    private PondView pondView;

    /// <summary>
    /// Phase of the cosine bob. It is drawn once per view, so all fish of this tile bob in step.
    /// </summary>
    private float randomOffset;

    /// <summary>
    /// Per-fish state. The smoothing fields must persist across frames because SmoothDamp and
    /// SmoothDampAngle update them by reference.
    /// </summary>
    private class AnimalInstance
    {
        public GameObject animal;
        /// <summary>
        /// Keeping the enumerator lets OnEnable resume the same movement after a deactivation, and
        /// lets ResetFish stop it.
        /// </summary>
        public IEnumerator moveAroundCoroutine;
        public IEnumerator wobbleCoroutine;

        public Animator animator;
        public MilkVertexAnimation[] vertexAnimators;

        /// <summary>
        /// Time.time at which the next idle variation may fire.
        /// </summary>
        public float nextIdleVariation;

        public float speedFactor;
        public float speedLerp;

        public float angleLerp;

        /// <summary>
        /// Resting scale, reapplied on enable and before each wobble.
        /// </summary>
        public Vector3 scale;

        public AnimalInstance(GameObject animal, Vector3 scale)
        {
            this.animal = animal;
            this.scale = scale;
            moveAroundCoroutine = null;
            wobbleCoroutine = null;

            nextIdleVariation = 0f;
        }
    }

    private List<AnimalInstance> animals;
    /// <summary>
    /// World y of this view, read in Start. The bob height is added on top of it.
    /// </summary>
    private float tileHeight;

    /// <summary>
    /// Set only after Start has spawned the fish, so DoWobbles does nothing before then.
    /// </summary>
    private bool started = false;
    #endregion

    public PondContentsView()
        : base()
    {
        animals = new System.Collections.Generic.List<AnimalInstance>(2);
        transforms = new List<KeyValuePair<Transform, Vector3>>(2);
    }

    protected override void Awake()
    {
        base.Awake();

        // Captured here, before Start multiplies it by each fish's random factor.
        baseAnimalScale = Animal.transform.localScale;
    }

    protected void Start()
    {
        CharacterAnimator.InitHashes();

        this.randomOffset = GameMath.Random.NextFloat(OffsetYFrequency);
        this.tileHeight = this.transform.position.y;

        if (TileView != null)
        {
            // Refetches the pond view that Init already looked up, now that the tile view is known
            // to exist.
            this.pondView = TileView.ChunkView.FarmDataView.GetPondView(pond.Pond);
            float tilesPerFish = pond.Definition.TilesPerFish;
            if (QualitySettings.GetQualityLevel() == 0) // reduce animals on lowest quality
            {
                // Forcing at least one tile per fish caps this tile at one fish. With 0.5 tiles
                // per fish a tile could otherwise get two.
                tilesPerFish = System.Math.Max(1f, tilesPerFish);
            }

            // Fish are shared out by cumulative ceilings, so fractional ratios still add up across
            // the pond. For example, with 2.5 tiles per fish, tile 0 gives ceil(0.4)-ceil(0)=1,
            // tile 1 gives ceil(0.8)-ceil(0.4)=0, and tile 2 gives ceil(1.2)-ceil(0.8)=1.
            int firstIndex = Mathf.CeilToInt(pond.PondTileIndex / tilesPerFish);
            int lastIndex = Mathf.CeilToInt((pond.PondTileIndex + 1) / tilesPerFish);
            int count = lastIndex - firstIndex;

            for (int i = 0; i < count; i++)
            {
                GameObject animalObject = UnityEngine.Object.Instantiate(Animal, this.transform) as GameObject;
                animalObject.transform.rotation = Quaternion.AngleAxis(GameMath.RandomAngle() * Mathf.Rad2Deg, Vector3.up);

                float radius = 0.5f;
                // Random point within a radius of 0.5 around this view's origin.
                Vector3 pos = GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
                pos.y = BasePosY;
                animalObject.transform.localPosition = pos;

                // For example, a ScaleVariation of 0.1 gives a factor between 0.9 and 1.1.
                Vector3 animalScale = baseAnimalScale * GameMath.Random.NextFloat(1f - pond.Definition.ScaleVariation, 1f + pond.Definition.ScaleVariation);
                AnimalInstance animal = new AnimalInstance(animalObject, animalScale);
                animal.nextIdleVariation = Time.time + Mathf.Lerp(MinIdleVariationTime, MaxIdleVariationTime, UnityEngine.Random.value);

                // The same cycle offset is fed to every vertex animator of the fish. It comes from
                // the Animator only when the view is active; otherwise it stays a random value.
                float offset = UnityEngine.Random.value;
                animal.animator = animalObject.GetComponentInChildren<Animator>();
                if (animal.animator != null && base.gameObject.activeSelf)
                {
                    offset = CharacterAnimator.InitCycleOffset(animal.animator);
                }

                animal.vertexAnimators = animalObject.GetComponentsInChildren<MilkVertexAnimation>();
                if (animal.vertexAnimators != null && animal.vertexAnimators.Length > 0)
                {
                    foreach (MilkVertexAnimation vertexAnimator in animal.vertexAnimators)
                    {
                        vertexAnimator.SetAnimationOffset(offset);
                    }
                }

                animals.Add(animal);

                animal.moveAroundCoroutine = MoveAround(animal);

                // Each fish runs its own movement coroutine on this component.
                StartCoroutine(animal.moveAroundCoroutine);
            }

            this.started = true;
            // Wobble needs the spawned fish, which is why it runs only after started is set.
            DoWobbles(true);
        }
    }

    /// <summary>
    /// Moves every fish back to a random spot near the origin and replaces its movement coroutine.
    /// If the view is inactive, the new enumerator is only stored, and OnEnable starts it later.
    /// </summary>
    private void ResetFish()
    {
        foreach (AnimalInstance animal in animals)
        {
            float radius = 0.5f;
            Vector3 pos = GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
            pos.y = BasePosY;

            if (animal.animal == null)
            {
                Debug.LogError("Animal is null!");
                continue;
            }

            animal.animal.transform.localPosition = pos;

            // The old coroutine is stopped first, so two coroutines never drive the same fish.
            if (animal.moveAroundCoroutine != null)
            {
                base.StopCoroutine(animal.moveAroundCoroutine);
            }

            animal.moveAroundCoroutine = MoveAround(animal);

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(animal.moveAroundCoroutine);
                DoWobbles(true);
            }
        }
    }

    /// <summary>
    /// Resumes each fish's stored movement enumerator, restores its resting scale and restarts
    /// vertex animation 0. Before Start the list is empty, so this does nothing.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        foreach (AnimalInstance animal in animals)
        {
            animal.animal.transform.localScale = animal.scale;

            if (animal.moveAroundCoroutine != null)
            {
                StartCoroutine(animal.moveAroundCoroutine);
            }

            if (animal.vertexAnimators != null && animal.vertexAnimators.Length > 0)
            {
                foreach (MilkVertexAnimation vertexAnimator in animal.vertexAnimators)
                {
                    vertexAnimator.PlayAnimation(0);
                }
            }
        }
    }

    /// <summary>
    /// Restarts the shared wobble over all fish. Each fish's scale is reset first, so the wobble
    /// starts from its resting scale.
    /// </summary>
    protected override void DoWobbles(bool value)
    {
        if (!this.started)
        {
            return;
        }

        if (wobbleCoroutine != null)
        {
            StopCoroutine(wobbleCoroutine);
        }

        transforms.Clear();
        foreach (AnimalInstance animal in animals)
        {
            animal.animal.transform.localScale = animal.scale;
            transforms.Add(new KeyValuePair<Transform, Vector3>(animal.animal.transform, animal.scale));
        }
        wobbleCoroutine = FarmTileContentsView.Wobble(transforms, value, this.gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    /// <summary>
    /// Endless loop that picks one movement leg per iteration. A null pondView (cleared when the
    /// pond changes) is looked up again after waiting one frame.
    /// </summary>
    private IEnumerator MoveAround(AnimalInstance animal)
    {
        if (pondView == null)
        {
            yield return null;
            pondView = TileView.ChunkView.FarmDataView.GetPondView(pond.Pond);
        }

        FarmData farmData = TileView.ChunkView.FarmDataView.FarmData;

        while (true)
        {
            FarmTileId pos = FarmData.GetPosToTile(animal.animal.transform.position);

            // A single-tile pond, or a tile without valid paths, can only circle in place.
            if (pond.Pond.Tiles.Count > 1 && pondView.CellPathsValid(pos))
            {
                FarmTileId target = pondView.GetRandomPathTarget(pos);

                if (target != pos)
                {
                    yield return FollowPath(animal, target);
                }
                else
                {
                    yield return DoCircles(animal);
                }
            }
            else
            {
                yield return DoCircles(animal);
            }

            // Waits one frame between legs, so a leg that ends immediately cannot spin this loop
            // within a single frame.
            yield return null;
        }
    }

    /// <summary>
    /// Swims toward a random point within 0.5 of the current tile's position. It returns once the
    /// fish is within 0.2 of that point horizontally.
    /// </summary>
    private IEnumerator DoCircles(AnimalInstance animal)
    {
        Transform animalTransform = animal.animal.transform;
        FarmData farmData = TileView.ChunkView.FarmDataView.FarmData;

        FarmTileId pos = FarmData.GetPosToTile(animalTransform.position);
        float radius = 0.5f;
        Vector3 target = GameGlobals.GetTilePosition(pos, farmData.GetTileHeight(pos)) + GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
        Vector3 currentPos = animalTransform.position;

        //Stay around
        while (Vector2.Distance(GameMath._XZ(currentPos), GameMath._XZ(target)) > 0.2f)
        {
            //turn the animal towards the target
            Vector2 desiredMovement = GameMath._XZ(target - currentPos);
            // Each frame, the fish turns smoothly from its current heading toward the target and
            // moves along its new heading, not straight at the target, which gives curved paths.
            float desiredAngle = GameMath.VectorAngle(desiredMovement) * Mathf.Rad2Deg;

            Vector2 currentMovement = GameMath._XZ(animalTransform.forward);
            float currentAngle = GameMath.VectorAngle(currentMovement) * Mathf.Rad2Deg;

            currentAngle = Mathf.SmoothDampAngle(currentAngle, desiredAngle, ref animal.angleLerp, TurnLerp, TurnSpeed, Time.deltaTime);

            currentMovement = GameMath.VectorFromAngle(currentAngle * Mathf.Deg2Rad);
            animalTransform.rotation = Quaternion.LookRotation(GameMath._X0Y(currentMovement), Vector3.up);

            // Speed depends on how well the heading matches the target direction. For example, a
            // dot product of 0.5 gives 0.25, while -0.5 gives -0.25, which is clamped up to
            // MinSpeedFactor (0.2 by default).
            float speedFactor = Vector2.Dot(desiredMovement.normalized, currentMovement);
            float speedFactorSqr = Mathf.Max(MinSpeedFactor, speedFactor * speedFactor * Mathf.Sign(speedFactor));
            animal.speedFactor = Mathf.SmoothDamp(animal.speedFactor, speedFactorSqr, ref animal.speedLerp, SpeedLerp);

            CheckIdleVariation(animal);

            //move closer to target
            currentPos = currentPos + GameMath._X0Y(currentMovement) * WalkSpeed * animal.speedFactor * Time.deltaTime;
            // Height comes from the bob formula, not from the movement, so the fish stays level
            // with the tile plus its wave.
            currentPos.y = BasePosY + tileHeight + Mathf.Cos(Time.time * OffsetYFrequency + randomOffset) * OffsetY;
            animalTransform.position = currentPos;

            yield return null;

            // Re-reads the transform after the frame, so the next step starts from where the fish
            // actually is.
            currentPos = animalTransform.position;
        }
    }

    void CheckIdleVariation(AnimalInstance animal)
    {
        if (MaxIdleVariationTime > 0f && animal.nextIdleVariation < Time.time)
        {
            animal.nextIdleVariation = Time.time + Mathf.Lerp(MinIdleVariationTime, MaxIdleVariationTime, UnityEngine.Random.value);

            if (animal.animator != null)
            {
                animal.animator.SetTrigger(CharacterAnimator.TRIGGER_HASH);
            }

            if (animal.vertexAnimators != null)
            {
                foreach (MilkVertexAnimation vertexAnimator in animal.vertexAnimators)
                {
                    vertexAnimator.PlayAnimation(1);
                }
            }
        }
    }

    /// <summary>
    /// Steers the fish waypoint by waypoint along the PondView path until it reaches targetTile.
    /// Each waypoint is a random point within 0.5 of the next tile. It stops early if paths for the
    /// current tile become invalid; MoveAround then picks a new leg.
    /// </summary>
    private IEnumerator FollowPath(AnimalInstance animal, FarmTileId targetTile)
    {
        Transform animalTransform = animal.animal.transform;
        FarmData farmData = TileView.ChunkView.FarmDataView.FarmData;
        FarmTileId currentTile = FarmData.GetPosToTile(animalTransform.position);

        //move along path
        while (currentTile != targetTile)
        {
            if (!pondView.CellPathsValid(currentTile))
            {
                yield break;
            }

            FarmTileId nextTile = pondView.GetNextTileInPath(currentTile, targetTile);
            float radius = 0.5f;
            Vector3 nextTilePos = GameGlobals.GetTilePosition(nextTile, farmData.GetTileHeight(nextTile)) + GameMath._X0Y(GameMath.VectorFromAngle(GameMath.RandomAngle(), radius * GameMath.Random.NextFloat()));
            Vector3 currentPos = animalTransform.position;

            Vector2 desiredMovementTile = new Vector2(nextTilePos.x - currentPos.x, nextTilePos.z - currentPos.z);

            //move closer to target tile
            while (desiredMovementTile.sqrMagnitude > 0.04f)
            {
                if (!pondView.CellPathsValid(currentTile))
                {
                    yield break;
                }

                //turn the animal towards the target
                float desiredAngle = GameMath.VectorAngle(ref desiredMovementTile) * Mathf.Rad2Deg;

                float currentAngle = GameMath.VectorAngle(GameMath._XZ(animalTransform.forward)) * Mathf.Rad2Deg;
                currentAngle = Mathf.SmoothDampAngle(currentAngle, desiredAngle, ref animal.angleLerp, TurnLerp, TurnSpeed, Time.deltaTime);

                Vector2 currentMovement = GameMath.VectorFromAngle(currentAngle * Mathf.Deg2Rad);
                animalTransform.rotation = Quaternion.LookRotation(GameMath._X0Y(currentMovement), Vector3.up);

                float speedFactor = Vector2.Dot(desiredMovementTile.normalized, currentMovement);
                float speedFactorSqr = Mathf.Max(MinSpeedFactor, speedFactor * speedFactor * Math.Sign(speedFactor));
                animal.speedFactor = Mathf.SmoothDamp(animal.speedFactor, speedFactorSqr, ref animal.speedLerp, SpeedLerp);

                CheckIdleVariation(animal);

                //move closer to next tile
                currentPos = currentPos + GameMath._X0Y(currentMovement) * WalkSpeed * animal.speedFactor * Time.deltaTime;
                currentPos.y = BasePosY + tileHeight + Mathf.Cos(Time.time * OffsetYFrequency + randomOffset) * OffsetY;
                animalTransform.position = currentPos;

                yield return null;

                currentPos = animalTransform.position;
                desiredMovementTile = new Vector2(nextTilePos.x - currentPos.x, nextTilePos.z - currentPos.z);
            }

            // The tile is recomputed only after a waypoint is reached. This is what moves the
            // outer loop forward toward targetTile.
            currentTile = FarmData.GetPosToTile(animalTransform.position);
        }
    }

    /// <summary>
    /// Subscribes before base.Init, so pond replacement is tracked from the start. Harvest and
    /// update events are bound to the current Pond and moved along when it changes.
    /// </summary>
    public override void Init(FarmTileView tileView, FarmTileContents content)
    {
        this.pond = content as PondContents;
        this.pondView = tileView.ChunkView.FarmDataView.GetPondView(this.pond.Pond);

        this.pond.OnPondChanged += Pond_OnPondChanged;

        base.Init(tileView, content);

        pond.Pond.OnHarvest += Pond_OnHarvest;
        pond.Pond.OnUpdated += Pond_OnUpdated;
    }

    /// <summary>
    /// Moves the harvest and update subscriptions to the new pond, then forces each fish's movement
    /// to look up the pond view again.
    /// </summary>
    private void Pond_OnPondChanged(Pond previousPond, Pond newPond)
    {
        previousPond.OnHarvest -= Pond_OnHarvest;
        previousPond.OnUpdated -= Pond_OnUpdated;

        newPond.OnHarvest += Pond_OnHarvest;
        newPond.OnUpdated += Pond_OnUpdated;

        //fish can be reused
        this.pondView = null;

        ResetFish();
    }

    /// <summary>
    /// Unsubscribes from the current Pond, which holds the subscriptions after any pond change.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (pond != null)
        {
            pond.OnPondChanged -= Pond_OnPondChanged;
            pond.Pond.OnHarvest -= Pond_OnHarvest;
            pond.Pond.OnUpdated -= Pond_OnUpdated;
        }
    }

    /// <summary>
    /// Only tile removal re-places the fish, since paths could then lead onto tiles that are gone.
    /// </summary>
    private void Pond_OnUpdated(bool removedTiles)
    {
        if (removedTiles)
        {
            ResetFish();
        }
    }

    private void Pond_OnHarvest(PlayerScript player, bool isSuperHarvest)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (player == null)
        {
            return;
        }

        // The effect appears only when the harvesting player stands on this tile.
        FarmTileId playerPos = FarmData.GetPosToTile(player.transform.position);

        if (this.TileView.Tile.TileId == playerPos)
        {
            //spawn fx if the player is near us
            FarmTileContentsView.InstantiateHarvestFX(this.pond.ShopItemDefinition, this.transform, isSuperHarvest);
        }
    }
}
