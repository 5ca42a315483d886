/*
 * Implements an abstract Unity shop panel that shows one category of items at a time as a pool of
 * reused buttons, sorted by a per-category method, with a 3D preview rendered into a texture for
 * the highlighted item. Subclasses supply the catalogue through the abstract hooks: category
 * mapping, item enumeration, sort choice, purchase checks, button content and the preview itself.
 * Awake wires the category buttons and builds the preview scene, Start asks the subclass for the
 * first category, and setCategory then rebuilds the button list whenever the category or sort
 * changes. Highlighting a button marks the item visited and schedules a delayed preview. Clicking
 * it either explains why it cannot be chosen or commits the choice and pops the panel.
 */
using Lorrevia;
using Lorrevia.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Lorrevia.Utils.SceneUtils;

/// <summary>
/// Awake calls GetItemCount for every category button before Start runs, so subclasses must be able
/// to answer these hooks as soon as the object wakes.
/// </summary>
public abstract class BaseShopHud : MilkPanel
{
    /// <summary>
    /// These ids pick the IconNew sprite in RefreshNotificationButtonIcon and SetupShopButton, one
    /// per non-None NotificationIcon value.
    /// </summary>
    public const string QuestItem_SpriteId = "QuestItem";
    public const string NewItem_SpriteId = "NewItem";
    public const string Equipped_SpriteId = "Equipped";

    /// <summary>
    /// Selects which overlay image SetupShopButton enables: DLC shows OverlayDLC, Event shows
    /// OverlayEvent, Base shows neither.
    /// </summary>
    public enum ExpansionPackage
    {
        Base,
        DLC,
        Event
    }
    /// <summary>
    /// None hides the IconNew image; the other values choose its sprite.
    /// </summary>
    public enum NotificationIcon
    {
        None,
        New,
        Quest,
        Equipped
    }
    /// <summary>
    /// SetNextSortMethod cycles by adding one modulo Count, so Count must stay last and is never a
    /// sort method itself; a value that CompareShopItems does not switch on sorts by unlock state
    /// and then Id only.
    /// </summary>
    public enum SortBy
    {
        LevelAsc,
        LevelDesc,
        Available,
        TimeAsc,
        TimeDesc,
        Count
    }

    /// <summary>
    /// Held in a field, so fields must be written through itemPreviewPanel itself, because a local
    /// copy would not change the panel. Awake fills gameObject, camera and cameraTarget;
    /// clearItemPreviewPanel destroys and nulls previewGO and floorGO.
    /// </summary>
    protected struct ItemPreviewPanel
    {
        public GameObject gameObject;
        public OrbitCamera camera;
        public Transform cameraTarget;

        public GameObject previewGO;
        public Animator previewAnimator;
        public GameObject floorGO;
    }

    [Header("Shop Properties")]
    public GameObject ButtonPrefab;
    /// <summary>
    /// Its alpha drops to 0 on every category change and Update fades it back in.
    /// </summary>
    public CanvasGroup ButtonRoot;
    public Transform CategoriesRoot;
    public Transform CategoryTitle;
    public Transform SortRoot;

    [Header("Selected Properties")]
    public TextMeshProUGUI SelectedNameLabel;
    public HudRoundProgress SelectedLevelProgress; 
    public TextMeshProUGUI DetailValuesLabel;

    [Header("Preview Properties")]
    public RenderTexture PreviewTexture;
    public Material LockedMaterial;

    /// <summary>
    /// Index i of this array is treated as category i throughout, so CategoriesRoot needs at least
    /// CategoryCount buttons in category order.
    /// </summary>
    Button[] categoryButtons;
    SimpleAnimation categoryTitleAnim;
    TextMeshProUGUI categoryTitleLabel;
    float lastCategoryChangeTime;
    TextMeshProUGUI sortLabel;
    UICenterOnSelected centerOnSelectedRef;
    protected LocalPlayerScript player;


    protected ShopItemDefinition currentItem;
    /// <summary>
    /// Starts at 0, so setCategory(0) without force returns at once while this still holds its
    /// default.
    /// </summary>
    int currentCategory;
    /// <summary>
    /// Opened before a line that fails a requirement and closed with a matching "&lt;/color&gt;" in
    /// ShowItemLockedText.
    /// </summary>
    protected const string DetailRedTag = "<color=#FF0000>";

    /// <summary>
    /// Shared by addItemDescription and ShowItemLockedText, which only append to it; clearing it is
    /// left to the caller.
    /// </summary>
    protected StringBuilder detailValues;
    protected ItemPreviewPanel itemPreviewPanel;
    /// <summary>
    /// Cached by Sort before sorting because the comparer and OnLocalize read it instead of asking
    /// the subclass again.
    /// </summary>
    SortBy currentSort;

    abstract protected int ToCategoryIndex(ShopItemDefinition shopItem);
    abstract protected int GetItemCount(int categoryIndex);
    abstract protected SortBy GetSortMethod(int categoryIndex);
    abstract protected bool IsValidSortMethod(SortBy sortMethod, int categoryIndex);
    abstract protected void SetSortMethod(SortBy sortMethod, int categoryIndex);

    /// <summary>
    /// Entries may be null; setCategory hides their button slot and refreshCategoryNewIcon skips
    /// them.
    /// </summary>
    abstract protected IEnumerable<ShopItemDefinition> GetItemEnum(int categoryIndex);
    abstract protected void setInitialCategory();
    abstract protected bool CanBuy(ShopItemDefinition shopItem, out FailedActionReason failReason);
    abstract protected string GetCategoryName(int categoryIndex);

    abstract protected void ChangeSelectedItem(ShopItemDefinition shopItem);

    /// <summary>
    /// sb is emptied before each call; whatever text is written becomes the button label, and
    /// leaving it empty hides the label and its background.
    /// </summary>
    abstract protected void GetButtonData(ShopItemDefinition item, UnlockState unlockState, GameObject buttonInstance, StringBuilder sb, out Sprite sprite, out bool canBePlanted, out NotificationIcon notification, out ExpansionPackage package);
    abstract public int CategoryCount { get; }

    /// <summary>
    /// Called one frame after a rebuild selects a button, and 0.3 seconds after a highlight that is
    /// not replaced in the meantime.
    /// </summary>
    abstract protected void setItemPreviewPanel(ShopItemDefinition item);


    /// <summary>
    /// Must be called before the first Update, which reads player.Input.
    /// </summary>
    public void SetPlayer(LocalPlayerScript player)
    {
        this.player = player;
    }

    /// <summary>
    /// Returning 0 for every item makes both time sorts fall back to CompareShopItemsBySortIndex.
    /// </summary>
    protected virtual uint GetTime(ShopItemDefinition shopItem)
    {
        return 0;
    }

    protected virtual void SetCategory(int category)
    {
        currentCategory = category;
    }

    protected virtual void SetCurrentItem(ShopItemDefinition shopItem)
    {
        currentItem = shopItem;
    }

    /// <summary>
    /// A null item clears the current item without changing category; only unlocked items are
    /// marked visited, after which the category's new-item marker is recomputed.
    /// </summary>
    protected void SetSelectedItem(ShopItemDefinition shopItem)
    {
        SetCurrentItem(shopItem);
        if (shopItem != null)
        {
            SetCategory(ToCategoryIndex(shopItem));
            
            var unlocked = StageScript.Instance.FarmData.IsUnlocked(shopItem);
            if (unlocked == UnlockState.Unlocked)
            {
                StageScript.Instance.FarmData.SetVisitedItem(shopItem);
                refreshCategoryNewIcon(currentCategory);
            }
        }
    }

    public override void Awake()
    {
        base.Awake();

        if (CategoryTitle != null)
        {
            categoryTitleAnim = CategoryTitle.GetComponent<SimpleAnimation>();
            categoryTitleLabel = CategoryTitle.GetComponentInChildren<TextMeshProUGUI>();
        }

        if (SortRoot != null)
        {
            sortLabel = SortRoot.GetComponentInChildren<TextMeshProUGUI>();
        }

        detailValues = new StringBuilder();
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        categoryButtons = CategoriesRoot.GetComponentsInChildren<Button>();
        // A category with no items has its button hidden, and the next/prev actions skip hidden
        // buttons.
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            // The for-loop variable is shared by all iterations, so each listener captures its own
            // copy or every button would open the last category.
            var cat = i;
            if (GetItemCount(i) > 0)
            {
                categoryButtons[i].onClick.AddListener(() => { setCategory(cat); });
            }
            else
            {
                categoryButtons[i].gameObject.SetActive(false);
            }
        }

        // The preview prefab must contain children named Camera and CameraTarget, since the
        // lookups below are dereferenced without null checks.
        var ip = LoadPreviewPanelGameObject();

        itemPreviewPanel = default(ItemPreviewPanel);
        itemPreviewPanel.gameObject = ip;
        itemPreviewPanel.camera = GetChild(ip, "Camera").GetComponent<OrbitCamera>();
        itemPreviewPanel.camera.GetComponent<Camera>().targetTexture = PreviewTexture;
        itemPreviewPanel.cameraTarget = GetChild(ip, "CameraTarget").transform;
    }

    /// <summary>
    /// The preview scene is placed 10 units above and 10 units along world z from the player, and
    /// its light and sky are matched to the weather once, at creation time.
    /// </summary>
    protected virtual GameObject LoadPreviewPanelGameObject()
    {
        GameObject prefab = ShopManager.LoadResourceGameObject("base", "ItemPreview");
        GameObject go = Instantiate(prefab);
        go.transform.position = StageScript.Instance.Player.transform.position + new Vector3(0f, 10f, 10f);
        
        Light itemPreviewLight = go.GetComponentInChildren<Light>();
        itemPreviewLight.enabled = WeatherScript.Instance.IsNight;

        var skyDome = GetChildWithSuffix(go, "SkyDome");
        var skyDomeRenderer = skyDome.GetComponentInChildren<Renderer>();
        if (skyDomeRenderer != null)
        {
            skyDomeRenderer.material = WeatherScript.Instance.SkyboxMaterial;
        }
        return go;
    }

    /// <summary>
    /// Clears the camera's target texture before destroying it so the shared PreviewTexture is no
    /// longer rendered into.
    /// </summary>
    private void OnDestroy()
    {
        if (itemPreviewPanel.gameObject != null)
        {
            Camera camera = itemPreviewPanel.gameObject.GetComponentInChildren<Camera>(true);
            if (camera != null)
            {
                camera.enabled = false;
                camera.targetTexture = null;
            }

            Destroy(itemPreviewPanel.gameObject);
        }
    }

    /// <summary>
    /// The preview scene is a separate root object, so its visibility follows this panel through
    /// OnEnable and OnDisable.
    /// </summary>
    private void OnEnable()
    {
        if (itemPreviewPanel.gameObject != null)
        {
            itemPreviewPanel.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (itemPreviewPanel.gameObject != null)
        {
            itemPreviewPanel.gameObject.SetActive(false);
        }
    }

    public override void Start()
    {
        base.Start();

        // Clearing the selection first lets the later btn.Select() in SelectWithDelay register as
        // a change.
        EventSystem.current.SetSelectedGameObject(null);
        itemPreviewPanel.gameObject.SetActive(true);

        setInitialCategory();
        refreshCategoryNewIcons();
    }
    void refreshCategoryNewIcons()
    {
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            refreshCategoryNewIcon(i);
        }
    }
    /// <summary>
    /// Turns on a category's IconNew if any unlocked item in it has never been visited, stopping at
    /// the first such item.
    /// </summary>
    void refreshCategoryNewIcon(int category)
    {
        IEnumerable<ShopItemDefinition> items = GetItemEnum(category);
        bool containsNew = false;

        foreach (var item in items)
        {
            if (item == null) continue;
            var unlocked = StageScript.Instance.FarmData.IsUnlocked(item);
            if (!containsNew && unlocked == UnlockState.Unlocked && !StageScript.Instance.FarmData.IsItemVisited(item))
            {
                containsNew = true;
            }

            if (containsNew) break;
        }

        var icon = GetChildWithSuffix(categoryButtons[category].gameObject, "IconNew", true);
        icon.SetActive(containsNew);
    }



    /// <summary>
    /// On failure a message box names the localized reason and the panel stays open; on success the
    /// choice is stored, ChangeSelectedItem is deferred to the end of the frame, and the panel is
    /// popped.
    /// </summary>
    protected virtual void SelectItem(ShopItemDefinition item)
    {
        bool canBuy = CanBuy(item, out FailedActionReason failReason);
        if (!canBuy)
        {

            PanelManager.Instance.ShowMessageBox(Localization.Get("CantSelectItem"), string.Format(Localization.Get("CantSelectItem_Text"), FarmHelper.Localize(failReason)));
        }
        else
        {
            SetSelectedItem(item);
            StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => { ChangeSelectedItem(item); }));
            PanelManager.Instance.Pop();
        }
    }
    /// <summary>
    /// Lets a submit input trigger whatever button currently has UI focus, the same as a click.
    /// </summary>
    public void ActionSelect()
    {
        if (EventSystem.current == null) return;
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            var button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }
    }
    /// <summary>
    /// Wraps past the last category to 0 and skips hidden buttons; with CategoryCount 4 and current
    /// 3, next becomes 0, or 1 if button 0 is hidden. At least one category button must be active
    /// for the loop to end.
    /// </summary>
    public void ActionCategoryNext()
    {
        int next = currentCategory + 1;
        if (next >= CategoryCount) next = 0;
        while (!categoryButtons[next].gameObject.activeSelf)
        {
            ++next;
            if (next >= CategoryCount) next = 0;
        }
        setCategory(next);
    }
    /// <summary>
    /// Mirror of ActionCategoryNext: wraps below 0 to CategoryCount - 1 and skips hidden buttons.
    /// </summary>
    public void ActionCategoryPrev()
    {
        int prev = currentCategory - 1;
        if (prev < 0) prev = CategoryCount - 1;
        while (!categoryButtons[prev].gameObject.activeSelf)
        {
            --prev;
            if (prev < 0) prev = CategoryCount - 1;
        }
        setCategory(prev);
    }
    public void RefreshCategory()
    {
        setCategory(currentCategory, true);
    }
    /// <summary>
    /// Rebuilds the whole button list for cat; force lets the same category be rebuilt after a sort
    /// change or external refresh.
    /// </summary>
    protected void setCategory(int cat, bool force = false)
    {
        if (currentCategory == cat && !force) return;

        lastCategoryChangeTime = Time.time;
        // Restarting the fade makes the rebuilt list appear over the next 0.1 seconds in Update.
        ButtonRoot.alpha = 0f;

        // The title animation plays only on a real change, not on a forced rebuild of the same
        // category.
        if (categoryTitleAnim != null && currentCategory != cat)
        {
            categoryTitleAnim.Play(false, true);
        }

        if (categoryTitleLabel != null)
        {
            categoryTitleLabel.text = GetCategoryName(cat);
        }


        // SetCategory must run before the loop so currentCategory already names the new category
        // when the buttons are compared against it.
        SetCategory(cat);
        for (int i = 0; i < CategoryCount; i++)
        {
            Animator a = categoryButtons[i].GetComponent<Animator>();
            var state = i == currentCategory;
            if(categoryButtons[i].gameObject.activeInHierarchy) //animatr crashes otherwise
                a.SetTrigger(state ? "Pressed" : "Normal");

            UIButtonSound sound = categoryButtons[i].GetComponent<UIButtonSound>();
            if (sound != null)
            {
                if (state)
                {
                    // Plays the submit sound of the newly active category button only.
                    sound.OnSubmit(null);
                }
            }
        }

        // Copied into a list because the enumeration cannot be sorted in place.
        List<ShopItemDefinition> items = new List<ShopItemDefinition>(GetItemEnum(currentCategory));
        Sort(items);

        // The first visible item becomes the default selection; a later match with currentItem
        // replaces it.
        bool select = true;
        var navigationList = new List<Selectable>(10);
        StringBuilder sb = new StringBuilder();

        KeyValuePair<Button, ShopItemDefinition>? selected = null;
        // Negative or zero means no new buttons; with 12 items and 8 children, four are created
        // and named with suffixes 0 to 3.
        int buttonCount = items.Count - ButtonRoot.transform.childCount;
        for (int i = 0; i < buttonCount; i++)
        {
            var buttonInst = Instantiate(ButtonPrefab, ButtonRoot.transform);
            buttonInst.name = ButtonPrefab.name + i;
        }

        for (int i = 0; i < ButtonRoot.transform.childCount; i++)
        {
            var buttonItem = ButtonRoot.transform.GetChild(i);
            var go = buttonItem.gameObject;
            var button = go.GetComponent<Button>();
            button.interactable = true;
            // Buttons are reused across rebuilds, so old listeners and the old selection notifier
            // must be removed or previous items would still respond.
            button.onClick.RemoveAllListeners();
            go.DestroyImmediateComponent<UISelectionNotifier>();
            // Surplus pool buttons and null items are hidden; the index still advances, so a null
            // item leaves a hidden slot in place.
            if (i >= items.Count || items[i] == null)
            {
                go.SetActive(false);
            }
            else
            {
                var item = items[i];
                var unlockState = StageScript.Instance.FarmData.IsUnlocked(item);

                // Items locked behind DLC, an event or a secret are hidden entirely, while other
                // locked states stay visible with locked styling.
                if (unlockState == UnlockState.Locked_DLC || unlockState == UnlockState.Locked_Event || unlockState == UnlockState.Locked_Secret)
                {
                    go.SetActive(false);
                    continue;
                }
                go.SetActive(true);


                sb.Length = 0;

                if (select)
                {
                    selected = new KeyValuePair<Button, ShopItemDefinition>(button, item);
                    select = false;
                }

                NotificationIcon notification = NotificationIcon.None;
                ExpansionPackage package = ExpansionPackage.Base;
                GetButtonData(item, unlockState, go, sb, out var sprite, out var canBePlanted, out notification, out package); 

                // Changing normalTrigger makes the Button's own transitions return to Disabled
                // rather than Normal after a highlight ends.
                if (!canBePlanted)
                {
                    go.GetComponent<Button>().animationTriggers.normalTrigger = "Disabled";
                    if(go.activeInHierarchy) //avoid animator crash
                    {
                        go.GetComponent<Animator>().ResetTrigger("Normal");
                        go.GetComponent<Animator>().SetTrigger("Disabled");
                    }
                }
                else
                {
                    go.GetComponent<Button>().animationTriggers.normalTrigger = "Normal";
                    if(go.activeInHierarchy) //avoid animator crash
                    {
                        go.GetComponent<Animator>().ResetTrigger("Disabled");
                        go.GetComponent<Animator>().SetTrigger("Normal");
                    }
                }

                if (item == currentItem)
                {
                    selected = new KeyValuePair<Button, ShopItemDefinition>(button, item);
                }

                SetupShopButton(go, sb, sprite, unlockState, canBePlanted, notification, package);
                // item is declared inside the loop body, so each listener captures its own item.
                button.onClick.AddListener(() => { SelectItem(item); });

                navigationList.Add(button);

                var selNotifier = button.gameObject.AddMissingComponent<UISelectionNotifier>();
                selNotifier.OnSelection += () =>
                {
                    // Highlighting a New item hides its marker at once, since the helper's default
                    // notification is None.
                    if (notification == NotificationIcon.New)
                    {
                        RefreshNotificationButtonIcon(button.gameObject);
                    }
                    SetSelectedItem(item);

                    // Restarting the coroutine means only an item that stays highlighted for 0.3
                    // seconds gets previewed.
                    if (itemPreviewCoroutine != null)
                    {
                        StopCoroutine(itemPreviewCoroutine);
                    }
                    
                    itemPreviewCoroutine = StartCoroutine(setItemPreviewDelayed(item));
                };
            }
        }

        // Selection is deferred a frame and skipped while the panel is inactive, because
        // coroutines cannot start on an inactive object.
        if (selected.HasValue)
        {
            if(gameObject.activeInHierarchy)
            {
                StartCoroutine(SelectWithDelay(selected.Value.Key, selected.Value.Value));
            }
        }

        centerOnSelectedRef.SetWidgets(navigationList);

        UIGridGroupNavigation buttonRootNav = ButtonRoot.GetComponent<UIGridGroupNavigation>();
        if(buttonRootNav != null)
        {
            if(gameObject.activeInHierarchy)
                buttonRootNav.Refresh();
        }
    }

    /// <summary>
    /// Waits one frame so the rebuilt buttons are active before focus moves, then loads the preview
    /// directly without the 0.3 second delay.
    /// </summary>
    IEnumerator SelectWithDelay(Button btn, ShopItemDefinition item)
    {
        yield return null;

        EventSystem.current.SetSelectedGameObject(null);
        btn.Select();

        setItemPreviewPanel(item);
    }

    /// <summary>
    /// Steps forward modulo Count until the subclass accepts a method, so from TimeDesc (4) the
    /// next candidate is (5 % 5) = 0, LevelAsc. If no other method is valid, the loop comes back to
    /// the current one.
    /// </summary>
    void SetNextSortMethod(int category)
    {
        var sortmethod = GetSortMethod(category);
        bool found = false;
        do
        {
            sortmethod = (SortBy)(((int)sortmethod + 1) % (int)SortBy.Count);
            found = IsValidSortMethod(sortmethod, category);
        } while (!found);

        SetSortMethod(sortmethod, category);
    }

    /// <summary>
    /// currentItem is cleared so focus lands on the first item of the new order instead of
    /// following the old selection.
    /// </summary>
    public void ActionSort()
    {
        SetNextSortMethod(currentCategory);
        currentItem = null;
        setCategory(currentCategory, true);
    }

    /// <summary>
    /// currentSort is assigned before List.Sort because CompareShopItems reads it for every
    /// comparison.
    /// </summary>
    void Sort(List<ShopItemDefinition> itemList)
    {
        currentSort = GetSortMethod(currentCategory);
        itemList.Sort(CompareShopItems);
        var sortLabelText = Localization.Get("ShopSortFilter");
        sortLabelText = string.Format(sortLabelText, Localization.Get("SearchSort_" + currentSort));

        if (sortLabel != null)
        {
            sortLabel.text = sortLabelText;
        }
    }


    /// <summary>
    /// Rebuilds the sort label from the cached currentSort using the same format as Sort.
    /// </summary>
    void OnLocalize()
    {
        if (sortLabel != null)
        {
            var sortLabelText = Localization.Get("ShopSortFilter");
            sortLabelText = string.Format(sortLabelText, Localization.Get("SearchSort_" + currentSort));

            sortLabel.text = sortLabelText;
        }
    }

    /// <summary>
    /// Orders event items first, event rewards last, higher RequiredDLC first, then ascending
    /// SortIndex and Price. Swapping the arguments for LevelDesc reverses every key, including
    /// where event items land.
    /// </summary>
    protected int CompareShopItemsBySortIndex<T>(T t1, T t2) where T : ShopItemDefinition
    {
        if (t1.IsEventItem != t2.IsEventItem)
        {
            return t1.IsEventItem ? -1 : 1;
        }

        if (t1.IsEventReward != t2.IsEventReward)
        {
            return t1.IsEventReward ? 1 : -1;
        }
        if (t1.RequiredDLC != t2.RequiredDLC)
        {
            return t2.RequiredDLC.CompareTo(t1.RequiredDLC);
        }
        if (t1.SortIndex != t2.SortIndex)
        {
            return t1.SortIndex.CompareTo(t2.SortIndex);
        }
        if (t1.Price != t2.Price)
        {
            return t1.Price.CompareTo(t2.Price);
        }

        return 0;
    }

    /// <summary>
    /// bool compares false below true, so b2.CompareTo(b1) puts buyable items first: b1 true and b2
    /// false gives -1.
    /// </summary>
    protected virtual int CompareShopItemsAvailable(ShopItemDefinition t1, ShopItemDefinition t2)
    {
        bool b1 = CanBuy(t1, out _);
        bool b2 = CanBuy(t2, out _);
        if (b1 != b2)
        {
            return b2.CompareTo(b1);
        }
        return CompareShopItemsBySortIndex(t1, t2);
    }

    /// <summary>
    /// Orders by ascending GetTime and breaks ties with the sort-index ordering; TimeDesc swaps the
    /// arguments.
    /// </summary>
    int CompareShopItemsTime<T>(T t1, T t2) where T : ShopItemDefinition
    {
        uint time1 = GetTime(t1);
        uint time2 = GetTime(t2);

        if (time1 != time2)
        {
            return time1.CompareTo(time2);
        }

        return CompareShopItemsBySortIndex(t1, t2);
    }

    /// <summary>
    /// Unlock state is compared before the chosen sort, so items stay grouped by UnlockState value
    /// in every sort. Comparing Id last gives a fixed order for items that tie on every other key.
    /// </summary>
    int CompareShopItems(ShopItemDefinition t1, ShopItemDefinition t2)
    {
        if (t1 == t2) return 0;

        var unlocked1 = StageScript.Instance.FarmData.IsUnlocked(t1);
        var unlocked2 = StageScript.Instance.FarmData.IsUnlocked(t2);
        if (unlocked1 != unlocked2)
        {
            return unlocked1.CompareTo(unlocked2);
        }

        int compareResult = 0;

        switch (currentSort)
        {
            case SortBy.LevelAsc:
                compareResult = CompareShopItemsBySortIndex(t1, t2);
                break;
            case SortBy.LevelDesc:
                compareResult = CompareShopItemsBySortIndex(t2, t1);
                break;

            case SortBy.Available:
                compareResult = CompareShopItemsAvailable(t1, t2);
                break;

            case SortBy.TimeAsc:
                compareResult = CompareShopItemsTime(t1, t2);
                break;
            case SortBy.TimeDesc:
                compareResult = CompareShopItemsTime(t2, t1);
                break;
        }

        if (compareResult != 0) return compareResult;
        return t1.Id.CompareTo(t2.Id);
    }

    /// <summary>
    /// With the default None only the image is hidden; its sprite is left as it was.
    /// </summary>
    public static void RefreshNotificationButtonIcon(GameObject buttonInstance, NotificationIcon notification = NotificationIcon.None)
    {
        var iconNew = GetComponentInChildWithSuffix<Image>(buttonInstance, "IconNew");
        if (iconNew != null)
        {
            switch (notification)
            {
                case NotificationIcon.New:
                    iconNew.sprite = SpriteLibrary.GetSprite(NewItem_SpriteId);
                    break;
                case NotificationIcon.Quest:
                    iconNew.sprite = SpriteLibrary.GetSprite(QuestItem_SpriteId);
                    break;
                case NotificationIcon.Equipped:
                    iconNew.sprite = SpriteLibrary.GetSprite(Equipped_SpriteId);
                    break;
            }
            iconNew.enabled = notification != NotificationIcon.None;
        }
    }

    /// <summary>
    /// Static so other panels can style a button the same way; the button needs an Icon child image
    /// and a label whose parent has an Image.
    /// </summary>
    public static void SetupShopButton(GameObject buttonInstance, StringBuilder text, Sprite icon, UnlockState unlockState = UnlockState.Unlocked, bool canBePlanted = true, NotificationIcon notification = NotificationIcon.None, ExpansionPackage package = ExpansionPackage.Base)
    {
        bool unlocked = unlockState == UnlockState.Unlocked;
        var iconImage = GetComponentInChildWithSuffix<Image>(buttonInstance, "Icon");
        iconImage.sprite = icon;
       
        var iconNew = GetComponentInChildWithSuffix<Image>(buttonInstance, "IconNew");
        if (iconNew != null)
        {
            iconNew.enabled = notification != NotificationIcon.None;
            switch (notification)
            {
                case NotificationIcon.New:
                    iconNew.sprite = SpriteLibrary.GetSprite(NewItem_SpriteId);
                    break;
                case NotificationIcon.Quest:
                    iconNew.sprite = SpriteLibrary.GetSprite(QuestItem_SpriteId);
                    break;
                case NotificationIcon.Equipped:
                    iconNew.sprite = SpriteLibrary.GetSprite(Equipped_SpriteId);
                    break;
            }
        }
        var overlayDLC = GetComponentInChildWithSuffix<Image>(buttonInstance, "OverlayDLC");
        if (overlayDLC != null)
        {
            overlayDLC.enabled = package == ExpansionPackage.DLC;
        }
        var overlayEvent = GetComponentInChildWithSuffix<Image>(buttonInstance, "OverlayEvent");
        if (overlayEvent != null)
        {
            overlayEvent.enabled = package == ExpansionPackage.Event;
        }

        var label = buttonInstance.GetComponentInChildren<TextMeshProUGUI>();
        var labelBG = label.transform.parent.GetComponent<Image>();
        if (text.Length > 0)
        {
            label.SetText(text);
            label.enabled = true;
            // The first colour marks a label for an item that is locked or cannot be planted; the
            // second is used otherwise.
            if (!canBePlanted || !unlocked)
            {
                labelBG.color = new Color(1f, 0.2352f, 0.2352f, 1f);
            }
            else
            {
                labelBG.color = new Color(0.439f, 0.655f, 0.733f, 1.0f);
            }
            
            labelBG.enabled = true;
        }
        else
        {
            label.enabled = false;
            labelBG.enabled = false;
        }

        // Full white when unlocked and plantable, black at 40% alpha when neither, and white at
        // 40% alpha when exactly one of the two fails.
        Color iconColor;
        if (unlocked && canBePlanted)
        {
            iconColor = new Color(1f, 1f, 1f, 1f);
        }
        else if (!unlocked && !canBePlanted)
        {
            iconColor = new Color(0f, 0f, 0f, 0.4f);
        }
        else
        {
            iconColor = new Color(1f, 1f, 1f, 0.4f);
        }
        iconImage.color = iconColor;
    }

    /// <summary>
    /// Tells the subclass that nothing was chosen, deferred to the end of the frame like the
    /// success path in SelectItem.
    /// </summary>
    public override void ActionBack()
    {
        StartCoroutine(Coroutines.DelayUntilEndOfFrame(() => { ChangeSelectedItem(null); }));
        base.ActionBack();
    }

    /// <summary>
    /// Destroy accepts null, so calling this with no preview loaded only clears the labels and
    /// progress display.
    /// </summary>
    protected void clearItemPreviewPanel()
    {
        DetailValuesLabel.text = string.Empty;
        SelectedNameLabel.text = string.Empty;
        SelectedLevelProgress.enabled = false;
        Destroy(itemPreviewPanel.previewGO);
        Destroy(itemPreviewPanel.floorGO);

        itemPreviewPanel.previewGO = null;
        itemPreviewPanel.floorGO = null;
    }

    /// <summary>
    /// The closing line-height tag is left open, so it applies to the lines appended after the
    /// description.
    /// </summary>
    protected void addItemDescription(string desc)
    {
        detailValues.AppendLine();
        detailValues.Append("<align=left>");
        detailValues.Append("<color=#AB1836FF>");
        detailValues.Append(desc);
        detailValues.Append("</color>");
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();
    }

    /// <summary>
    /// Handle of the pending delayed preview, kept so a newer highlight can stop it.
    /// </summary>
    Coroutine itemPreviewCoroutine;
    IEnumerator setItemPreviewDelayed(ShopItemDefinition item)
    {
        yield return new WaitForSeconds(0.3f);
        // Cleared before the preview is built so a later highlight does not try to stop a finished
        // coroutine.
        itemPreviewCoroutine = null;
        setItemPreviewPanel(item);
    }

    public override void Update()
    {
        base.Update();

        if (Interactable)
        {
            // A right mouse click closes the shop the same way as the shop input.
            if (player.Input.Shop || Input.GetMouseButtonDown(1))
            {
                ActionBack();
            }
        }

        // Fades over 0.1 seconds: 0.05 seconds after a category change the alpha is 0.5, and from
        // 0.1 seconds on it stays at 1.
        ButtonRoot.alpha = Mathf.Lerp(0f, 1f, Mathf.Clamp01((Time.time - lastCategoryChangeTime) / 0.1f));
    }

    /// <summary>
    /// Looks up the localized text and cuts anything over 20 characters to its first 20 plus an
    /// ellipsis, so a 25-character name becomes 21 characters.
    /// </summary>
    public static string ClampItemId(string localizedId)
    {
        string clamped = Localization.Get(localizedId);
        if (clamped.Length > 20)
        {
            clamped = clamped.Substring(0, 20) + '…';
        }

        return clamped;
    }

    /// <summary>
    /// Each row is a left-aligned label and a right-aligned value; the 1px line height makes the
    /// line break nearly zero height so both parts share one visual row.
    /// </summary>
    protected void ShowItemLockedText(ShopItemDefinition item)
    {
        detailValues.Append("<align=left>");
        // The label turns red only while the player's level is below the item's minimum level.
        if (StageScript.Instance.FarmData.Experience.Level < item.MinLevel)
        {
            detailValues.Append(DetailRedTag);
        }
        detailValues.Append(Localization.Get("Required Level"));
        if (StageScript.Instance.FarmData.Experience.Level < item.MinLevel)
        {
            detailValues.Append("</color>");
        }
        detailValues.Append("<line-height=1px>\n<align=right>");
        detailValues.AppendNumber(item.MinLevel);
        detailValues.Append(Localization.GetSnippet("{Level}"));
        detailValues.Append("<line-height=39px>");
        detailValues.AppendLine();

        if (item.ItemLevelRequirements != null && item.ItemLevelRequirements.Count > 0)
        {
            foreach (var i in item.ItemLevelRequirements)
            {
                detailValues.Append("<align=left>");

                var itemLevel = StageScript.Instance.FarmData.GetItemLevel(i.Item);
                // Each prerequisite is red while its current level is below the required level; a
                // locked prerequisite shows a placeholder name and no current-level hint.
                bool isMissing = itemLevel < i.Level;
                if (isMissing)
                {
                    detailValues.Append(DetailRedTag);
                }

                var itemLocked = StageScript.Instance.FarmData.IsUnlocked(i.Item);
                if (itemLocked == UnlockState.Unlocked)
                {
                    detailValues.Append(ClampItemId(i.Item.FullId));
                }
                else
                {
                    detailValues.Append(Localization.Get("LockedItemName"));
                }
                
                if (isMissing)
                {
                    detailValues.Append("</color>");

                    if (itemLocked == UnlockState.Unlocked) //no hint when prerequisite is locked
                    {
                        detailValues.Append("(");
                        detailValues.AppendNumber(itemLevel);
                        detailValues.Append(Localization.GetSnippet("{Level}"));
                        detailValues.Append(")");
                    }
                }

                detailValues.Append("<line-height=1px>\n<align=right>");
                detailValues.AppendNumber(i.Level);
                detailValues.Append(Localization.GetSnippet("{Level}"));
                detailValues.Append("<line-height=39px>");
                detailValues.AppendLine();
            }
        }
    }
}
