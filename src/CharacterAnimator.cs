/*
 * Maps a character's current work to one of the work animations and gives that animation's timing
 * from two parallel tables. The player overload reads the work state, taking the item from the
 * first tile when no item definition is set, and hands off to the farm or house overload; the
 * farmhand overload does the same from its single tile, never on a vehicle. Animator parameter
 * hashes are static, filled once by InitHashes, which Start and InitCycleOffset both call first.
 * Start gathers the body, props, vehicle, IK and event parts from the character's children for
 * subclasses to drive.
 */
using Logic.Farm;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// Base of the character animators: the animator parameter hashes, the parts of the character
/// they drive (body, props, vehicle, IK), the current gesture, and the table of work animations
/// with the time at which each one's work takes effect.
/// </summary>
public class CharacterAnimator : MonoBehaviour
{
    /// <summary>
    /// Each member's number indexes WorkTimes and AnimationTimes, so a new or moved member needs an
    /// entry at the same place in both arrays.
    /// </summary>
    public enum InteractionAnimation
    {
        None,
        Plow,
        Plant,
        Water,
        HarvestCrop,
        HarvestTree,
        HarvestFish,
        FeedAnimal,
        Build,
        BuySellResources,
        RefillGas,
        VehicleInteract,
        VehicleWater,
        Recipe_Cook,
        Recipe_Paint,
        Recipe_Song
    }

    // Seconds until the work takes effect, and the whole animation, per InteractionAnimation.
    private static readonly float[] WorkTimes = { 0.3f, 0.6f, 0.6f, 0.6f, 0.5f, 0.8f, 1f, 0.7f, 1.2f, 0.6f, 1f, 0.4f, 0.4f, 3f, 3f, 3f };
    private static readonly float[] AnimationTimes = { 0.5f, 1f, 1f, 1f, 0.9f, 1.3f, 1.6f, 1.2f, 2f, 1f, 1.6f, 0.7f, 0.7f, 3.5f, 3.5f, 3.5f };

    public static int SPEED_HASH;
    public static int STATE_HASH;
    public static int INTERACTION_HASH;
    public static int TRIGGER_HASH;
    public static int TURN_HASH;
    public static int VEHICLE_HASH;
    public static int LOOKAT_HASH;
    public static int BREATHING_HASH;
    private static int CYCLE_OFFSET_HASH;
    /// <summary>
    /// Guards InitHashes so the string hashing runs once per process, however many characters
    /// start.
    /// </summary>
    private static bool hashesInitialized;

    protected Animator animator;
    protected CharacterAnimatorEvents animEvents;
    protected ICharacterController controller;
    protected CharacterProps props;
    protected CharacterVehicle vehicle;
    protected FullBodyBipedIK ikScript;
    protected GrounderFBBIK grounderScript;
    /// <summary>The body object while it slides back to its place after a vehicle switch.</summary>
    protected GameObject body;

    protected ResourceEmoteDefinition currentGesture;
    protected float lastGestureChangeTime;
    protected float speed;
    protected float speedVel;
    protected float turn;
    protected float turnVel;

    public static void InitHashes()
    {
        if (hashesInitialized)
        {
            return;
        }
        hashesInitialized = true;

        SPEED_HASH = Animator.StringToHash("Speed");
        STATE_HASH = Animator.StringToHash("State");
        INTERACTION_HASH = Animator.StringToHash("Interaction");
        TRIGGER_HASH = Animator.StringToHash("Trigger");
        TURN_HASH = Animator.StringToHash("Turn");
        VEHICLE_HASH = Animator.StringToHash("Vehicle");
        LOOKAT_HASH = Animator.StringToHash("LookAt");
        BREATHING_HASH = Animator.StringToHash("Breathing");
        CYCLE_OFFSET_HASH = Animator.StringToHash("CycleOffset");
    }

    /// <summary>
    /// Starts the animator's cycles at a random point so that copies of one animation are out of
    /// step; returns that point (0 to 1).
    /// </summary>
    public static float InitCycleOffset(Animator animator)
    {
        InitHashes();
        // Unity's Random.value, from 0 to 1 inclusive, becomes the animator's CycleOffset
        // parameter.
        float offset = Random.value;
        animator.SetFloat(CYCLE_OFFSET_HASH, offset);
        return offset;
    }

    /// <summary>
    /// Returns when the work of the animation takes effect; animationDuration is its whole length.
    /// </summary>
    public static float GetInteractionTime(InteractionAnimation animation, out float animationDuration)
    {
        // Both tables are read at the animation's number: Build (8) does its work at 1.2 s of a 2
        // s animation, None (0) at 0.3 s of 0.5 s.
        animationDuration = AnimationTimes[(int)animation];
        return WorkTimes[(int)animation];
    }

    public static InteractionAnimation GetInteractionAnimation(PlayerScript player)
    {
        var work = player.WorkState;
        // Inside the house the item comes from the house definition, or else from the first house
        // tile's contents, and the vehicle flag plays no part.
        if (work.WorkSite == PlayerScript.WorkStateInfo.WorkSites.House)
        {
            var houseItem = work.WorkHouseItemDefinition;
            if (houseItem == null && work.HouseTiles.Count > 0 && work.HouseTiles[0].ContentsAny != null)
            {
                houseItem = work.HouseTiles[0].ContentsAny.Definition;
            }
            return GetInteractionAnimation(work.WorkType, houseItem);
        }

        var item = work.WorkItemDefinition;
        // With no item definition set, the first work tile's contents stand in; no tile or empty
        // contents leaves null, which is read below as a crop.
        if (item == null && work.WorkTiles.Count > 0 && work.WorkTiles[0].Contents != null)
        {
            item = work.WorkTiles[0].Contents.ShopItemDefinition;
        }
        return GetInteractionAnimation(work.WorkType, item, player.UsingVehicle);
    }

    public static InteractionAnimation GetInteractionAnimation(FarmhandScript farmhand)
    {
        var tile = farmhand.WorkTile;
        // A farmhand without a tile or tile contents passes null, and it is never on a vehicle.
        var item = tile != null && tile.Contents != null ? tile.Contents.ShopItemDefinition : null;
        return GetInteractionAnimation(farmhand.WorkType, item, false);
    }

    public static InteractionAnimation GetInteractionAnimation(WorkType workType, FarmItemDefinition item, bool usingVehicle)
    {
        // A null item counts as a crop: Place then plants and Harvest picks a crop.
        ShopItemType category = item != null ? item.Category : ShopItemType.Crop;
        switch (workType)
        {
            case WorkType.Plow:
                return usingVehicle ? InteractionAnimation.VehicleInteract : InteractionAnimation.Plow;
            case WorkType.Place:
                // Only crops, flowers and trees are planted (or worked from a vehicle); placing
                // anything else is building.
                if (category == ShopItemType.Crop || category == ShopItemType.Flower || category == ShopItemType.Tree)
                {
                    return usingVehicle ? InteractionAnimation.VehicleInteract : InteractionAnimation.Plant;
                }
                return InteractionAnimation.Build;
            case WorkType.Refill:
                // On Refill, an animal is fed, a building gets gas, and anything else is watered,
                // on foot or by vehicle.
                if (category == ShopItemType.Animal)
                {
                    return InteractionAnimation.FeedAnimal;
                }
                if (category == ShopItemType.Building)
                {
                    return InteractionAnimation.RefillGas;
                }
                return usingVehicle ? InteractionAnimation.VehicleWater : InteractionAnimation.Water;
            case WorkType.Harvest:
                // On a vehicle every harvest uses the vehicle animation before the category is
                // looked at.
                if (usingVehicle)
                {
                    return InteractionAnimation.VehicleInteract;
                }
                switch (category)
                {
                    case ShopItemType.Tree:
                        return InteractionAnimation.HarvestTree;
                    case ShopItemType.Pond:
                        return InteractionAnimation.HarvestFish;
                    case ShopItemType.Building:
                        return InteractionAnimation.BuySellResources;
                    default:
                        return InteractionAnimation.HarvestCrop;
                }
            case WorkType.Recipe:
                // Farm recipes always cook; painting and songs are chosen only by the house
                // overload.
                return InteractionAnimation.Recipe_Cook;
            default:
                return InteractionAnimation.Build;
        }
    }

    public static InteractionAnimation GetInteractionAnimation(WorkType workType, HouseItemDefinition item)
    {
        switch (workType)
        {
            case WorkType.Recipe:
                // A house item that is not a tool counts as food, so it cooks too.
                switch (item is HouseToolDefinition tool ? tool.ToolType : RecipeTypes.Food)
                {
                    case RecipeTypes.Paintings:
                        return InteractionAnimation.Recipe_Paint;
                    case RecipeTypes.Songs:
                        return InteractionAnimation.Recipe_Song;
                    default:
                        return InteractionAnimation.Recipe_Cook;
                }
            case WorkType.Harvest:
            case WorkType.Refill:
                // In the house, harvesting and refilling share the buy-and-sell animation.
                return InteractionAnimation.BuySellResources;
            default:
                return InteractionAnimation.Build;
        }
    }

    protected virtual void Start()
    {
        InitHashes();

        // Parts are looked up in the children because the body is a child object; props and
        // vehicle are found even while inactive.
        animator = GetComponentInChildren<Animator>();
        controller = GetComponent<ICharacterController>();
        props = GetComponentInChildren<CharacterProps>(true);
        vehicle = GetComponentInChildren<CharacterVehicle>(true);
        ikScript = GetComponentInChildren<FullBodyBipedIK>();
        grounderScript = GetComponentInChildren<GrounderFBBIK>();
        animEvents = GetComponentInChildren<CharacterAnimatorEvents>();
        // Adds an events receiver when the body has none, so animEvents is never null after Start.
        if (animEvents == null)
        {
            animEvents = gameObject.AddComponent<CharacterAnimatorEvents>();
        }
    }

    protected virtual void Update()
    {
    }

    public void SetCurrentGesture(ResourceEmoteDefinition gesture, BodyTypes bodyType)
    {
        currentGesture = gesture;
        // Time.time is scaled game time, so it stands still while the game is paused.
        lastGestureChangeTime = Time.time;
    }

    /// <summary>
    /// Drops the smoothing momentum, so a character that jumped (teleport, house) starts still.
    /// </summary>
    protected void clearDynamics()
    {
        speed = speedVel = 0f;
        turn = turnVel = 0f;
    }
}
