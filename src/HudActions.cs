/*
 * Keeps the on-screen action hints in step with the local player: a main panel whose icon shows
 * what the player can do right now, and secondary panels for cancel, recycle, move, rotate, shop
 * and vehicle that are shown or hidden for that action. Awake finds the panels by child name
 * suffix, and SetPlayer points each panel's button glyph at the controller or the keyboard and
 * mouse binding. Start subscribes to player events, and their handlers only play sounds and panel
 * animations. Update polls the player and refreshes the icon and panel visibility when the action
 * or tile changes, or a quarter second has passed. It then rebuilds the grid layout and sizes it
 * to the number of visible panels.
 */
using System.Collections.Generic;
using Lorrevia;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class HudActions : HudOwner
{
	public SpriteAtlas ActionsAtlas;

    /// <summary>
    /// Each tag is matched against the end of a child object's name when Awake looks the panels up,
    /// so renaming a panel in the hierarchy means changing its tag here too.
    /// </summary>
    [Header("Main Action")]
    public string MainActionPanelTag = "Main";

    [Header("Secondary Actions")]
    public string CancelPanelTag = "Cancel";
    public string RecyclePanelTag = "Recycle";
    public string MovePanelTag = "Move";
    public string RotatePanelTag = "Rotate";
    public string ShopPanelTag = "Shop";
    public string VehiclePanelTag = "Vehicle";

    /// <summary>
    /// ActionSfx and ActionDeniedSfx are checked for null before they play, so either may be left
    /// unassigned.
    /// </summary>
    [Header("Sound Effects")]
    public ClipGroup PlacementStartSfx;
    public ClipGroup PlacementEndSfx;
    public ClipGroup ActionSfx;
    public ClipGroup ActionDeniedSfx;


    RectTransform mainActionPanel;
    RectTransform cancelPanel;
    RectTransform removePanel;
    RectTransform movePanel;
    RectTransform rotatePanel;
    RectTransform shopPanel;
    RectTransform vehiclePanel;
    GridLayoutGroup layout;
    Image mainIcon;

    /// <summary>
    /// Time.time of the last refresh in Update, used to force a refresh at least every 0.25 seconds
    /// even when the action and tile stay the same.
    /// </summary>
    float lastUpdate;

    /// <summary>
    /// Starting at PlayerAvailableAction.Count makes the first comparison in Update differ from
    /// every other action value, so the first frame with a player refreshes the panels.
    /// </summary>
    PlayerAvailableAction lastAction = PlayerAvailableAction.Count;
    FarmTileId lastTileId = default;

	/// <summary>
	/// Cache of sprites taken from ActionsAtlas, keyed by sprite name; 10 is only the starting
	/// capacity.
	/// </summary>
	Dictionary<string, Sprite> spriteAtlas = new Dictionary<string, Sprite>(10);

	/// <summary>
	/// Asks the atlas only the first time a name is requested. The result is stored even when the
	/// atlas returns null, so a missing name is looked up once and afterwards null comes from the
	/// cache.
	/// </summary>
	Sprite GetSpriteAtlas(string name)
	{
		Sprite res;
		if (!spriteAtlas.TryGetValue(name, out res))
		{
			res = ActionsAtlas.GetSprite(name);
			spriteAtlas[name] = res;
		}

		return res;
	}

	void Awake()
    {
        mainActionPanel = gameObject.GetComponentInChildWithSuffix<RectTransform>(MainActionPanelTag, false);
        // The icon is searched only under the main panel, so Image children of other panels whose
        // names end in "Icon" are not picked up.
        mainIcon = mainActionPanel.gameObject.GetComponentInChildWithSuffix<Image>("Icon", false);
        cancelPanel = gameObject.GetComponentInChildWithSuffix<RectTransform>(CancelPanelTag, false);
        removePanel = gameObject.GetComponentInChildWithSuffix<RectTransform>(RecyclePanelTag, false);
        movePanel = gameObject.GetComponentInChildWithSuffix<RectTransform>(MovePanelTag, false);
        rotatePanel = gameObject.GetComponentInChildWithSuffix<RectTransform>(RotatePanelTag, false);
        shopPanel = gameObject.GetComponentInChildWithSuffix<RectTransform>(ShopPanelTag, false);
        vehiclePanel = gameObject.GetComponentInChildWithSuffix<RectTransform>(VehiclePanelTag, false);
        // The layout is the GridLayoutGroup on the cancel panel or its nearest ancestor. Update
        // counts that group's active children to set its constraint.
        layout = cancelPanel.GetComponentInParent<GridLayoutGroup>();
    }

    protected override void Start()
    {
		base.Start();

        // Panel visibility does not depend on these events; Update polls for it, and these
        // handlers only add sounds and animations.
        player.OnVehicleStateChanged += LocalPlayer_OnVehicleStateChanged;
        player.OnStartWork += LocalPlayer_OnStartWork;
        player.OnFailedAction += LocalPlayer_OnFailedAction;
        player.OnControlStateChanged += LocalPlayer_OnControlStateChanged;
        player.OnAddMovingItem += LocalPlayer_OnAddMovingItem;
    }

    /// <summary>
    /// Inserts the action name into the format string to build the localized sprite id. For
    /// example, the controller format with InputActions.Cancel gives "{ActionCancel_Controller}",
    /// because doubled braces in a format string come out as single literal braces. Inactive
    /// children are included in the search, so hidden panels still get their glyph.
    /// </summary>
    private void SetIconId(RectTransform panel, CharacterInput.InputActions inputAction, string formatString)
    {
        panel.GetComponentInChildren<UILocalizeSprite>(true).SetId(string.Format(formatString, inputAction.ToString()));
    }

    public override void SetPlayer(LocalPlayerScript player)
    {
        base.SetPlayer(player);

        if (player != null)
        {
            // Glyph ids are set only when the selection has a gamepad index; without one every
            // panel keeps its current sprite id.
            if (player.PlayerSelection.GamepadIndex.HasValue)
            {
                GamepadIndex gamepadIndex = player.PlayerSelection.GamepadIndex.Value;
                // A non-negative gamepad index selects the controller glyph set, and a negative
                // one the keyboard and mouse set.
                string formatString = gamepadIndex >= 0 ? "{{Action{0}_Controller}}" : "{{Action{0}_KBMouse}}";
                SetIconId(mainActionPanel, CharacterInput.InputActions.Interact, formatString);
                SetIconId(cancelPanel, CharacterInput.InputActions.Cancel, formatString);
                SetIconId(removePanel, CharacterInput.InputActions.Recycle, formatString);
                SetIconId(movePanel, CharacterInput.InputActions.MoveContent, formatString);
                SetIconId(rotatePanel, CharacterInput.InputActions.MoveContent, formatString);
                SetIconId(shopPanel, CharacterInput.InputActions.Shop, formatString);
                SetIconId(vehiclePanel, CharacterInput.InputActions.Vehicle, formatString);
            }
        }
    }

    void LocalPlayer_OnAddMovingItem()
    {
        // Because of the count check, adding the first item to the move selection plays nothing;
        // only the second and later additions play the action sound.
        if (player.MoveItems.Count > 1 && ActionSfx != null)
        {
            AudioUtils.PlaySound(ActionSfx, 0.5f);
        }
    }

    void LocalPlayer_OnFailedAction(FailedActionReason reason)
    {
        // A failure with reason NotReady is silent; every other reason plays the denied sound when
        // one is assigned.
        if (ActionDeniedSfx != null && reason != FailedActionReason.NotReady)
        {
            AudioUtils.PlaySound(ActionDeniedSfx);
        }
    }

    /// <summary>
    /// Whether the previous control state counted as placement. It starts false, so the first
    /// switch into Moving or Planting plays the start sound.
    /// </summary>
    bool wasPlanting;
    void LocalPlayer_OnControlStateChanged(LocalPlayerScript.ControlStates state)
    {
        // Moving and Planting both count as placement, so going directly from one to the other
        // plays nothing. Only entering or leaving the pair plays a sound.
        bool planting = (state == LocalPlayerScript.ControlStates.Moving || state == LocalPlayerScript.ControlStates.Planting);
        if (wasPlanting != planting)
        {
            AudioUtils.PlaySound(planting ? PlacementStartSfx : PlacementEndSfx);
        }

        wasPlanting = planting;
    }

    /// <summary>
    /// The parameter hides the player field, so WorkState is read from the player passed in by the
    /// event.
    /// </summary>
    void LocalPlayer_OnStartWork(PlayerScript player)
    {
        if (ActionSfx != null)
        {
            AudioUtils.PlaySound(ActionSfx, 0.5f);
        }

        // Plow, Place, Refill and Harvest play the main panel's animation, and Recycle plays the
        // recycle panel's; other work types only get the sound above.
        switch (player.WorkState.WorkType)
        {
            case WorkType.Plow:
            case WorkType.Place:
            case WorkType.Refill:
            case WorkType.Harvest:
                if (mainActionPanel != null)
                {
                    Animation anim = mainActionPanel.GetComponentInChildren<Animation>();
                    if (anim != null)
                    {
                        anim.Play();
                    }
                }
                break;
            case WorkType.Recycle:
                if (removePanel != null)
                {
                    Animation anim = removePanel.GetComponentInChildren<Animation>();
                    if (anim != null)
                    {
                        anim.Play();
                    }
                }
                break;
        }
    }

    void LocalPlayer_OnVehicleStateChanged(PlayerScript player)
    {
        // Any vehicle state change plays the vehicle panel's animation and the action sound,
        // whichever direction the state changed.
        if (vehiclePanel != null)
        {
            Animation anim = vehiclePanel.GetComponentInChildren<Animation>();
            if (anim != null)
            {
                anim.Play();
            }
        }

        if (ActionSfx != null)
        {
            AudioUtils.PlaySound(ActionSfx);
        }
    }

    /// <summary>
    /// Only Decoration, Building, InternalBuilding, House and Fence return true; any other category
    /// keeps the rotate panel hidden in Update.
    /// </summary>
    public bool CanBeRotated(ShopItemType category)
    {
        return category == ShopItemType.Decoration || category == ShopItemType.Building || category == ShopItemType.InternalBuilding || category == ShopItemType.House || category == ShopItemType.Fence;
    }

    void Update()
    {
        // Nothing happens until the stage has farm data, a player is set, and both mainIcon and
        // layout were found. On these early returns lastAction and lastTileId are left unchanged.
        if (!StageScript.HasInstance)
            return;
        if (StageScript.Instance.FarmData == null)
            return;
        if (player == null)
            return;
        PlayerAvailableAction action = player.AvailableAction;
        if (mainIcon == null)
            return;
        if (layout == null)
            return;
        // Refreshes on a new action or tile, or when more than 0.25 seconds have passed since the
        // last refresh. For example, a player standing still with the same action refreshes about
        // four times a second, which also picks up inputs such as the selected shop item that are
        // read below but not tracked.
        if (action != lastAction || player.CurrentTileId != lastTileId || (Time.time - lastUpdate) > 0.25f)
        {
            lastUpdate = Time.time;
            // Several actions share a sprite: WaterDenied uses ActionWater like Water, and all
            // three resource actions share ActionResources. An action with no case here keeps the
            // previous sprite.
            switch (action)
            {
                case PlayerAvailableAction.Water:
                case PlayerAvailableAction.WaterDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionWater");
                    break;
                case PlayerAvailableAction.Shop:
                    mainIcon.sprite = GetSpriteAtlas("ActionShop");
                    break;
                case PlayerAvailableAction.Plow:
                case PlayerAvailableAction.PlowDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionPlow");
                    break;
                case PlayerAvailableAction.FeedDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionFeedDenied");
                    break;
                case PlayerAvailableAction.Feed:
                    mainIcon.sprite = GetSpriteAtlas("ActionFeed");
                    break;
                case PlayerAvailableAction.HarvestDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionHarvestDenied");
                    break;
                case PlayerAvailableAction.Harvest:
                    mainIcon.sprite = GetSpriteAtlas("ActionHarvest");
                    break;
                case PlayerAvailableAction.FishDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionFishDenied");
                    break;
                case PlayerAvailableAction.Fish:
                    mainIcon.sprite = GetSpriteAtlas("ActionFish");
                    break;
                case PlayerAvailableAction.BuyChunk:
                    mainIcon.sprite = GetSpriteAtlas("ActionBuyChunk");
                    break;
                case PlayerAvailableAction.BuyChunkDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionBuyChunkDenied");
                    break;
                // NoAction shows the same denied build sprite as the denied buy, wonder and move
                // actions.
                case PlayerAvailableAction.NoAction:
                case PlayerAvailableAction.BuyShopItemDenied:
                case PlayerAvailableAction.ImproveWonderDenied:
                case PlayerAvailableAction.MoveDenied:
					mainIcon.sprite = GetSpriteAtlas("ActionBuildDenied");
					break;
                case PlayerAvailableAction.BuyShopItem:
                case PlayerAvailableAction.ImproveWonder:
                case PlayerAvailableAction.Move:
					mainIcon.sprite = GetSpriteAtlas("ActionBuild");
					break;


                case PlayerAvailableAction.RefuelDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionResourcesDenied");
                    break;
                case PlayerAvailableAction.Refuel:
                    mainIcon.sprite = GetSpriteAtlas("ActionResources");
                    break;
                case PlayerAvailableAction.SellResourcesDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionResourcesDenied");
                    break;
                case PlayerAvailableAction.SellResources:
                    mainIcon.sprite = GetSpriteAtlas("ActionResources");
                    break;
                case PlayerAvailableAction.BuyResourcesDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionResourcesDenied");
                    break;
                case PlayerAvailableAction.BuyResources:
                    mainIcon.sprite = GetSpriteAtlas("ActionResources");
                    break;
                case PlayerAvailableAction.Teleport:
                case PlayerAvailableAction.Interact:
                    mainIcon.sprite = GetSpriteAtlas("ActionInteract");
                    break;
                case PlayerAvailableAction.TeleportDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionInteractDenied");
                    break;
                case PlayerAvailableAction.AdvanceJob:
                    mainIcon.sprite = GetSpriteAtlas("ActionJobs");
                    break;
                case PlayerAvailableAction.AdvanceJobDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionJobsDenied");
                    break;
                case PlayerAvailableAction.Recycle:
                    mainIcon.sprite = GetSpriteAtlas("ActionRecycle");
                    break;
                case PlayerAvailableAction.RecycleDenied:
                    mainIcon.sprite = GetSpriteAtlas("ActionRecycleDenied");
                    break;
            }


            // These defaults hold for any action the next switch does not change: recycle, move
            // and shop visible, cancel and rotate hidden, and vehicle shown whenever the player
            // can switch vehicle.
            bool cancel = false;
            bool remove = true;
            bool move = true;
            bool shop = true;
            bool vehicle = this.player.CanSwitchVehicle;
            bool rotate = false;

            switch (action)
            {
				case PlayerAvailableAction.Shop:
					// At a shop the shop panel is hidden, and move and recycle depend on what is
					// on the player's tile.
					shop = false;
					if (player.CurrentTile == null)
                    {
                        // With no farm tile the house tile is checked instead. Only an internal
                        // building there brings back recycle, and move as well if it can be moved.
                        move = false;
                        remove = false;
                        // check house tile
                        if (player.CurrentHouseTile != null && player.CurrentHouseTile.ContentsAny != null
                            && player.CurrentHouseTile.ContentsAny.Category == HouseTileContentsType.InternalBuilding)
						{
                            remove = true;
                            if (player.CurrentHouseTile.ContentsAny.CanBeMoved)
							{
                                move = true;
							}
						}
                    }
                    else if (player.CurrentTile.IsEmpty)
                    {
                        // An empty farm tile cannot be moved, and it keeps recycle only when its
                        // floor is grass.
                        move = false;
                        if (player.CurrentTile.Floor != FarmTileState.Grass)
                            remove = false;
                    }
                    else
                    {
                        // On an occupied tile, move follows the contents' CanBeMoved flag, and
                        // recycle is hidden for internal buildings.
                        if (!player.CurrentTile.Contents.CanBeMoved)
                            move = false;
                        if (player.CurrentTile.Contents.Category == FarmTileContentsType.InternalBuilding)
                            remove = false;
                    }
                    break;
				case PlayerAvailableAction.Teleport:
				case PlayerAvailableAction.TeleportDenied:
					// Recycle and move follow the flags of the tile's contents; with no tile or an
					// empty one, both are hidden.
					if (player.CurrentTile != null && !player.CurrentTile.IsEmpty)
					{
						remove = player.CurrentTile.Contents.CanBeRecycled;
						move = player.CurrentTile.Contents.CanBeMoved;
					}
					else
					{
						remove = false;
						move = false;
					}
					break;
                // Water and Harvest, like the PlowDenied, WaterDenied and feed cases further down,
                // keep every default.
                case PlayerAvailableAction.Water:
                    break;
                case PlayerAvailableAction.Harvest:
                case PlayerAvailableAction.HarvestDenied:
                    break;
                case PlayerAvailableAction.Recycle:
                case PlayerAvailableAction.RecycleDenied:
                    // While recycling, move is hidden and cancel is shown.
                    move = false;
                    cancel = true;
                    break;
                case PlayerAvailableAction.Move:
                case PlayerAvailableAction.MoveDenied:
                    {
                        // Rotation depends on the next item to move: any house tile, a farm tile
                        // whose contents are in a rotatable category, or any fence. With no next
                        // item, rotate stays false.
                        LocalPlayerScript.MoveItemData? moveItem = player.GetNextMoveItem();
                        if (moveItem != null)
                        {
                            switch (moveItem.Value.itemType)
                            {
                                case LocalPlayerScript.MoveItemData.ItemType.HouseTile:
                                    rotate = moveItem.Value.houseTile != null;
                                    break;
                                case LocalPlayerScript.MoveItemData.ItemType.FarmTile:
                                    if (!moveItem.Value.farmTile.IsEmpty)
                                        rotate = CanBeRotated(moveItem.Value.farmTile.Contents.ShopItemDefinition.Category);
                                    break;
                                case LocalPlayerScript.MoveItemData.ItemType.Fence:
                                    rotate = true;
                                    break;
                            }
                        }
                        // Move and rotate are never both shown here, because a rotatable item
                        // swaps the move panel for the rotate panel. Recycle is forced on and
                        // cancel and shop are forced off, whatever the item.
                        move = !rotate;
                        cancel = false;
                        shop = false;
                        remove = true;
                    }
					break;
                case PlayerAvailableAction.Plow:
                    {
                        Border b;
                        // Finds the tile and border the player faces from its position and
                        // orientation, so that a fence on that border can be checked.
                        FarmTileId tileId = StageScript.Instance.FarmData.GetPosToBorder(player.transform.position, player.OrientationRotation, out b);
                        // Move is hidden, and recycle is allowed only on grass, unless the player
                        // has at least Build permission and a fence stands on that border. For
                        // example, with Build permission and facing a fence, both keep their
                        // default true. Cancel shows only while a shop item is selected.
                        if (player.Permissions < PlayerPermissions.Build || StageScript.Instance.FarmData.GetFence(tileId, b) == null)
                        {
                            move = false;
                            if (player.CurrentTile == null || player.CurrentTile.Floor != FarmTileState.Grass)
                                remove = false;
                        }
                        cancel = (player.SelectedShopItem != null);
                    }
					break;
                    case PlayerAvailableAction.BuyChunk:
                    case PlayerAvailableAction.BuyChunkDenied:
                        move = false;
                        remove = false;
                        break;
				case PlayerAvailableAction.BuyShopItem:
				case PlayerAvailableAction.BuyShopItemDenied:
					// When buying, rotate inside a house needs only a selected house item;
					// outside, the selected item must also be in a rotatable category. Move and
					// recycle are hidden, and cancel is shown.
					move = false;
					if (player.IsInHouse)
					{
						rotate = (player.SelectedHouseShopItem != null);
                    }
					else
					{
						rotate = (player.SelectedShopItem != null) && CanBeRotated(player.SelectedShopItem.Category);
					}
					remove = false;
					cancel = true;
					break;
                case PlayerAvailableAction.PlowDenied:
                    break;
                case PlayerAvailableAction.WaterDenied:
                    break;
                case PlayerAvailableAction.Feed:
                    break;
                case PlayerAvailableAction.FeedDenied:
                    break;
            }
            // Each panel is toggled only when its state differs, so unchanged panels are not
            // reactivated on every refresh.
            if (cancelPanel.gameObject.activeSelf != cancel)
                cancelPanel.gameObject.SetActive(cancel);
            if (removePanel.gameObject.activeSelf != remove)
                removePanel.gameObject.SetActive(remove);
            if (movePanel.gameObject.activeSelf != move)
                movePanel.gameObject.SetActive(move);
            if (rotatePanel.gameObject.activeSelf != rotate)
                rotatePanel.gameObject.SetActive(rotate);
            if (shopPanel.gameObject.activeSelf != shop)
                shopPanel.gameObject.SetActive(shop);
            if (vehiclePanel.gameObject.activeSelf != vehicle)
                vehiclePanel.gameObject.SetActive(vehicle);

            // Disabling and then re-enabling the GridLayoutGroup marks it for a layout rebuild, so
            // the panels are repositioned after the toggles above.
            layout.enabled = false;
            layout.enabled = true;
            // The constraint count becomes the number of active direct children of the layout; for
            // example, four visible panels give 4.
            int constraint = 0;
            for (int i = 0; i < layout.transform.childCount; i++)
            {
                if (layout.transform.GetChild(i).gameObject.activeSelf)
                {
                    constraint++;
                }
            }
            layout.constraintCount = constraint;
        }
        // Recorded on every frame that passes the early checks, whether or not a refresh happened.
        lastAction = action;
        lastTileId = player.CurrentTileId;
    }
}
