/*
 * Drives the house shop panel: it lists house items and room materials (walls, floors, doors) by
 * category, shows their buy buttons and detail text, and builds a 3D preview of the selected
 * entry. The panel is created once and reused, because Push reactivates the cached instance and
 * DoDestroy only hides it. Chosen category, remembered item and per-category sort order are
 * static, so they carry over between openings. Furniture and other house items go through the base
 * shop's buy flow. Room materials are bought through a confirmation dialog that applies the
 * material to the room the player is standing in.
 */
using System.Collections.Generic;
using System.Text;
using Logic;
using Logic.Events;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.House;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Lorrevia.Utils;

public class HouseShopHud : BaseShopHud
{
    #region variables

    /// <summary>
    /// Cached panel object shared by every Push call; it stays non-null after closing because
    /// DoDestroy deactivates the object instead of destroying it.
    /// </summary>
    private static GameObject instance;

    /// <summary>
    /// One sort order per shop category, indexed by category number (0 to 8) and kept across
    /// openings because the array is static.
    /// </summary>
    static SortBy[] sortMethods = new SortBy[9];

    #endregion



    /// <summary>
    /// Opens the house shop for the given player and returns the panel object. The first call loads
    /// the panel from its resource path, and later calls reuse the cached one. Unity's overloaded
    /// == also treats a destroyed object as null, so a destroyed panel would be loaded again.
    /// </summary>
    public static GameObject Push(LocalPlayerScript player)
    {
        if (instance == null)
        {
            instance = StageScript.Instance.PushPanel("UI/Game/ShopHouse", player);
            instance.GetComponent<HouseShopHud>().SetPlayer(player);
        }
        else
        {
            // Reuse path: running coroutines are stopped, the object is reactivated and Start is
            // called by hand so the panel re-initialises before being pushed again.
            var hud = instance.GetComponent<HouseShopHud>();
            hud.StopAllCoroutines();
            hud.gameObject.SetActive(true);
            hud.Start(); // note: currently the object isn't destroyed on the way out (this may change in the future).
            hud.SetPlayer(player);
            StageScript.Instance.PushPanel(instance, player);
        }

        return instance;
    }





    /// <summary>
    /// Closing only hides the panel and its preview panel, which keeps the cached instance in Push
    /// valid for the next opening.
    /// </summary>
    protected override void DoDestroy()
    {
        clearItemPreviewPanel();
        gameObject.SetActive(false);
        itemPreviewPanel.gameObject.SetActive(false);
    }
    /// <summary>
    /// Walls, Floors and Doors read from the room-material lists; every other category reads house
    /// items filtered by that category. The default label comes first, but C# still matches the
    /// named cases first.
    /// </summary>
    protected override IEnumerable<ShopItemDefinition> GetItemEnum(int categoryIndex)
    {
        switch ((HouseShopCategory)categoryIndex)
        {
            default:
                foreach (var houseItem in ShopManager.GetHouseItemEnum((HouseShopCategory)categoryIndex))
                    yield return houseItem;
                break;
            case HouseShopCategory.Walls:
                foreach (var houseItem in ShopManager.GetHouseMaterialEnum(HouseMaterialType.Wall))
                    yield return houseItem;
                break;
            case HouseShopCategory.Floors:
                foreach (var houseItem in ShopManager.GetHouseMaterialEnum(HouseMaterialType.Floor))
                    yield return houseItem;
                break;
            case HouseShopCategory.Doors:
                foreach (var houseItem in ShopManager.GetHouseMaterialEnum(HouseMaterialType.Door))
                    yield return houseItem;
                break;
        }
    }
    /// <summary>
    /// Indices outside 0 to 8 fall back to LevelAsc. This includes the 9 that ToCategoryIndex
    /// returns for unknown item types.
    /// </summary>
    protected override SortBy GetSortMethod(int categoryIndex)
    {
        if (categoryIndex < 0 || categoryIndex >= 9)
            return SortBy.LevelAsc;
        return sortMethods[categoryIndex];
    }
    /// <summary>
    /// Out-of-range indices are ignored, so the static array is never written past its nine slots.
    /// </summary>
    protected override void SetSortMethod(SortBy sortMethod, int categoryIndex)
    {
        if (categoryIndex < 0 || categoryIndex >= 9)
            return;
        sortMethods[categoryIndex] = sortMethod;
    }
    /// <summary>
    /// Availability and time-based sorts are never offered in this shop, in any category; the
    /// category index is not consulted.
    /// </summary>
    protected override bool IsValidSortMethod(SortBy sortMethod, int categoryIndex)
    {
        switch (sortMethod)
        {
            case SortBy.Available:
            case SortBy.TimeAsc:
            case SortBy.TimeDesc:
                return false;
            default:
                return true;
        }
    }



    #region Categories
    /// <summary>
    /// Records the chosen category statically so the next opening of the panel starts on it again.
    /// </summary>
    protected override void SetCategory(int category)
    {
        base.SetCategory(category);
        currentCategory = (HouseShopCategory)category;
    }
    /// <summary>
    /// Static entry point for choosing the starting category from elsewhere. A remembered item from
    /// another category is dropped so the panel does not open on an item its category does not
    /// list.
    /// </summary>
    public static void SetCategory(HouseShopCategory category)
    {
        currentCategory = category;
        if (currentItem != null && currentItem.ShopCategory != currentCategory)
        {
            currentItem = null;
        }
    }


    /// <summary>
    /// Category the panel opens on; it starts at Tools until a category is chosen.
    /// </summary>
    static HouseShopCategory currentCategory = HouseShopCategory.Tools;
    #endregion




    /// <summary>
    /// Only house items are remembered statically; for a room material the cast yields null, so a
    /// material selection is not restored on the next opening.
    /// </summary>
    protected override void SetCurrentItem(ShopItemDefinition shopItem)
    {
        currentItem = shopItem as HouseItemDefinition;

        base.SetCurrentItem(shopItem);
    }
    /// <summary>
    /// Item restored as the selection when the panel opens again, read in setInitialCategory.
    /// </summary>
    static HouseItemDefinition currentItem = null;



    /// <summary>
    /// Restores the remembered item into the base class before switching to the remembered
    /// category.
    /// </summary>
    protected override void setInitialCategory()
    {
        base.currentItem = currentItem;
        setCategory((int)currentCategory, true);
    }










    /// <summary>
    /// House items are checked against the player's house data. Any other entry, such as a room
    /// material, reports no failure here; its real check happens when SetHouseRoomMaterial runs
    /// after confirmation.
    /// </summary>
    protected override bool CanBuy(ShopItemDefinition shopItem, out FailedActionReason failReason)
    {



        if (shopItem is HouseItemDefinition)
        {
            return StageScript.Instance.FarmData.CanBuy(player, (HouseItemDefinition)shopItem, player.House.HouseData, out _, out failReason);
        }
        else
        {
            failReason = FailedActionReason.None;
            return true;
        }
    }
    public override int CategoryCount => 9;




    /// <summary>
    /// Room materials open a purchase confirmation instead of the base selection flow. The first
    /// format argument is the material-type snippet (given a tint attribute by inserting " tint=1"
    /// before its closing "/&gt;") and localized name, coloured red; the second is the price.
    /// </summary>
    protected override void SelectItem(ShopItemDefinition item)//other menus 
    {
        if (item is HouseRoomMaterialDefinition)
        {
            var mat = (HouseRoomMaterialDefinition)item;
            var price = StageScript.Instance.FarmData.GetPrice(item);
            PanelManager.Instance.ShowDialog(Localization.Get("PurchaseConfirmTitle"),
                            string.Format(Localization.Get("PurchaseConfirmText"),
                            "<color=#AB1836>" + FarmHelper.GetSnippet(mat.Category).Replace("/>", " tint=1/>") + " " + Localization.Get(item.FullId) + "</color>", price.ToString()),
                            false,
                            b => OnPurchaseMaterialDialog(mat, b));
        }
        else
        {
            base.SelectItem(item);
        }
    }
    /// <summary>
    /// Applies a confirmed material to the room of the tile the player is on. Missing house or tile
    /// reports NoTile; otherwise the reason comes from SetHouseRoomMaterial. On success the
    /// selection is cleared at the end of the frame and the panel is popped; on failure a message
    /// box names the reason.
    /// </summary>
    void OnPurchaseMaterialDialog(HouseRoomMaterialDefinition material, bool confirm)
    {
        if (!confirm)
        {
            return;
        }

        FailedActionReason reason;
        bool success = false;
        var tileId = player.CurrentHouseTileId;
        var house = player.House;
        if (house != null)
        {
            // The tile gives the room index, so the material covers the whole room the player
            // stands in, not just one tile.
            var tile = house.HouseData.ChunkDefinition.GetTileDefinition(tileId);
            if (tile != null)
            {
                if (player.SetHouseRoomMaterial(house, tile.RoomIndex, material, out reason))
                {
                    success = true;
                }
            }
            else
            {
                reason = FailedActionReason.NoTile;
            }
        }
        else
        {
            reason = FailedActionReason.NoTile;
        }

        if (success)
        {
            // The clear is deferred to the end of the frame, so the panel Pop below runs first.
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => ChangeSelectedItem(null)));
            PanelManager.Instance.Pop();
        }
        else
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("CantSelectItem"), string.Format(Localization.Get("CantSelectItem_Text"), FarmHelper.Localize(reason)));
        }
    }






    /// <summary>
    /// Passing a room material gives null after the cast, which clears the player's selected house
    /// item.
    /// </summary>
    protected override void ChangeSelectedItem(ShopItemDefinition shopItem)
    {
        player.ChangeHouseSelectedItem(shopItem as HouseItemDefinition);
    }








    /// <summary>
    /// Builds a key such as "CategoryToolsName" from the enum name; the false argument is passed
    /// through as is.
    /// </summary>
    protected override string GetCategoryName(int categoryIndex)
    {
        return Localization.Get("Category" + ((HouseShopCategory)categoryIndex) + "Name", false);
    }
    /// <summary>
    /// Walls, floors and doors map to 6, 7 and 8, and an unknown material type falls back to 6. Any
    /// other item type returns 9, which equals CategoryCount and lies outside the valid range.
    /// </summary>
    protected override int ToCategoryIndex(ShopItemDefinition shopItem)
    {
        if (shopItem is HouseItemDefinition)
        {
            return (int)((HouseItemDefinition)shopItem).ShopCategory;
        }
        else if (shopItem is HouseRoomMaterialDefinition)
        {
            switch (((HouseRoomMaterialDefinition)shopItem).Category)
            {
                case HouseMaterialType.Wall: return 6;
                case HouseMaterialType.Floor: return 7;
                case HouseMaterialType.Door: return 8;
                default:
                    return 6;
            }
        }
        else
        {
            return 9;
        }
    }
    /// <summary>
    /// Counts use the same sources as GetItemEnum for each category, so the count and the listed
    /// items match.
    /// </summary>
    protected override int GetItemCount(int categoryIndex)
    {
        switch ((HouseShopCategory)categoryIndex)
        {
            default:
                return ShopManager.GetHouseItemCount((HouseShopCategory)categoryIndex);
            case HouseShopCategory.Walls:
                return ShopManager.GetHouseMaterialCount(HouseMaterialType.Wall);
            case HouseShopCategory.Floors:
                return ShopManager.GetHouseMaterialCount(HouseMaterialType.Floor);
            case HouseShopCategory.Doors:
                return ShopManager.GetHouseMaterialCount(HouseMaterialType.Door);
        }
    }
    /// <summary>
    /// Sends each type to its own overload. Unknown types get no sprite, no notification, the base
    /// package and a button that cannot be bought.
    /// </summary>
    protected override void GetButtonData(ShopItemDefinition item, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite, out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package)
    {
        if (item is HouseItemDefinition)
        {
            GetButtonData((HouseItemDefinition)item, unlockState, buttonInstance, sb, out sprite, out canBePlanted, out notification, out package);
        }
        else if (item is HouseRoomMaterialDefinition)
        {
            GetButtonData((HouseRoomMaterialDefinition)item, unlockState, buttonInstance, sb, out sprite, out canBePlanted, out notification, out package);
        }
        else
        {
            notification = NotificationIcon.None;
            package = ExpansionPackage.Base;
            sprite = null;
            canBePlanted = false;
        }
    }




    /// <summary>
    /// canBePlanted ends up true only when the material is unlocked and affordable. The text
    /// builder receives the price, the required level, or a locked snippet. The package becomes
    /// Event when the event exists and DLC when the DLC exists, and the DLC check runs last, so DLC
    /// wins when both apply.
    /// </summary>
    void GetButtonData(HouseRoomMaterialDefinition houseItem, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite, out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package)
    {
        canBePlanted = unlockState == UnlockState.Unlocked;
        sprite = SpriteLibrary.GetSprite(houseItem.SpriteId);
        package = ExpansionPackage.Base;

        if (houseItem.IsEventItem || houseItem.IsEventReward)
        {
            var ev = EventManager.GetEvent(houseItem.SeasonalEvent);
            if (ev != null)
                package = ExpansionPackage.Event;
        }
        if (houseItem.RequiresDLC)
        {
            var dlc = DLCManager.GetDLC(houseItem.RequiredDLC);
            if (dlc != null)
                package = ExpansionPackage.DLC;
        }



        if (canBePlanted)
        {
            // The price is written even when CanPay fails, so an unaffordable item still shows its
            // cost.
            canBePlanted &= StageScript.Instance.FarmData.CanPay(houseItem, out var price, out _);
            price.ToString(sb);
        }
        else if (unlockState == UnlockState.Locked_Level)
        {
            sb.AppendNumber(houseItem.MinLevel); sb.Append(Localization.GetSnippet("{Level}"));
        }
        else
        {
            sb.Append(Localization.GetSnippet("{Locked}"));
        }

        // The "new" badge appears only for unlocked items the player has not yet viewed.
        if (!StageScript.Instance.FarmData.IsItemVisited(houseItem) && unlockState == UnlockState.Unlocked)
            notification = NotificationIcon.New;
        else
            notification = NotificationIcon.None;

    }




    /// <summary>
    /// Same rules as the material overload: canBePlanted needs unlocked and affordable, the label
    /// shows price, level or locked, DLC overrides Event, and unseen unlocked items are marked new.
    /// </summary>
    void GetButtonData(HouseItemDefinition houseItem, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite, out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package)
    {
        canBePlanted = unlockState == UnlockState.Unlocked;
        sprite = SpriteLibrary.GetSprite(houseItem.SpriteId);
        package = ExpansionPackage.Base;

        if (houseItem.IsEventItem || houseItem.IsEventReward)
        {
            var ev = EventManager.GetEvent(houseItem.SeasonalEvent);
            if (ev != null)
                package = ExpansionPackage.Event;
        }
        if (houseItem.RequiresDLC)
        {
            var dlc = DLCManager.GetDLC(houseItem.RequiredDLC);
            if (dlc != null)
                package = ExpansionPackage.DLC;
        }



        if (canBePlanted)
        {
            canBePlanted &= StageScript.Instance.FarmData.CanPay(houseItem, out var price, out _);
            price.ToString(sb);
        }
        else if (unlockState == UnlockState.Locked_Level)
        {
            sb.AppendNumber(houseItem.MinLevel); sb.Append(Localization.GetSnippet("{Level}"));
        }
        else
        {
            sb.Append(Localization.GetSnippet("{Locked}"));
        }

        if (!StageScript.Instance.FarmData.IsItemVisited(houseItem) && unlockState == UnlockState.Unlocked)
            notification = NotificationIcon.New;
        else
            notification = NotificationIcon.None;

    }


    #region ItemPreviewPanel
    /// <summary>
    /// Entries of any other type leave the preview panel unchanged.
    /// </summary>
    protected override void setItemPreviewPanel(ShopItemDefinition item)
    {
        if (item is HouseItemDefinition)
        {
            setItemPreviewPanel((HouseItemDefinition)item);
        }
        else if (item is HouseRoomMaterialDefinition)
        {
            setItemPreviewPanel((HouseRoomMaterialDefinition)item);
        }
    }



    /// <summary>
    /// Only the two level locks count as locked here, so any other unlock state still shows the
    /// real name and price. For an unlocked material, the builder gets a left-aligned "Buy" (red
    /// when unaffordable) followed by the right-aligned price and XP.
    /// </summary>
    void setItemPreviewPanel(HouseRoomMaterialDefinition houseItem)
    {
        var state = StageScript.Instance.FarmData.IsUnlocked(houseItem);
        bool unlocked = state != UnlockState.Locked_ItemLevel && state != UnlockState.Locked_Level;
        SelectedNameLabel.text = unlocked ? Localization.Get(houseItem.FullId) : Localization.Get("LockedItemName");
        SelectedLevelProgress.enabled = false;

        FailedActionReason failReason = FailedActionReason.None;
        // Clears the shared builder so text from the previous selection does not carry over.
        detailValues.Length = 0;

        if (!unlocked)
        {
            ShowItemLockedText(houseItem);
        }
        else
        {
            // From here the flag means "affordable" and only decides whether "Buy" is coloured
            // red.
            unlocked = StageScript.Instance.FarmData.CanPay(houseItem, out var price, out failReason);
            detailValues.Append("<align=left>");

            if (!unlocked) { detailValues.Append(DetailRedTag); }
            detailValues.Append(Localization.Get("Buy"));
            if (!unlocked) { detailValues.Append("</color>"); }

            // The 1px line height puts the right-aligned price on the same visual line as "Buy";
            // the 39px reset below gives the following lines normal spacing.
            detailValues.Append("<line-height=1px>\n<align=right>");
            FarmHelper.FormatWinnings(
                price,
                houseItem.BuyXp,
                detailValues);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();
        }



        FarmHelper.SetLabelText(DetailValuesLabel, detailValues);

        Update3DPreview(houseItem);
    }


    /// <summary>
    /// Same text layout as the material overload, for house items. Decoration and Tools items also
    /// pass through setBaseFurnitureDetails after the price line.
    /// </summary>
    void setItemPreviewPanel(HouseItemDefinition houseItem)
    {
        var state = StageScript.Instance.FarmData.IsUnlocked(houseItem);
        bool unlocked = state != UnlockState.Locked_ItemLevel && state != UnlockState.Locked_Level;
        SelectedNameLabel.text = unlocked ? Localization.Get(houseItem.FullId) : Localization.Get("LockedItemName");
        SelectedLevelProgress.enabled = false;


        FailedActionReason failReason = FailedActionReason.None;
        detailValues.Length = 0;

        if (!unlocked)
        {
            ShowItemLockedText(houseItem);
        }
        else
        {
            unlocked = StageScript.Instance.FarmData.CanPay(houseItem, out var price, out failReason);
            detailValues.Append("<align=left>");

            if (!unlocked) { detailValues.Append(DetailRedTag); }
            detailValues.Append(Localization.Get("Buy"));
            if (!unlocked) { detailValues.Append("</color>"); }

            detailValues.Append("<line-height=1px>\n<align=right>");
            FarmHelper.FormatWinnings(
                price,
                houseItem.BuyXp,
                detailValues);
            detailValues.Append("<line-height=39px>");
            detailValues.AppendLine();


            switch (houseItem.Category)
            {
                case HouseItemType.Decoration: setBaseFurnitureDetails(houseItem); break;
                case HouseItemType.Tools: setBaseFurnitureDetails(houseItem); break;
            }
        }



        FarmHelper.SetLabelText(DetailValuesLabel, detailValues);

        Update3DPreview(houseItem);
    }


    private void setBaseFurnitureDetails(HouseItemDefinition def)
    {
    }
    /// <summary>
    /// The preview scene is spawned 10 units above and 10 units ahead of the player in world space,
    /// presumably away from the visible play area.
    /// </summary>
    protected override GameObject LoadPreviewPanelGameObject()
    {
        var prefab = ShopManager.LoadResourceGameObject("base", "ItemPreviewHouse", string.Empty);
        var result = Instantiate(prefab);
        result.transform.position = StageScript.Instance.Player.transform.position + new Vector3(0, 10, 10);
        return result;
    }

    private void LogAnimators(Animator animator)
    {
        Debug.Log("Preview animator: " + animator.name);
    }

    /// <summary>
    /// Replaces the preview object with the item's preview prefab, or its normal prefab when it has
    /// none. Effects, lights and sound are silenced, and locked items are recoloured. The object is
    /// then placed and the camera framed by item type, and the preview room takes the floor and
    /// wall materials of the room the player is in.
    /// </summary>
    private void Update3DPreview(HouseItemDefinition houseItem)
    {
        var resources = ShopManager.GetResources<HouseResourceDefinition>(houseItem);
        var prefab = resources.PreviewPrefab != null ? resources.PreviewPrefab : resources.Prefab;

        // The previous preview object is destroyed before the new one is created, so only one
        // exists under the panel.
        Destroy(itemPreviewPanel.previewGO);
        itemPreviewPanel.previewGO = Instantiate(prefab);
        // Cleared so a previous item's animator is not kept with the new preview.
        itemPreviewPanel.previewAnimator = null;

        // Mute preview particles and SFX
        foreach (var particleSystem in itemPreviewPanel.previewGO.GetComponentsInChildren<ParticleSystem>())
            particleSystem.Stop();
        foreach (var light in itemPreviewPanel.previewGO.GetComponentsInChildren<Light>())
            light.enabled = false;
        foreach (var audio in itemPreviewPanel.previewGO.GetComponentsInChildren<AudioSource>())
        {
            audio.Stop();
            audio.volume = 0;
        }
        foreach (var animator in itemPreviewPanel.previewGO.GetComponentsInChildren<Animator>())
            LogAnimators(animator);
        var unlockState = StageScript.Instance.FarmData.IsUnlocked(houseItem);


        // Locked items get a copy of LockedMaterial for every material slot, with each slot's
        // _MainTex carried over so the shape and texture stay readable. Slots whose shader lacks
        // _MainTex get the plain locked material.
        bool isLocked = unlockState == UnlockState.Locked_Level || unlockState == UnlockState.Locked_ItemLevel;
        if (isLocked)
        {
            int mainTexId = Shader.PropertyToID("_MainTex");
            var meshes = itemPreviewPanel.previewGO.GetComponentsInChildren<MeshRenderer>();
            foreach (var mesh in meshes)
            {
                // Unity's materials getter returns per-renderer copies, so the edited array has to
                // be assigned back to take effect.
                var materials = mesh.materials;

                for (int i = 0; i < materials.Length; i++)
                {
                    Material material = new Material(LockedMaterial);
                    // sometimes, particle systems have meshrenderers with shaders that do not have a texture.
                    if (materials[i].HasProperty(mainTexId))
                    {
                        var albedo = materials[i].GetTexture(mainTexId);
                        if (albedo == null)
                        {
                            Debug.LogWarning("Albedo is null!");
                        }
                        material.SetTexture(mainTexId, albedo);
                    }

                    materials[i] = material;
                }
                mesh.materials = materials;
            }
            var skinnedMeshes = itemPreviewPanel.previewGO.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skinnedMesh in skinnedMeshes)
            {
                var materials = skinnedMesh.materials;

                for (int i = 0; i < materials.Length; i++)
                {
                    Material material = new Material(LockedMaterial);
                    // sometimes, particle systems have meshrenderers with shaders that do not have a texture.
                    if (materials[i].HasProperty(mainTexId))
                    {
                        var albedo = materials[i].GetTexture(mainTexId);
                        if (albedo == null)
                        {
                            Debug.LogWarning("Albedo is null!");
                        }
                        material.SetTexture(mainTexId, albedo);
                    }

                    materials[i] = material;
                }
                skinnedMesh.materials = materials;
            }
        }

        // Moves the whole hierarchy onto the preview camera target's layer so the preview camera
        // renders it.
        itemPreviewPanel.previewGO.SetLayerRecursive(itemPreviewPanel.cameraTarget.gameObject.layer);

        itemPreviewPanel.previewGO.transform.SetParent(itemPreviewPanel.gameObject.transform);
        itemPreviewPanel.previewGO.transform.localPosition = Vector3.zero;



        itemPreviewPanel.previewGO.transform.rotation = Quaternion.AngleAxis(resources.ShopPreviewRotation, Vector3.up);


        // Non-furniture items are framed as 1x1 with no wall requirement.
        Int2 furnitureSize = Int2.One;
        bool requiresBackWall = false;
        if (ShopItemTypeHelper.IsFurniture(houseItem.Category))
        {
            var furn = (HouseFurnitureDefinition)houseItem;
            furnitureSize = furn.Size;
            requiresBackWall = furn.RequiresWall || furn.RequiresCorner;
        }



        int x = furnitureSize.x, y = furnitureSize.y;

        // Wall and corner pieces are pushed back toward the preview wall: z = 4 - depth, so a
        // piece 3 deep sits at z = 1.
        if (requiresBackWall)
        {
            itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0, 4 - y);
        }

        var table = itemPreviewPanel.gameObject.GetChildWithSuffix("Table", true);
        // Appliances stand on the table, raised 0.5 and turned 180 degrees. Camera distance is
        // half the footprint diagonal plus 1; for 1x1 that is about 0.71 + 1 = 1.71.
        if (houseItem.Category == HouseItemType.Appliance)
        {
            table.SetActive(true);
            itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0.5f, 0);
            itemPreviewPanel.previewGO.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.8f, 0);
            itemPreviewPanel.camera.Distance = (furnitureSize.ToVector2().magnitude * 0.5f) * 1f + 1;
            itemPreviewPanel.camera.Pitch = 9;
        }
        else if (houseItem is HouseFurnitureDefinition)
        {
            table.SetActive(false);
            // Other furniture uses half the diagonal plus 3, about 3.71 for 1x1. Pitch and target
            // height depend on the layer, and other layers keep the previous item's pitch and
            // target.
            itemPreviewPanel.camera.Distance = (furnitureSize.ToVector2().magnitude * 0.5f) * 1 + 3;
            switch (((HouseFurnitureDefinition)houseItem).Layer)
            {
                case HouseTileContentsLayers.Ceiling:
                    itemPreviewPanel.camera.Pitch = -9;
                    itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1.8f, requiresBackWall ? 4 - y : 0);
                    break;
                case HouseTileContentsLayers.Mid:
                    itemPreviewPanel.camera.Pitch = 6;
                    itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1f, requiresBackWall ? 4 - y : 0);
                    break;
                case HouseTileContentsLayers.Floor:
                    itemPreviewPanel.camera.Pitch = 15;
                    itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.25f, requiresBackWall ? 4 - y : 0);
                    break;
            }
        }
        else
        {
            itemPreviewPanel.camera.Pitch = 6;
            table.SetActive(false);
            itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1f, requiresBackWall ? 4 - y : 0);
            itemPreviewPanel.camera.Distance = (furnitureSize.ToVector2().magnitude * 0.5f) * 1 + 3;
        }






        // Preview walls, floor and ceiling copy the current room's materials, so items are shown
        // in the player's surroundings. Outside the house the previous materials stay.
        if (player.IsInHouse && player.CurrentHouseTile != null)
        {
            var room = player.CurrentHouseTile.Room;
            var floorResources = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(room.Floor);
            var wallResources = ShopManager.GetResources<HouseRoomWallResourceDefinition>(room.Wall);

            var floorMeshRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Floor");
            var wallMeshRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Wall");
            var ceilingMeshRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Ceiling");

            floorMeshRenderer.material = floorResources.FloorMaterial;
            wallMeshRenderer.material = wallResources.WallMaterial;
            ceilingMeshRenderer.material = wallResources.CeilingMaterial;
        }
    }
    /// <summary>
    /// Frames the camera for the material type and destroys the previous preview object. Only doors
    /// get a new preview object; walls and floors are shown by swapping materials on the preview
    /// room, and that happens only while the player is inside the house on a tile.
    /// </summary>
    private void Update3DPreview(HouseRoomMaterialDefinition houseMaterial)
    {
        var resources = ShopManager.GetResources(houseMaterial);
        Destroy(itemPreviewPanel.previewGO);

        var unlockState = StageScript.Instance.FarmData.IsUnlocked(houseMaterial);
        bool isLocked = unlockState == UnlockState.Locked_Level || unlockState == UnlockState.Locked_ItemLevel;

        var table = itemPreviewPanel.gameObject.GetChildWithSuffix("Table", true);
        table.SetActive(false);
        itemPreviewPanel.camera.Pitch = 6;

        switch (houseMaterial.Category)
        {
            case HouseMaterialType.Wall:
                itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1f, 2);
                itemPreviewPanel.camera.Distance = 5;
                itemPreviewPanel.camera.Pitch = 6;
                break;
            case HouseMaterialType.Door:
                itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 1f, 3);
                itemPreviewPanel.camera.Distance = 4;
                itemPreviewPanel.camera.Pitch = 6;


                // Doors are built under an empty holder at z = 3 and turned 180 degrees, and the
                // door-exit prefab is placed inside it at the holder's origin.
                itemPreviewPanel.previewGO = new GameObject();
                itemPreviewPanel.previewGO.transform.parent = itemPreviewPanel.gameObject.transform;
                itemPreviewPanel.previewGO.transform.localPosition = new Vector3(0, 0, 3);
                itemPreviewPanel.previewGO.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
                var go = Instantiate(((HouseRoomDoorResourceDefinition)resources).DoorExitPrefab, itemPreviewPanel.previewGO.transform);
                go.transform.Reset();
                var wall = go.GetComponentInChildren<FarmWall>(true);
                // The FarmWall component on the instantiated door piece is switched off for the
                // preview.
                if (wall != null)
                {
                    wall.enabled = false;
                }
                // Locked doors use LockedMaterial itself in every slot, without carrying over
                // textures as the item preview does.
                if (isLocked)
                {
                    var meshRenderers = itemPreviewPanel.previewGO.GetComponentsInChildren<MeshRenderer>();
                    foreach (var mr in meshRenderers)
                    {
                        var mats = mr.materials;
                        for (int i = 0; i < mats.Length; i++)
                        {
                            mats[i] = LockedMaterial;
                        }
                        mr.materials = mats;
                    }
                }
                // Puts the door on the fixed preview layer so only the preview camera sees it.
                itemPreviewPanel.previewGO.SetLayerRecursive(GameGlobals.LayerPreview);
                break;

            default:
                itemPreviewPanel.cameraTarget.transform.localPosition = new Vector3(0, 0.5f, 0);
                itemPreviewPanel.camera.Distance = 4;
                itemPreviewPanel.camera.Pitch = 9;
                break;
        }
        if (player.IsInHouse && player.CurrentHouseTile != null)
        {
            var room = player.CurrentHouseTile.Room;
            var floorResources = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(room.Floor);
            var wallResources = ShopManager.GetResources<HouseRoomWallResourceDefinition>(room.Wall);

            var floorMeshRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Floor");
            var wallMeshRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Wall");
            var ceilingMeshRenderer = itemPreviewPanel.gameObject.GetComponentInChildrenWithSuffix<MeshRenderer>("Ceiling");

            floorMeshRenderer.material = floorResources.FloorMaterial;
            wallMeshRenderer.material = wallResources.WallMaterial;
            ceilingMeshRenderer.material = wallResources.CeilingMaterial;

            // After copying the room's current look, the previewed material overrides its own
            // surface. A wall material also sets the ceiling, and a locked one shows
            // LockedMaterial instead.
            switch (houseMaterial.Category)
            {
                case HouseMaterialType.Floor:
                    floorMeshRenderer.material = isLocked ? LockedMaterial : ((HouseRoomFloorResourceDefinition)resources).FloorMaterial;
                    break;
                case HouseMaterialType.Wall:
                    wallMeshRenderer.material = isLocked ? LockedMaterial : ((HouseRoomWallResourceDefinition)resources).WallMaterial;
                    ceilingMeshRenderer.material = isLocked ? LockedMaterial : ((HouseRoomWallResourceDefinition)resources).CeilingMaterial;
                    break;
            }
        }
    }

    #endregion
}
