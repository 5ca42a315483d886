/*
 * Lets the player browse saved character presets, preview each preset's avatar, pet and vehicle,
 * equip one as the main preset, open its details, or create a new named preset. Awake builds three
 * preview models under scene stages found by name, starting from the current main preset. Each
 * time the panel becomes interactable, the button grid is rebuilt from FarmManager's preset list.
 * Selecting a button only records its index and schedules a delayed preview refresh, while
 * clicking a button equips whatever index is currently recorded. selectedIndex is the state that
 * links the grid, the preview coroutine, equip, details and creation.
 */
using System.Collections;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Awards;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomizePresetsScreen : MilkPanel
{
    [Header("Customize Properties")] public GameObject ButtonPrefab;

    public Transform ButtonGrid;
    public string ButtonCreateTag = "Create";
    public string ButtonDetailsTag = "Details";
    /// <summary>
    /// Seconds a selection must stay on one preset before the preview models are rebuilt; each new
    /// selection restarts this wait, so moving quickly through the grid only loads the preset where
    /// it stops.
    /// </summary>
    private const float PreviewDelay = 0.3f;

    protected UICenterOnSelected centerOnSelectedRef;
    private CharacterBody characterBody;
    private PetBody petBody;
    private VehicleBody vehicleBody;

    protected float itemRotation;
    protected bool rotatingItem;
    
    private GameObject buttonCreateGO;
    private int selectedIndex;
    private Coroutine updateAvatarCoroutine;

    public override void Awake()
    {
        base.Awake();
        // Starts on the equipped preset, so the first grid rebuild selects that preset's button.
        selectedIndex = FarmManager.Instance.MainPresetIndex;
        
        buttonCreateGO = SceneUtils.GetChildWithSuffix(gameObject, ButtonCreateTag);
        centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
        
        // The stage objects are looked up by name across the scene and must exist when the panel
        // wakes. Each preview model is instantiated from a resource, parented to its stage and
        // reset to the stage's local origin.
        var characterStage = GameObject.Find("AvatarPresetPreview").gameObject;
        var characterResource = ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
        var characterObj = UnityEngine.Object.Instantiate(characterResource);
        characterObj.transform.parent = characterStage.transform;
        characterObj.transform.Reset();
        characterBody = characterObj.GetComponent<CharacterBody>();
        // The preview starts on the main preset, whatever selectedIndex later points to.
        characterBody.SetAvatar(FarmManager.Instance.MainPreset.Avatar.Selection);
        characterBody.PreviewMode = true;
        
        
        // PET
        var petStage = GameObject.Find("PetPresetPreview").gameObject;
        var petResource = ShopManager.LoadResourceGameObject( "base","Pet", "Pets/");
        var petObj = UnityEngine.Object.Instantiate(petResource);
        petObj.transform.parent = petStage.transform;
        petObj.transform.Reset();
        petBody = petObj.GetComponent<PetBody>();
        petBody.SetPet(FarmManager.Instance.MainPreset.Avatar.PetSelection, false);
        
        //VEHICLE
        var vehicleStage = GameObject.Find("VehiclePresetPreview").gameObject;
        var vehicleResource = ShopManager.LoadResourceGameObject("base", "VehiclePreview", "Characters/");
        var vehicleObj = UnityEngine.Object.Instantiate(vehicleResource);
        vehicleObj.transform.parent = vehicleStage.transform;
        vehicleObj.transform.Reset();
        vehicleBody = vehicleObj.GetComponent<VehicleBody>();
        vehicleBody.SetVehicle(FarmManager.Instance.MainPreset.Avatar.VehicleSelection);

    }

    /// <summary>
    /// Rebuilds one button per preset, marks the equipped one, then selects the button at
    /// selectedIndex. The index is clamped first, so an index past the end falls back to the last
    /// preset: index 4 with 3 presets becomes 2.
    /// </summary>
    private IEnumerator refreshButtonsDelayed()
    {
        selectedIndex = Mathf.Clamp(selectedIndex, 0, FarmManager.Instance.PresetList.Count-1);
        
        ButtonGrid.gameObject.DestroyChildren();
        // Waiting one frame lets Unity's deferred Destroy remove the old buttons before new ones
        // are added. refreshEquipped and the final selection both address buttons by child
        // position.
        yield return null;
        
        for (int i = 0; i < FarmManager.Instance.PresetList.Count; i++)
        {
            var preset = FarmManager.Instance.PresetList[i];
            var buttonGo = Instantiate(ButtonPrefab, ButtonGrid);
            var text = SceneUtils.GetComponentInChildWithSuffix<TextMeshProUGUI>(buttonGo, "Label");
            text.text = preset.Name;
                        
            var button = buttonGo.GetComponent<Button>();
            // The click handler does not pass its own index; it equips whatever selectedIndex
            // holds, which the selection handler below has set.
            button.onClick.AddListener(() =>
            {
                equipPreset();
            });

            var notifier = (button.gameObject.AddComponent<UISelectionNotifier>());
            
            // The loop variable is copied on each pass so that each handler keeps its own button's
            // index instead of sharing the final value of i.
            var iClone = i;
            notifier.OnSelection += () =>
            {
                selectPreset(iClone);
            };
        }

        refreshEquipped();
        
        // The buttons are collected in child order, so each list position equals its preset index.
        var buttonList = ButtonGrid.GetComponentsInChildren<Selectable>();
        centerOnSelectedRef.SetWidgets(buttonList);
        buttonList[selectedIndex].Select();
    }

    protected override void OnInteractable(bool value)
    {
        base.OnInteractable(value);
        if (!value) return;
        // The create button is hidden once the preset list holds 50 entries.
        buttonCreateGO.SetActive(FarmManager.Instance.PresetList.Count < 50);
        // Stopping the running coroutines keeps two rebuilds from interleaving. It also cancels
        // any pending preview update.
        StopAllCoroutines();
        StartCoroutine(refreshButtonsDelayed());
    }
    
    /// <summary>
    /// Any pending preview update is stopped and restarted, so only the last selection made within
    /// the delay reaches the models.
    /// </summary>
    protected void selectPreset(int index)
    {
        selectedIndex = Mathf.Clamp(index, 0, FarmManager.Instance.PresetList.Count - 1);
        var preset = FarmManager.Instance.PresetList[selectedIndex];
        if(updateAvatarCoroutine != null) StopCoroutine(updateAvatarCoroutine);
        updateAvatarCoroutine = StartCoroutine(updateAvatarDelayed());
    }

    private IEnumerator updateAvatarDelayed()
    {
        yield return new WaitForSeconds(PreviewDelay);
        // selectedIndex is read after the wait, so this previews whatever is selected at that
        // moment.
        var avatar = FarmManager.Instance.PresetList[selectedIndex].Avatar;
        characterBody.SetAvatar(avatar.Selection);
        petBody.SetPet(avatar.PetSelection);
        vehicleBody.SetVehicle(avatar.VehicleSelection);
        // The handle is cleared so that selectPreset knows no update is pending.
        updateAvatarCoroutine = null;
    }

    /// <summary>
    /// Sets the icon alpha to 1 only on the button whose position equals MainPresetIndex, and to 0
    /// on every other button. This relies on grid children following preset order.
    /// </summary>
    private void refreshEquipped()
    {
        for (var i = 0; i < FarmManager.Instance.PresetList.Count; i++)
        {
            var buttonTransform = ButtonGrid.GetChild(i);
            var icon = SceneUtils.GetComponentInChildWithSuffix<Image>(buttonTransform.gameObject, "Icon");
            icon.color = new Color(1,1,1, i == FarmManager.Instance.MainPresetIndex ? 1 : 0);
        }
    }

    protected void equipPreset()
    {
        FarmManager.Instance.SetMainPreset(FarmManager.Instance.PresetList[selectedIndex]);
        refreshEquipped();
    }

    /// <summary>
    /// The three preview models are destroyed before the panel goes back. The null checks skip any
    /// model that is already gone.
    /// </summary>
    public override void ActionBack()
    {
        if (characterBody != null)
        {
            Destroy(characterBody.gameObject);
        } 
        
        if (petBody != null)
        {
            Destroy(petBody.gameObject);
        }

        if (vehicleBody != null)
        {
            Destroy(vehicleBody.gameObject);
        }
        
        base.ActionBack();
    }

    /// <summary>
    /// Opens the details panel for the preset at selectedIndex, which is not necessarily the
    /// equipped preset.
    /// </summary>
    public void ActionDetails()
    {
        var instance = PanelManager.Instance.Push("UI/Menu/PresetDetails");
        var details = instance.GetComponent<PresetDetailsScreen>();
        details.SetPreset(FarmManager.Instance.PresetList[selectedIndex]);
    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so the localization key ends in a number from
    /// 1 to 9.
    /// </summary>
    private string getRandomPresetName()
    {
        return Localization.Get("PresetName" + Random.Range(1, 10));
    }

    /// <summary>
    /// Tries the platform's text input first. When the platform reports UseManualInput, the in-game
    /// text input panel is shown instead. Both report back through onCreatePresetInput, each with
    /// its own random default name.
    /// </summary>
    public void ActionCreate()
    {
        var result = PlatformInterface.Instance.ShowTextInput(GameManager.MainPlayerIndex.Value, Localization.Get("CreatePresetTitle"), Localization.Get("PresetNameBody"), getRandomPresetName(), onCreatePresetInput, 40u);
        if (result == InputResult.UseManualInput)
        {
            PanelManager.Instance.ShowTextInput(Localization.Get("CreatePresetTitle"),Localization.Get("PresetNameBody"), getRandomPresetName(), onCreatePresetInput);
        }
    }

    /// <summary>
    /// On a confirmed name, asks FarmManager to create the preset. On failure, a message box is
    /// shown and the grid is left unchanged. On success, the new preset is taken to be the last one
    /// in the list, gets selected, and the grid is rebuilt.
    /// </summary>
    private void onCreatePresetInput(bool confirm, PlayerIndex player, string text)
    {
        if (confirm)
        {
            if (!FarmManager.Instance.CreatePlayerPreset(text))
            {
                PanelManager.Instance.ShowMessageBox(Localization.Get("CreateFarmErrorTitle"), Localization.Get("CreatePresetErrorBody"));
                return;
            }

            selectedIndex = FarmManager.Instance.PresetList.Count - 1;
            StopAllCoroutines();
            StartCoroutine(refreshButtonsDelayed());
        }
    }


}
