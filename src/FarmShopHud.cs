/*
 * Drives the farm shop panel: it lists the farm's buyable items by category, sorts them, draws
 * each list button and fills the detail pane with rich-text rows and a 3D preview of the selected
 * item. Static Push opens the panel or reuses the one already built. The base shop calls the
 * overrides here to get items, sort rules, button data and preview text, and SetCategory can steer
 * the open panel from outside. The remembered category, item, sort choices and panel object are
 * all static, so they outlive a closed panel and are restored on the next Push. Every detail row
 * uses the same rich-text layout: a left-aligned label, then a 1px line height and a newline, then
 * the right-aligned value. The tiny line height puts the value on the same visual line as its
 * label, and a 39px line height plus newline then starts the next row.
 */
using Lorrevia.Utils;
using Logic.Events;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using System;

/// <summary>
/// Maps the farm's item types onto the nine shop tabs of ShopCategories, so a tab index and a
/// ShopCategories value are interchangeable throughout this class.
/// </summary>
public class FarmShopHud : BaseShopHud {
    /// <summary>
    /// Hides the base field with `new` so this shop keeps its own reusable panel object; it stays
    /// set after the panel is closed, which is what lets Push reuse it.
    /// </summary>
    private new static UnityEngine.GameObject instance;
    /// <summary>
    /// Item selected when the panel was last used; it is kept across openings and handed back to
    /// the base in setInitialCategory.
    /// </summary>
    private static FarmItemDefinition currentItem;
    /// <summary>
    /// Sort choice for each tab, indexed by ShopCategories value; being static, a sort the player
    /// picks persists between openings.
    /// </summary>
    private static SortBy[] sortMethods;
    /// <summary>
    /// Tab restored when the panel opens again; written both by the instance SetCategory override
    /// and by the static SetCategory.
    /// </summary>
    private static ShopCategories currentFarmCategory;


    /// <summary>
    /// Fills sortMethods with each tab's default: Crop, Tree, Animal, Pond, Flower and Building
    /// start sorted by Available, and Decoration, Fence and Road fall through the switch and keep
    /// LevelAsc.
    /// </summary>
    static FarmShopHud() {
        sortMethods = new SortBy[(int)ShopCategories.Count];

        for (int i = 0; i < (int)ShopCategories.Count; i++) {
            SortBy sort = SortBy.LevelAsc;
            switch ((ShopCategories)i) {
                case ShopCategories.Crop:
                case ShopCategories.Tree:
                case ShopCategories.Animal:
                case ShopCategories.Pond:
                case ShopCategories.Flower:
                case ShopCategories.Building:
                    sort = SortBy.Available;
                    break;

            }
            sortMethods[i] = sort;
        }
    }
    /// <summary>
    /// Tab order here is the tab index used by the base shop, by sortMethods and by the
    /// localization key built in GetCategoryName.
    /// </summary>
    private enum ShopCategories {
        Crop,
        Tree,
        Animal,
        Pond,
        Flower,
        Building,
        Decoration,
        Fence,
        Road,

        /// <summary>
        /// Count is not a tab; it sizes sortMethods, is returned by CategoryCount and is the "no
        /// match" result of ToCategory.
        /// </summary>
        Count
    }

    /// <summary>
    /// The first call builds the panel from the "UI/Game/Shop" path and keeps it in instance; later
    /// calls reuse that object instead of building a new one.
    /// </summary>
    public static new UnityEngine.GameObject Push(LocalPlayerScript player) {
        if (instance == null) {
            instance = StageScript.Instance.PushPanel("UI/Game/Shop", player);
            instance.GetComponent<FarmShopHud>().SetPlayer(player);
        } else {
            // Reuse path: running coroutines from the previous session are stopped first so none
            // keep acting on the panel after it is reset.
            var hud = instance.GetComponent<FarmShopHud>();
            hud.StopAllCoroutines();
            hud.gameObject.SetActive(true);
            // Start is called by hand because reactivating an object that has already started does
            // not run Start again; the player is set after it and the panel pushed last.
            hud.Start();
            hud.SetPlayer(player);
            StageScript.Instance.PushPanel(instance, player);
        }
        return instance;
    }

    /// <summary>
    /// Hides the panel and its preview instead of destroying them, so instance stays valid and the
    /// next Push takes the reuse path.
    /// </summary>
    protected override void DoDestroy() {
        clearItemPreviewPanel();
        gameObject.SetActive(false);
        itemPreviewPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Translates a tab into the ShopItemType it lists. House has no tab of its own, and any value
    /// with no case, such as Count, yields ShopItemType.Count.
    /// </summary>
    private static ShopItemType ToItemType(ShopCategories category) {
        switch (category) {
            case ShopCategories.Crop: return ShopItemType.Crop;
            case ShopCategories.Tree: return ShopItemType.Tree;
            case ShopCategories.Animal: return ShopItemType.Animal;
            case ShopCategories.Pond: return ShopItemType.Pond;
            case ShopCategories.Building: return ShopItemType.Building;
            case ShopCategories.Decoration: return ShopItemType.Decoration;
            case ShopCategories.Fence: return ShopItemType.Fence;
            case ShopCategories.Road: return ShopItemType.Road;
            case ShopCategories.Flower: return ShopItemType.Flower;
        }
        return ShopItemType.Count;
    }

    /// <summary>
    /// Lists a tab's items lazily. The Building tab yields all Building items first and then all
    /// House items, so houses appear under Building; every other tab yields just its own
    /// ShopItemType.
    /// </summary>
    protected override IEnumerable<ShopItemDefinition> GetItemEnum(int categoryIndex) {
        if (categoryIndex == (int)ShopCategories.Building) {

            foreach (ShopItemDefinition item in ShopManager.GetItemEnum(ShopItemType.Building)) {
                yield return item;
            }

            foreach (ShopItemDefinition item in ShopManager.GetItemEnum(ShopItemType.House)) {
                yield return item;
            }
            // Ends the iterator so the single-type loop below does not also run for the Building
            // tab.
            yield break;
        }

        foreach (ShopItemDefinition item in ShopManager.GetItemEnum(ToItemType((ShopCategories)categoryIndex))) {
            yield return item;
        }
    }

    /// <summary>
    /// Inverse of ToItemType, with House folded into Building so a house resolves to the tab that
    /// lists it; unmapped types give ShopCategories.Count.
    /// </summary>
    private static ShopCategories ToCategory(ShopItemType category) {
        switch (category) {
            case ShopItemType.Crop: return ShopCategories.Crop;
            case ShopItemType.Tree: return ShopCategories.Tree;
            case ShopItemType.Animal: return ShopCategories.Animal;
            case ShopItemType.Pond: return ShopCategories.Pond;
            case ShopItemType.Building: return ShopCategories.Building;
            case ShopItemType.Decoration: return ShopCategories.Decoration;
            case ShopItemType.Fence: return ShopCategories.Fence;
            case ShopItemType.Road: return ShopCategories.Road;
            case ShopItemType.Flower: return ShopCategories.Flower;
            case ShopItemType.House: return ShopCategories.Building;
        }
        return ShopCategories.Count;
    }

    /// <summary>
    /// Returns the tab's remembered sort, falling back to LevelAsc for a negative index or one
    /// above CategoryCount.
    /// </summary>
    protected override SortBy GetSortMethod(int categoryIndex) {
        if (categoryIndex < 0 || categoryIndex > CategoryCount)
            return SortBy.LevelAsc;
        return sortMethods[categoryIndex];
    }

    /// <summary>
    /// Stores the player's sort choice for a tab; the value persists because sortMethods is static.
    /// Indexes that fail the same bound test are ignored.
    /// </summary>
    protected override void SetSortMethod(SortBy sortMethod, int categoryIndex) {
        if (categoryIndex < 0 || categoryIndex > CategoryCount)
            return;
        sortMethods[categoryIndex] = sortMethod;
    }

    /// <summary>
    /// Decides which sort options a tab offers. Available is offered for Crop, Tree, Animal, Pond,
    /// Flower, Building and Fence; the time sorts only for Crop and Flower, the two tabs GetTime
    /// returns a value for.
    /// </summary>
    protected override bool IsValidSortMethod(SortBy sortMethod, int categoryIndex) {
        switch (sortMethod) {
            case SortBy.Available:
                switch ((ShopCategories)categoryIndex) {
                    case ShopCategories.Crop:
                    case ShopCategories.Tree:
                    case ShopCategories.Animal:
                    case ShopCategories.Pond:
                    case ShopCategories.Flower:
                    case ShopCategories.Building:
                    case ShopCategories.Fence:
                        return true;

                    default:
                        return false;
                }
            case SortBy.TimeAsc:
            case SortBy.TimeDesc:
                switch ((ShopCategories)categoryIndex) {
                    case ShopCategories.Crop:
                    case ShopCategories.Flower:
                        return true;

                    default:
                        return false;
                }
        }
        // Any other sort method, such as LevelAsc, is allowed for every tab.
        return true;
    }

    /// <summary>
    /// Supplies the duration used by the time sorts: GrowTime for crops and MaxGrowth for flowers.
    /// Items that are not farm items, and all other categories, sort as 0.
    /// </summary>
    protected override uint GetTime(ShopItemDefinition shopItem) {
        FarmItemDefinition item = shopItem as FarmItemDefinition;
        if (item == null) {
            return 0;
        }

        switch (item.Category) {
            case ShopItemType.Crop: return ((CropDefinition)item).GrowTime;
            case ShopItemType.Flower: return ((FlowerDefinition)item).MaxGrowth;
        }
        return 0;
    }
    /// <summary>
    /// Comparer for the Available sort; a negative result puts t1 first. Each test below runs only
    /// when the earlier ones tie.
    /// </summary>
    protected override int CompareShopItemsAvailable(ShopItemDefinition t1, ShopItemDefinition t2) {

        FailedActionReason reason;
        bool t1CanBuy = CanBuy(t1, out reason);
        bool t2CanBuy = CanBuy(t2, out reason);
        int compare = 0;
        // Buyable items first: with t1 buyable and t2 not, false.CompareTo(true) gives -1, so t1
        // comes first. Past this line both items share one buyability, so t1CanBuy stands for
        // both.
        if (t1CanBuy != t2CanBuy)
            return t2CanBuy.CompareTo(t1CanBuy);

        //Has event
        if (t1.IsEventItem != t2.IsEventItem)
            return t2.IsEventItem.CompareTo(t1.IsEventItem);

        // Quest items come next, ahead of non-quest items, after event items have already been put
        // first.
        bool q1 = StageScript.Instance.FarmData.IsQuestItem(t1 as FarmItemDefinition);
        bool q2 = StageScript.Instance.FarmData.IsQuestItem(t2 as FarmItemDefinition);
        if (q1 != q2)
            return q2.CompareTo(q1);

        // Two animals are ordered by Race, descending when both are buyable and ascending when
        // both are not.
        if (t1 is AnimalDefinition && t2 is AnimalDefinition) {
            compare = ((AnimalDefinition)t2).Race.CompareTo(((AnimalDefinition)t1).Race);

            if (compare != 0) {

                if (t1CanBuy) {
                    return compare;
                } else {
                    return -compare;
                }
            }

        }

        // Among buildings, utility buildings (see IsUtilityBuilding) go ahead of the others,
        // whatever the buyability.
        if (t1 is BuildingDefinition && t2 is BuildingDefinition) {

            BuildingDefinition b1 = t1 as BuildingDefinition;
            bool util1 = IsUtilityBuilding(b1);
            BuildingDefinition b2 = t2 as BuildingDefinition;
            bool util2 = IsUtilityBuilding(b2);
            compare = util2.CompareTo(util1);
            if (compare != 0) {
                return compare;
            }
        }
        //Sort by family
        compare = t1.Family.CompareTo(t2.Family);
        // Family order is ascending for buyable items and reversed for unbuyable ones, so the
        // unbuyable group is mirrored.
        if (compare != 0) {
            if (t1CanBuy) {
                return compare;
            } else { 
                return -compare;
            }

        }
        // Last tie-break is the base sort-index comparison, with the arguments swapped for buyable
        // items, which reverses that order for them.
        if (t1CanBuy) {
            return CompareShopItemsBySortIndex(t2, t1);
        } else {
            return CompareShopItemsBySortIndex(t1, t2);
        }
    }

    /// <summary>
    /// Refuel, teleport, feeder and farmhand buildings count as utilities; every other interaction
    /// returns false.
    /// </summary>
    private bool IsUtilityBuilding(BuildingDefinition b) {
        switch (b.Interaction) {
            case BuildingDefinition.BuildingInteractions.RefillFuel:
            case BuildingDefinition.BuildingInteractions.Teleport:
            case BuildingDefinition.BuildingInteractions.Feeder:
            case BuildingDefinition.BuildingInteractions.Farmhand:
                return true;
        }
        return false;
    }
    /// <summary>
    /// Keeps the static remembered tab in step with each tab the base switches to, so a reopened
    /// panel shows the last tab.
    /// </summary>
    protected override void SetCategory(int category) {
        base.SetCategory(category);
        currentFarmCategory = (ShopCategories)category;
    }

    /// <summary>
    /// Lets code outside the panel choose the tab by item type. It works whether or not the panel
    /// exists, because the choice is stored statically first.
    /// </summary>
    public static void SetCategory(ShopItemType category) {
        currentFarmCategory = ToCategory(category);
        // Drops the remembered item when it belongs to another tab, so a reopened panel does not
        // try to show an item missing from its list.
        if (currentItem != null && ToCategory(currentItem.Category) != currentFarmCategory) {
            currentItem = null;
        }
        // Applies the tab to the live panel only when one has been built; otherwise the stored
        // value is used on the next opening.
        if (instance != null) {
            var hud = instance.GetComponent<FarmShopHud>();
            hud.SetCategory((int)currentFarmCategory);
            hud.RefreshCategory();
        }
    }

    /// <summary>
    /// Restores the last session's state when the panel opens: the remembered item is written into
    /// the base field before setCategory runs with the remembered tab.
    /// </summary>
    protected override void setInitialCategory() {
        base.currentItem = currentItem;
        setCategory((int)currentFarmCategory, true);
    }

    /// <summary>
    /// The `as` cast stores null for anything that is not a FarmItemDefinition, and the base still
    /// receives the original item.
    /// </summary>
    protected override void SetCurrentItem(ShopItemDefinition shopItem) {
        currentItem = shopItem as FarmItemDefinition;
        base.SetCurrentItem(shopItem);
    }

    /// <summary>
    /// Asks the farm data whether the player can buy the item; the price it also reports is
    /// discarded and only the reason is passed on.
    /// </summary>
    protected override bool CanBuy(ShopItemDefinition shopItem, out FailedActionReason failReason) {
        FarmMoney shopPrice;
        return StageScript.Instance.FarmData.CanBuy(player, (FarmItemDefinition)shopItem, out shopPrice, out failReason);
    }

    public override int CategoryCount { get { return (int)ShopCategories.Count; } }

    /// <summary>
    /// The second argument, true, is passed to the player along with the chosen item.
    /// </summary>
    protected override void ChangeSelectedItem(ShopItemDefinition shopItem) {
        player.ChangeSelectedItem((FarmItemDefinition)shopItem, true);
    }

    /// <summary>
    /// Builds a key from the tab's enum name, such as "CategoryCropName" for Crop, and looks it up
    /// with false as the second argument.
    /// </summary>
    protected override string GetCategoryName(int categoryIndex) {
        return Localization.Get("Category" + ((ShopCategories)categoryIndex).ToString() + "Name", false);
    }

    /// <summary>
    /// Gives the tab an item belongs to; a House resolves to the Building tab through ToCategory.
    /// </summary>
    protected override int ToCategoryIndex(ShopItemDefinition shopItem) {
        return (int)ToCategory(((FarmItemDefinition)shopItem).Category);
    }

    /// <summary>
    /// Counts items by the tab's single item type, so for the Building tab House items are not part
    /// of this count.
    /// </summary>
    protected override int GetItemCount(int categoryIndex) {
        return ShopManager.GetItemCount(ToItemType((ShopCategories)categoryIndex));
    }

    /// <summary>
    /// Fills the list button for one item: its sprite, a short label in sb, whether it shows as
    /// placeable, an expansion badge and a notification icon. Each out value is assigned on every
    /// path.
    /// </summary>
    protected override void GetButtonData(ShopItemDefinition item, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite, out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package) {

        var def = (FarmItemDefinition)item;

        // Starts as "placeable" only when unlocked; the payment, season and item-limit checks
        // below can each clear it.
        canBePlanted = unlockState == UnlockState.Unlocked;
        package = ExpansionPackage.Base;

        // An event item gets the Event badge only when its seasonal event is found.
        if (def.IsEventItem || def.IsEventReward) {
            EventDefinition evt = EventManager.GetEvent(def.SeasonalEvent);
            if (evt != null) {
                package = ExpansionPackage.Event;
            }
        }
        // Checked after the event test, so an item that is both an event item and needs a DLC
        // shows the DLC badge.
        if (def.RequiresDLC) {
            DLC dlc = DLCManager.GetDLC(def.RequiredDLC);
            if (dlc != null) {
                package = ExpansionPackage.DLC;
            }
        }
        sprite = SpriteLibrary.GetSprite(def.SpriteId);
        // Unlocked items show a time or price; level-locked items show the needed level; any other
        // lock shows the locked text.
        if (canBePlanted) {
            FailedActionReason failedReason;
            FarmMoney price;
            //Has money to buy
            bool canPay = StageScript.Instance.FarmData.CanPay(def, out price, out failedReason);
            canBePlanted = canBePlanted && canPay;

            // A crop is placeable only if the current season shares a bit with its PlantSeasons
            // mask.
            if (canBePlanted && def.Category == ShopItemType.Crop) {
                CropDefinition crop = item as CropDefinition;
                canBePlanted = canBePlanted && (crop.PlantSeasons & StageScript.Instance.FarmData.CurrentSeason) != 0;
            }

            // A limit of 0 means no limit. Otherwise the button is disabled once the owned count
            // reaches the limit.
            if (canBePlanted && def.ItemCountLimit > 0) {
                int itemCount = StageScript.Instance.FarmData.CheckItemCount(def);
                uint limit = def.ItemCountLimit;
                // Event crops get double the limit when this client is not the host; for example a
                // limit of 5 becomes 10. AddItemCount uses the same rule, so the button and the
                // detail pane agree.
                if(def.IsEventItem && def.Category == ShopItemType.Crop && !StageScript.Instance.IsHost) {
                    limit *= 2;
                }
                if (itemCount >= limit) {
                    canBePlanted = false;
                }
            }

            // Crops and flowers show their grow time when the player can pay and the price when
            // not, so a price on those buttons means the player cannot afford it. Other categories
            // always show the price.
            switch (def.Category) {
                case ShopItemType.Crop:
                    if (canPay) {
                        CropDefinition crop = item as CropDefinition;
                        FarmHelper.FormatTime(crop.GrowTime, sb);
                    } else {
                        price.ToString(sb);
                    }
                    break;
                case ShopItemType.Flower:
                    if (canPay) {
                        FlowerDefinition flower = item as FlowerDefinition;
                        FarmHelper.FormatTime(flower.MaxGrowth, sb);
                    } else {
                        price.ToString(sb);
                    }
                    break;
                default:
                    price.ToString(sb);
                    break;
            }

        } else if (unlockState == UnlockState.Locked_Level) {
            // A level-locked label is the required level followed by the localized level snippet.
            sb.AppendNumber(item.MinLevel);
            sb.Append(Localization.GetSnippet("{Level}"));
        } else {
            sb.Append(Localization.GetSnippet("{Locked}"));
        }

        // New outranks Quest, so an unvisited quest item shows New; locked items get no icon.
        notification = NotificationIcon.None;
        if (unlockState == UnlockState.Unlocked) {
            if (!StageScript.Instance.FarmData.IsItemVisited(def)) {
                notification = NotificationIcon.New;
            } else if (StageScript.Instance.FarmData.IsQuestItem(def)) {
                notification = NotificationIcon.Quest;
            }
        }
    }

    /// <summary>
    /// Builds the detail pane for the selected item: title, buy row, category rows, then the label
    /// text and the 3D preview.
    /// </summary>
    protected override void setItemPreviewPanel(ShopItemDefinition item) {
        var def = (FarmItemDefinition)item;

        UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(def);
        // Only level locks hide the item; other lock states still show its name and details.
        bool canSelect = unlockState != UnlockState.Locked_ItemLevel && unlockState != UnlockState.Locked_Level;

        SelectedNameLabel.text = canSelect ? Localization.Get(item.FullId, true) : Localization.Get("LockedItemName", true);

        SelectedLevelProgress.enabled = false;
        FailedActionReason reason = FailedActionReason.None;
        // Empties the shared builder; every detail method only appends to it, and the label is set
        // once at the end.
        detailValues.Length = 0;
        // A locked item shows only the lock text and skips all price and category rows.
        if (!canSelect) {
            ShowItemLockedText(item);
        } else {
            FarmMoney price;
            //Has money to buy
            canSelect = StageScript.Instance.FarmData.CanPay(item, out price, out reason);

            detailValues.Append("<align=left>");
            if (!canSelect) {
                detailValues.Append(DetailRedTag);
            }
            detailValues.Append(Localization.Get("Buy"));
            if (!canSelect) {
                detailValues.Append("</color>");
            }
            // First row of the layout: label on the left, and the value pushed onto the same
            // visual line by the 1px line height.
            detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

            // Shows the price with the buy XP; resources are left out of this row.
            FarmHelper.FormatWinnings(price, item.BuyXp, detailValues, false, includeResources: false);

            detailValues.Append("<line-height=39px>");

            detailValues.AppendLine();

            // Adds the category-specific rows. Road and any type without a case get no extra rows,
            // and Decoration calls an empty method.
            switch (def.Category) {
                case ShopItemType.Crop:
                    setCropDetails(item as CropDefinition);
                    break;
                case ShopItemType.Tree:
                    setTreeDetails(item as TreeDefinition);
                    break;
                case ShopItemType.Animal:
                    setAnimalDetails(item as AnimalDefinition);
                    break;
                case ShopItemType.Pond:
                    setPondDetails(item as PondDefinition);
                    break;
                case ShopItemType.Flower:
                    setFlowerDetails(item as FlowerDefinition);
                    break;

                case ShopItemType.Decoration:
                    setBaseBuildingDetails(item as BaseBuildingDefinition);
                    break;
                case ShopItemType.House:
                    setHouseDetails(item as HouseDefinition);
                    break;
                case ShopItemType.Building:
                    setBuildingDetails(item as BuildingDefinition);
                    break;
                case ShopItemType.Fence:
                    setFenceDetails(item as FenceDefinition);
                    break;
            }
        }

        // The label is set after the switch so rows from every detail method are included, and the
        // preview is rebuilt after the text.
        FarmHelper.SetLabelText(DetailValuesLabel, detailValues);
        Update3DPreview(item);
    }


    /// <summary>
    /// Crop rows: plant seasons, harvest earnings, grow time, resources and owned count. It also
    /// turns on the item level bar.
    /// </summary>
    private void setCropDetails(CropDefinition def) {
        // Same season test as the list button; when false the "Plant on" label is tinted red.
        bool canPlant = (def.PlantSeasons & StageScript.Instance.FarmData.CurrentSeason) != 0;

        SelectedLevelProgress.enabled = true;
        // The item level drives the level bar, its label and the harvest value below.
        uint itemLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = itemLevel.ToString();

        detailValues.Append("<align=left>");
        if (!canPlant) {
            detailValues.Append(DetailRedTag);
        }
        detailValues.Append(Localization.Get("Plant on"));
        if (!canPlant) {
            detailValues.Append("</color>");
        }
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        FarmHelper.FormatSeasons(def.PlantSeasons, detailValues);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        // Harvest money depends on the item's level and on the farm's crop boost multiplier.
        FarmHelper.FormatWinnings(def.GetHarvestMoney(itemLevel, StageScript.Instance.FarmData.GetMoneyMultiplier(FarmBoostCategories.Crop)), def.HarvestXp, detailValues, false);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest each"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        FarmHelper.FormatTime(def.GrowTime, detailValues);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);
        AddItemCount(def);
    }

    /// <summary>
    /// Adds an "Owned" row as "count" or "count/limit". It is skipped only when nothing is owned
    /// and the item has no limit.
    /// </summary>
    private void AddItemCount(FarmItemDefinition def) {
        int count = StageScript.Instance.FarmData.CheckItemCount(def);
        if (count > 0 || def.ItemCountLimit > 0) {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Owned"));
            detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

            detailValues.AppendNumber(count);
            if (def.ItemCountLimit > 0) {
                detailValues.Append("/");
                uint max = def.ItemCountLimit;
                // Same doubling as GetButtonData: 3 owned event crops with a limit of 4 show "3/8"
                // on a non-host client.
                if (def.IsEventItem && def.Category == ShopItemType.Crop && !StageScript.Instance.IsHost) {
                    max *= 2;
                }
                detailValues.AppendNumber(max);
            }
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }
    }

    /// <summary>
    /// Adds a resources row only for a positive amount; zero or negative amounts add nothing.
    /// </summary>
    private void AddItemResource(FarmResource resource) {
        if (resource.Amount > 0) {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Resources"));
            detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

            resource.ToString(detailValues);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }
    }


    /// <summary>
    /// Tree rows: harvest earnings with the tree boost, harvest seasons instead of a time,
    /// resources and owned count.
    /// </summary>
    private void setTreeDetails(TreeDefinition def) {

        SelectedLevelProgress.enabled = true;
        uint itemLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = itemLevel.ToString();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        FarmHelper.FormatWinnings(def.GetHarvestMoney(itemLevel, StageScript.Instance.FarmData.GetMoneyMultiplier(FarmBoostCategories.Tree)), def.HarvestXp, detailValues, false);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest tree each"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        // Trees list the seasons they can be harvested in rather than an interval.
        FarmHelper.FormatSeasons(def.HarvestSeasons, detailValues);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);
        AddItemCount(def);
    }

    /// <summary>
    /// Animal rows: harvest earnings with the animal boost, harvest interval, feeding cost with
    /// food duration, resources and owned count.
    /// </summary>
    private void setAnimalDetails(AnimalDefinition def) {

        SelectedLevelProgress.enabled = true;
        uint itemLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = itemLevel.ToString();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        FarmHelper.FormatWinnings(def.GetHarvestMoney(itemLevel, StageScript.Instance.FarmData.GetMoneyMultiplier(FarmBoostCategories.Animal)), def.HarvestXp, detailValues, false);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest each"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        FarmHelper.FormatTime(def.HarvestInterval, detailValues);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Feed"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        // Feed row shows the feed cost and XP, a space, then FoodCapacity formatted as a time.
        FarmHelper.FormatWinnings(def.FeedMoney, def.FeedXp, detailValues, false);
        detailValues.Append(" ");
        FarmHelper.FormatTime(def.FoodCapacity, detailValues);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);
        AddItemCount(def);
    }

    /// <summary>
    /// Pond rows: big catch, small catch, fishing interval and catch rate, then the owned count;
    /// ponds add no resources row.
    /// </summary>
    private void setPondDetails(PondDefinition def) {

        SelectedLevelProgress.enabled = true;
        uint itemLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = itemLevel.ToString();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Big catch"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        // Read once so both catch rows use the same pond boost.
        float moneyMultiplier = StageScript.Instance.FarmData.GetMoneyMultiplier(FarmBoostCategories.Pond);
        FarmHelper.FormatWinnings(def.GetHarvestMoney(itemLevel, moneyMultiplier), def.HarvestXp, detailValues, false);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Small catch"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        // The small catch uses GetFailMoney but the same HarvestXp as the big catch.
        FarmHelper.FormatWinnings(def.GetFailMoney(itemLevel, moneyMultiplier), def.HarvestXp, detailValues, false);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Fish each"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        FarmHelper.FormatTime(def.FishInterval, detailValues);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Catch rate"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        // SuccessChance is printed as a bare number followed by "%".
        detailValues.AppendNumber(def.SuccessChance);
        detailValues.Append('%');

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemCount(def);
    }

    /// <summary>
    /// Flower rows: harvest earnings, harvest interval, resources and owned count.
    /// </summary>
    private void setFlowerDetails(FlowerDefinition def) {

        SelectedLevelProgress.enabled = true;
        uint itemLevel = StageScript.Instance.FarmData.GetItemLevel(def);
        SelectedLevelProgress.value = StageScript.Instance.FarmData.GetItemLevelProgress(def);
        SelectedLevelProgress.Label.text = itemLevel.ToString();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        // The value is computed at full growth, passing MaxGrowth with the level and the flower
        // boost.
        FarmHelper.FormatWinnings(def.GetHarvestMoney(def.MaxGrowth, itemLevel, StageScript.Instance.FarmData.GetMoneyMultiplier(FarmBoostCategories.Flower)), def.HarvestXp, detailValues, false);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Harvest each"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

        FarmHelper.FormatTime(def.MaxGrowth, detailValues);

        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        AddItemResource(def.Resource);
        AddItemCount(def);
    }

    /// <summary>
    /// Adds no rows; Decoration items show only the buy row, and buildings and houses call it
    /// before their own rows.
    /// </summary>
    private void setBaseBuildingDetails(BaseBuildingDefinition def) {
    }

    /// <summary>
    /// Fences add only a sprinkler description, and only when IsIrrigation is set.
    /// </summary>
    private void setFenceDetails(FenceDefinition def) {
        if (def.IsIrrigation) {
            addItemDescription(Localization.Get("SprinklerDescription"));
        }
    }

    /// <summary>
    /// Building rows depend on the interaction type. After them come the extra money, resource and
    /// storage rows, the owned count, and last any description text.
    /// </summary>
    private void setBuildingDetails(BuildingDefinition def) {

        setBaseBuildingDetails(def);
        String description = null;
        // Buildings with no interaction skip the switch and show only the shared rows further
        // down.
        if (def.Interaction != BuildingDefinition.BuildingInteractions.None) {
            // The default section is written first but still handles every interaction without its
            // own case below, such as harvest, trade, exchange and farmhand buildings.
            switch (def.Interaction) {
                default:
                    detailValues.Append("<align=left>");
                    // Interactions reaching default with no case here get no label text before the
                    // value.
                    switch (def.Interaction) {
                        case BuildingDefinition.BuildingInteractions.PeriodicHarvest: detailValues.Append(Localization.Get("Harvest")); break;
                        case BuildingDefinition.BuildingInteractions.PurchaseResources: detailValues.Append(Localization.Get("Buy goods")); break;
                        case BuildingDefinition.BuildingInteractions.SellResources: detailValues.Append(Localization.Get("Sell goods")); break;
                        case BuildingDefinition.BuildingInteractions.ExchangeResources: detailValues.Append(Localization.Get("Sell goods")); break;
                        case BuildingDefinition.BuildingInteractions.ExchangeCurrency: detailValues.Append(Localization.Get("Exchange")); break;
                        case BuildingDefinition.BuildingInteractions.Farmhand: detailValues.Append(Localization.Get("Payment")); break;
                    }
                    detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

                    // Periodic harvest money is scaled by the farm's money multiplier; exchange
                    // shows its money with no XP; all others show money and XP unscaled.
                    if (def.Interaction == BuildingDefinition.BuildingInteractions.PeriodicHarvest) {
                        FarmMoney money = def.InteractionMoney * StageScript.Instance.FarmData.MoneyMultiplier;
                        FarmHelper.FormatWinnings(money, 0, detailValues, false);

                    } else if (def.Interaction == BuildingDefinition.BuildingInteractions.ExchangeCurrency) {
                        FarmHelper.FormatWinnings(def.InteractionMoney, 0, detailValues, false);
                    } else {
                        FarmHelper.FormatWinnings(def.InteractionMoney, def.InteractionXp, detailValues, false);
                    }

                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();

                    // The interval row appears only for a positive interval; Farmhand labels it as
                    // a contract length.
                    if (def.InteractionInterval > 0) {
                        detailValues.Append("<align=left>");
                        switch (def.Interaction) {
                            case BuildingDefinition.BuildingInteractions.PeriodicHarvest:
                                detailValues.Append(Localization.Get("Harvest each"));
                                break;
                            case BuildingDefinition.BuildingInteractions.PurchaseResources:
                                detailValues.Append(Localization.Get("Trade each"));
                                break;
                            case BuildingDefinition.BuildingInteractions.SellResources:
                                detailValues.Append(Localization.Get("Trade each"));
                                break;
                            case BuildingDefinition.BuildingInteractions.ExchangeResources:
                            case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
                                detailValues.Append(Localization.Get("Trade each"));
                                break;
                            case BuildingDefinition.BuildingInteractions.Farmhand:
                                detailValues.Append(Localization.Get("Contract Length"));
                                break;
                        }
                        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

                        FarmHelper.FormatTime(def.InteractionInterval, detailValues);

                        detailValues.Append("<line-height=39px>");
                        detailValues.AppendLine();
                    }

                    // Farmhand buildings also get a description after the rows.
                    if (def.Interaction == BuildingDefinition.BuildingInteractions.Farmhand) {
                        description = Localization.Get("FarmhandDescription");
                    }
                    break;

                // Fuel stations show capacity and refill rate, each followed by the fuel snippet,
                // with "/s" after the rate.
                case BuildingDefinition.BuildingInteractions.RefillFuel:
                    detailValues.Append("<align=left>");
                    detailValues.Append(Localization.Get("Fuel capacity"));
                    detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

                    detailValues.AppendNumber(def.FuelCapacity);
                    detailValues.Append(Localization.GetSnippet("{Fuel}"));

                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();

                    detailValues.Append("<align=left>");
                    detailValues.Append(Localization.Get("Fuel generation"));
                    detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

                    detailValues.AppendNumber(def.FuelRefillRate);
                    detailValues.Append(Localization.GetSnippet("{Fuel}"));
                    detailValues.Append("/s");

                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();
                    break;

                case BuildingDefinition.BuildingInteractions.Teleport:
                    description = Localization.Get("TeleportDescription");
                    break;

                case BuildingDefinition.BuildingInteractions.PayFarmhands:
                    description = Localization.Get("PayFarmhandsDescription");
                    break;

                case BuildingDefinition.BuildingInteractions.Storage:
                    description = string.Format(Localization.Get("StorageDescription"), def.StorageCapacity);
                    break;

                case BuildingDefinition.BuildingInteractions.SellGold:
                    description = Localization.Get("SellGoldDescription");
                    break;

                // Feeders show capacity times the interval, such as "4 x" plus the formatted time,
                // and then a description.
                case BuildingDefinition.BuildingInteractions.Feeder:
                    detailValues.Append("<align=left>");
                    detailValues.Append(Localization.Get("Feed"));
                    detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

                    detailValues.AppendNumber(def.FeederCapacity);
                    detailValues.Append(" x ");
                    FarmHelper.FormatTime(def.InteractionInterval, detailValues);

                    detailValues.Append("<line-height=39px>");
                    detailValues.AppendLine();
                    description = Localization.Get("FeederDescription");
                    break;

                case BuildingDefinition.BuildingInteractions.BoostIncome:
                    // The category icon snippet gets " tint=1" inserted before its closing "/>",
                    // and the category name is appended; the result fills the description's
                    // placeholder.
                    description = string.Format(Localization.Get("BoostIncomeDescription"), FarmHelper.GetSnippet(def.FarmBoostCategory).Replace("/>", " tint=1/>") + " " + Localization.Get("Category" + def.FarmBoostCategory + "Name", false));
                    break;
                case BuildingDefinition.BuildingInteractions.ExtraStorage:
                    description = string.Format(Localization.Get("ExtraStorageDescription"), 50);
                    break;
            }
        }

        // Any building with non-zero second money gets a "Receive" row using the main interaction
        // XP.
        if (def.InteractionMoney2 != FarmMoney.zero) {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Receive"));
            detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

            FarmHelper.FormatWinnings(def.InteractionMoney2, def.InteractionXp, detailValues, false);

            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }


        // A resource row is added only when the list exists and is non-empty.
        if (def.ResourceVariation != null && def.ResourceVariation.Count > 0) {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Resources"));
            detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

            // The switch picks how the resources print: exchange, sell, or any other interaction.
            // The order of the cases does not matter; default still covers only unmatched values.
            switch (def.Interaction) {
                case BuildingDefinition.BuildingInteractions.ExchangeResources:
                    // Exchange prints the first two entries, the first with an extra true flag,
                    // separated by a space.
                    FarmResource res = def.ResourceVariation[0];
                    res.ToString(detailValues, true, true);
                    detailValues.Append(' ');
                    res = def.ResourceVariation[1];
                    res.ToString(detailValues, true);
                    break;
                default:
                    for (int i = 0; i < def.ResourceVariation.Count; ++i) {
                        def.ResourceVariation[i].ToString(detailValues, true);
                        if (i < def.ResourceVariation.Count - 1) {
                            detailValues.Append(' ');
                        }
                    }
                    break;
                // Sell prints every entry with the extra true flag. The other interactions print
                // entries with one flag, and both loops put spaces only between entries.
                case BuildingDefinition.BuildingInteractions.SellResources:
                    for (int i = 0; i < def.ResourceVariation.Count; ++i) {
                        def.ResourceVariation[i].ToString(detailValues, true, true);
                        if (i < def.ResourceVariation.Count - 1) {
                            detailValues.Append(' ');
                        }
                    }
                    break;
            }
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }

        // Storage contents are listed space-separated, only when the list is non-empty.
        if (def.Storage != null && def.Storage.Count > 0) {
            detailValues.Append("<align=left>");
            detailValues.Append(Localization.Get("Storage"));
            detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");

            for (int i = 0; i < def.Storage.Count; ++i) {
                def.Storage[i].ToString(detailValues);
                if (i < def.Storage.Count - 1) {
                    detailValues.Append(' ');
                }
            }

            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }

        // The count row and description come after all value rows, so the description ends the
        // pane.
        AddItemCount(def);
        if (description != null) {
            addItemDescription(description);
        }
    }


    /// <summary>
    /// House rows: number of construction stages, price and XP per stage, and stage interval, then
    /// the house description.
    /// </summary>
    private void setHouseDetails(HouseDefinition def) {

        setBaseBuildingDetails(def);
        detailValues.Append("<align=left>");

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Construction Stages"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");
        detailValues.AppendNumber(def.ConstructionSteps);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Stage Price"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");
        // The price and XP shown are the base values of a single stage.
        FarmHelper.FormatWinnings(def.ConstructionStepBasePrice, def.ConstructionStepBaseXp, detailValues, false);
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        detailValues.Append("<align=left>");
        detailValues.Append(Localization.Get("Stage Interval"));
        detailValues.Append("<line-height=1px>" + "\n" + "<align=right>");
        // The third argument, false, is passed to FormatTime for the interval.
        FarmHelper.FormatTime(def.ConstructionStepInterval, detailValues, false);
        detailValues.Append("<line-height=39px>");

        addItemDescription(Localization.Get("HouseDescription"));


    }

    /// <summary>
    /// Rebuilds the 3D preview: it replaces the model and floor, silences the model, lays floor
    /// tiles under it, aims the camera, re-skins locked items and rings the floor with grass.
    /// </summary>
    private void Update3DPreview(ShopItemDefinition item) {
        FarmItemDefinition fiDef = (FarmItemDefinition)item;
        ShopResourceDefinition def = ShopManager.GetResources(fiDef);
        // The dedicated preview prefab is used when set; otherwise the normal placement prefab is
        // shown.
        GameObject prefab = def.PreviewPrefab != null ? def.PreviewPrefab : def.Prefab;

        // The previous model and floor are destroyed first, so switching items does not stack
        // previews.
        UnityEngine.Object.Destroy(itemPreviewPanel.previewGO);
        UnityEngine.Object.Destroy(itemPreviewPanel.floorGO);

        // The new copy is a full prefab instance, so the following steps mute its effects.
        itemPreviewPanel.previewGO = UnityEngine.Object.Instantiate(prefab);

        // Particles, lights and sounds in the copy are stopped, disabled or silenced so the
        // preview does not play effects.
        ParticleSystem[] particles = itemPreviewPanel.previewGO.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in particles) {
            particle.Stop();
        }

        Light[] lights = itemPreviewPanel.previewGO.GetComponentsInChildren<Light>();
        foreach (Light light in lights) {
            light.enabled = false;
        }

        AudioSource[] audioSources = itemPreviewPanel.previewGO.GetComponentsInChildren<AudioSource>();
        foreach (AudioSource audioSource in audioSources) {
            audioSource.Stop();
            audioSource.volume = 0;
        }
        UnlockState unlockState = StageScript.Instance.FarmData.IsUnlocked(fiDef);

        // The model takes the camera target's layer and is parented to the preview panel at its
        // origin.
        itemPreviewPanel.previewGO.SetLayerRecursive(itemPreviewPanel.cameraTarget.gameObject.layer);
        itemPreviewPanel.previewGO.transform.SetParent(itemPreviewPanel.gameObject.transform);
        itemPreviewPanel.previewGO.transform.localPosition = Vector3.zero;

        // A fresh root for the floor tiles; the grass ring is later added under it, so it is
        // removed with the floor.
        itemPreviewPanel.floorGO = new GameObject("Floor");
        itemPreviewPanel.floorGO.transform.parent = itemPreviewPanel.gameObject.transform;
        itemPreviewPanel.floorGO.transform.localPosition = Vector3.zero;

        // Footprint size, 1x1 unless a branch below changes it; the grass ring at the end uses the
        // final values.
        int sizeX = 1;
        int sizeZ = 1;
        // Buildings lay their FloorType under their whole footprint; the LowGrass value is always
        // replaced by FloorType.
        if (item is BaseBuildingDefinition) {
            BaseBuildingDefinition building = item as BaseBuildingDefinition;
            sizeX = building.Size.x;
            sizeZ = building.Size.y;
            FarmTileViewState floor = FarmTileViewState.LowGrass;
            floor = building.FloorType;

            // For each tile, the neighbour flags say which sides and corners lie inside the
            // footprint, so edge and corner tiles can take matching pieces.
            for (int x = 0; x < sizeX; ++x) {
                for (int z = 0; z < sizeZ; ++z) {
                    bool hasSameTop = z < sizeZ - 1;
                    bool hasSameLeft = x > 0;
                    bool hasSameBot = z > 0;
                    bool hasSameRight = x < sizeX - 1;

                    // The eight flags run top-left, top, top-right, left, right, bottom-left,
                    // bottom, bottom-right, judging by how each is built.
                    TileGroup tileGroup = new TileGroup(
                        hasSameTop && hasSameLeft,
                         hasSameTop,
                        hasSameTop && hasSameRight,

                         hasSameLeft,
                         hasSameRight,

                         hasSameBot && hasSameLeft,
                         hasSameBot,
                         hasSameBot && hasSameRight
                     );
                    GameObject go = FarmTileViewManager.Instance.GetTile(floor, tileGroup, itemPreviewPanel.floorGO.transform);
                    // Tiles are 2 units apart and centred on the origin: the position is 2x -
                    // (sizeX - 1), so a width of 3 puts tiles at -2, 0 and 2.
                    go.transform.localPosition = GameMath._X0Y(new Int2(x, z) * 2f - new Int2(sizeX - 1, sizeZ - 1) * 2f * 0.5f);
                }
            }
            // The camera pulls back with the footprint diagonal: a 2x2 building has magnitude
            // about 2.83, giving a distance of about 5.83.
            itemPreviewPanel.camera.Distance = building.Size.ToVector2().magnitude * 0.5f * 2f + 3;
            itemPreviewPanel.camera.Pitch = 10;
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1f, 0);

            // A building view component, if present, is initialised with null arguments.
            BaseBuildingView bbv = itemPreviewPanel.previewGO.GetComponent<BaseBuildingView>();
            if (bbv != null)
                bbv.Init(null, null);

        } else if (item is PondDefinition) {
            // Ponds always show a fixed 2x2 pond floor, with the same neighbour flags and centring
            // as buildings.
            sizeX = 2;
            sizeZ = 2;
            for (int x = 0; x < sizeX; ++x) {
                for (int z = 0; z < sizeZ; ++z) {
                    TileGroup tileGroup = new TileGroup(
                        x > 0 && z < sizeZ - 1,
                        z < sizeZ - 1,
                        x < sizeX - 1 && z < sizeZ - 1,

                        x > 0,
                        x < sizeX - 1,

                        x > 0 && z > 0,
                        z > 0,
                        x < sizeX - 1 && z > 0
                        );
                    GameObject go = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Pond, tileGroup, itemPreviewPanel.floorGO.transform);
                    go.transform.localPosition = GameMath._X0Y(new Int2(x, z) * 2f - new Int2(sizeX - 1, sizeZ - 1) * 2f * 0.5f);
                }
            }
            itemPreviewPanel.camera.Distance = 3;
            itemPreviewPanel.camera.Pitch = 10;
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.25f, 0);

        } else if (item is FenceDefinition) {
            // Fences stand on two plain grass tiles in a column, with no neighbour flags.
            sizeZ = 2;
            for (int z = 0; z < sizeZ; ++z) {
                GameObject go = FarmTileViewManager.Instance.GetTile(FarmTileViewState.LowGrass, itemPreviewPanel.floorGO.transform);
                // With sizeZ of 2, the tile centres land at z = -1 and z = 1.
                go.transform.localPosition = GameMath._X0Y(new Int2(0, z) * 2f - new Int2(0, sizeZ - 1) * 2f * 0.5f);
            }
            itemPreviewPanel.camera.Distance = 3;
            itemPreviewPanel.camera.Pitch = 10;
            // The fence model is moved off the origin after being placed at zero.
            itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0f, 1);
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.5f, 0);


        } else {
            // Any other item gets one tile and camera settings chosen by category, with grass,
            // distance 3, height 0.5 and pitch 10 as defaults.
            FarmTileViewState floor = FarmTileViewState.Grass;
            float nCameraDistance = 3f, nCameraTargetHeight = 0.5f;
            float nCameraPitch = 10;

            // Animals may use dirt, crops a plowed tile, flowers a planter; roads and trees use
            // their own floor type, and trees also get a higher, farther camera.
            switch (fiDef.Category) {
                case ShopItemType.Animal:
                    floor = (((AnimalDefinition)item).UseDirtTile ? FarmTileViewState.Dirt : FarmTileViewState.Grass);
                    break;
                case ShopItemType.Crop:
                    floor = FarmTileViewState.Plow;
                    break;
                case ShopItemType.Flower:
                    floor = FarmTileViewState.Planter;
                    break;

                case ShopItemType.Fence:
                    floor = FarmTileViewState.Grass;
                    break;
                case ShopItemType.Road:
                    floor = ((RoadDefinition)fiDef).FloorType;
                    nCameraTargetHeight = 0.25f;
                    break;
                case ShopItemType.Pond:
                    floor = FarmTileViewState.Pond;
                    nCameraTargetHeight = 0.25f;
                    break;
                case ShopItemType.Tree:
                    floor = ((TreeDefinition)fiDef).FloorType;
                    nCameraTargetHeight = 1.25f;
                    nCameraDistance = 4.5f;
                    nCameraPitch = 5;
                    break;
            }

            GameObject tileGO = FarmTileViewManager.Instance.GetTile(floor, itemPreviewPanel.floorGO.transform);
            tileGO.transform.localPosition = Vector3.zero;

            itemPreviewPanel.camera.Distance = nCameraDistance;
            itemPreviewPanel.camera.Pitch = nCameraPitch;
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, nCameraTargetHeight, 0);
        }

        // Items hidden by a level lock are shown with the locked look: each material becomes a
        // copy of LockedMaterial carrying the original main texture.
        var lockState = unlockState == UnlockState.Locked_Level || unlockState == UnlockState.Locked_ItemLevel;
        if (lockState) {
            int mainTex = Shader.PropertyToID("_MainTex");

            MeshRenderer[] previewMesh = itemPreviewPanel.previewGO.GetComponentsInChildren<MeshRenderer>();

            foreach (var mesh in previewMesh) {
                // materials returns copies, so the array is edited and written back after the
                // loop.
                var materials = mesh.materials;

                for (int i = 0; i < materials.Length; ++i) {
                    // A new material is made for each slot; a slot without _MainTex gets the
                    // locked material with no texture copied.
                    var newMaterial = new Material(LockedMaterial);
                    if (materials[i].HasProperty(mainTex)) {
                        var albedo = materials[i].GetTexture(mainTex);
                        if (albedo == null) {
                            Debug.LogWarning("Albedo is null!");
                        }
                        newMaterial.SetTexture(mainTex, albedo);
                    }
                    materials[i] = newMaterial;
                }
                mesh.materials = materials;
            }
            // Skinned meshes get the same material swap as the plain meshes above.
            SkinnedMeshRenderer[] previewSkinnedMesh = itemPreviewPanel.previewGO.GetComponentsInChildren<SkinnedMeshRenderer>();


            foreach (var mesh in previewSkinnedMesh) {
                var materials = mesh.materials;
                for (int i = 0; i < materials.Length; ++i) {
                    var newMaterial = new Material(LockedMaterial);
                    if (materials[i].HasProperty(mainTex)) {
                        var albedo = materials[i].GetTexture(mainTex);
                        if (albedo == null) {
                            Debug.LogWarning("Albedo is null!");
                        }
                        newMaterial.SetTexture(mainTex, albedo);
                    }
                    materials[i] = newMaterial;
                }
                mesh.materials = materials;
            }
        }

        // Builds a one-tile ring of grass around the footprint under its own root so its shadows
        // can be turned off as one group.
        GameObject grassEffect = new GameObject("GrassRoot");
        grassEffect.transform.parent = itemPreviewPanel.floorGO.transform;
        grassEffect.transform.Reset();

        // Top and bottom rows run from x = -1 to sizeX, so they include the corners; a 1x1 item
        // gets 3 + 3 tiles here.
        for (int x = -1; x < sizeX + 1; ++x) {
            //Top
            int z = sizeZ;
            // Top-row flags point down and sideways toward the footprint, so the grass edge faces
            // the item.
            TileGroup tileGroup = new TileGroup(false, false, false,
                x >= 0, x < sizeX,
                x == 0, x == -1 || x == sizeX, x == sizeX - 1
             );
            GameObject go = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tileGroup, grassEffect.transform);

            go.transform.localPosition = GameMath._X0Y(new Int2(x, z) * 2f - new Int2(sizeX - 1, sizeZ - 1) * 2f * 0.5f);
            //Bottom
            z = -1;
            // Bottom-row flags mirror the top row, pointing up toward the footprint.
            tileGroup = new TileGroup(
                x == 0, x == -1 || x == sizeX, x == sizeX - 1,
                x >= 0, x < sizeX,
                false, false, false
             );
            go = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tileGroup, grassEffect.transform);
            go.transform.localPosition = GameMath._X0Y(new Int2(x, z) * 2f - new Int2(sizeX - 1, sizeZ - 1) * 2f * 0.5f);
        }
        // Left and right columns cover only z = 0 to sizeZ - 1 because the corners are already
        // placed; a 1x1 item adds 2, for 8 in all.
        for (int z = 0; z < sizeZ; ++z) {
            //Left
            int x = -1;
            TileGroup tileGroup = new TileGroup(
                false, true, z == sizeZ - 1,
                false, false,
                false, true, z == 0
                );
            GameObject go = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tileGroup, grassEffect.transform);
            go.transform.localPosition = GameMath._X0Y(new Int2(x, z) * 2f - new Int2(sizeX - 1, sizeZ - 1) * 2f * 0.5f);
            //Right
            x = sizeX;
            tileGroup = new TileGroup(
                z == sizeZ - 1, true, false,
                false, false,
                z == 0, true, false
                );
            go = FarmTileViewManager.Instance.GetTile(FarmTileViewState.Grass, tileGroup, grassEffect.transform);
            go.transform.localPosition = GameMath._X0Y(new Int2(x, z) * 2f - new Int2(sizeX - 1, sizeZ - 1) * 2f * 0.5f);
        }

        // Shadow casting is turned off for the grass ring.
        Renderer[] renderers = grassEffect.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers) {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // The layer is set here, after the grass ring is parented, so the floor tiles and the ring
        // both take the camera target's layer.
        itemPreviewPanel.floorGO.SetLayerRecursive(itemPreviewPanel.cameraTarget.gameObject.layer);
    }
}
