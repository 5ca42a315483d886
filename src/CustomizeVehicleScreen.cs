/*
 * Vehicle customization panel that edits the main preset's vehicle choices (antenna, body, pattern
 * and two colors) on a rotating preview model and writes them back only on apply. Category tabs
 * come from the base screen. The tab at SpecialTabIndex holds the color selectors instead of an
 * item list, so tab and category indices are translated around it. Start builds the preview and
 * the color selectors, opens the first tab, then runs the base start-up. Item picks come back
 * through updatePreview, and each tab's item list is built in updateCategoryButtons.
 */
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Awards;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;

public class CustomizeVehicleScreen : CustomizeBaseCatScreen
{
    /// <summary>
    /// Tab 2 has no VehicleCustomizationCategory of its own; every later tab maps to category
    /// number tab minus one.
    /// </summary>
    protected override int SpecialTabIndex => 2;

    private VehicleBody vehicleBody;
    private VehicleSelection selection;
    private MilkUISelectorColor primaryColorSelector;
    private MilkUISelectorColor secondaryColorSelector;

    protected override ResourceDefinition getResource(CustomizationItemDefinition def)
    {
        return VehicleManager.GetResources<ResourceDefinition>(def as VehicleItemDefinition);
    }

    public override void Start()
    {
        var avatar = FarmManager.Instance.MainPreset.Avatar;

        // Edits go into this separate VehicleSelection object, and ActionApply assigns it back
        // into the preset's vehicle selection.
        selection = new VehicleSelection(avatar.VehicleSelection);

        var vehicleStage = GameObject.Find("VehiclePreview").gameObject;
        var vehicleResource = ShopManager.LoadResourceGameObject("base", "VehiclePreview", "Characters/");
        var vehicleObj = UnityEngine.Object.Instantiate(vehicleResource);
        vehicleObj.transform.parent = vehicleStage.transform;
        vehicleObj.transform.Reset();
        vehicleBody = vehicleObj.GetComponent<VehicleBody>();
        vehicleBody.SetVehicle(selection);
        // Switches off emission on every particle system of the preview model.
        SetVehiclePreview();

        // Both selectors are filled from the same VehicleManager.ColorList, so a color value is a
        // position in that list.
        primaryColorSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelectorColor>(SpecialTab, "PrimaryColor");
        primaryColorSelector.Options.Clear();
                        
        foreach (var item in VehicleManager.ColorList)
        {
            primaryColorSelector.Options.Add(item.PreviewColor);
        }

        secondaryColorSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelectorColor>(SpecialTab, "SecondaryColor");
        secondaryColorSelector.Options.Clear();
                        
        foreach (var item in VehicleManager.ColorList)
        {
            secondaryColorSelector.Options.Add(item.PreviewColor);
        }

        // The stored colors are set before Refresh so the selectors open on them.
        primaryColorSelector.Value = selection.PrimaryColor;
        secondaryColorSelector.Value = selection.SecondaryColor;
        
        primaryColorSelector.Refresh();
        secondaryColorSelector.Refresh();

        // Opens the first tab and updates every tab's new-item marker before the base start-up
        // runs.
        setCategory(0);
        refreshCategoryNewIcons();
        base.Start();
    }

    private void refreshCategoryNewIcons()
    {
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            refreshCategoryNewIcon(i);
        }
    }

    protected override void onRefreshNewIcon()
    {
        refreshCategoryNewIcon(CurrentCategory());
    }

    /// <summary>
    /// Maps a category to its tab by stepping over the special tab. Category 2 or higher moves up
    /// one, so category 2 lands on tab 3, while categories 0 and 1 stay on tabs 0 and 1.
    /// </summary>
    private void refreshCategoryNewIcon(VehicleCustomizationCategory category)
    {
        var index = (int)category > 1
            ? (int)category + 1
            : (int)category;
        
        refreshCategoryNewIcon(index);
    }

    /// <summary>
    /// Inverse of the mapping above: tab 3 becomes category 2, and tab 1 stays category 1. The
    /// special tab has no marker. A marker shows when NewIconUI reports new items for that category
    /// combined with the currently selected body.
    /// </summary>
    private void refreshCategoryNewIcon(int categoryIndex)
    {
        if (categoryIndex == SpecialTabIndex) return;

        VehicleCustomizationCategory category;
        if (categoryIndex > SpecialTabIndex)
        {
            category = (VehicleCustomizationCategory)(categoryIndex - 1);
        }
        else
        {
            category = (VehicleCustomizationCategory) categoryIndex;
        }
        
        var newIconGo = SceneUtils.GetChildWithSuffix(categoryButtons[categoryIndex].gameObject, "IconNew", true);
        if (NewIconUI.CheckTractorNewItems(category, selection.Body))
        {
            newIconGo.SetActive(true);
        }
        else
        {
            newIconGo.SetActive(false);
        }
    }

    /// <summary>
    /// Uses the same tab-to-category mapping: currentCategory 4 returns category 3.
    /// </summary>
    private VehicleCustomizationCategory CurrentCategory()
    {
        if (currentCategory > SpecialTabIndex)
        {
            return (VehicleCustomizationCategory)(currentCategory - 1);
        }

        return (VehicleCustomizationCategory)currentCategory;
    }
    
    


    /// <summary>
    /// Only an item that is a different object from the current one marks changes and moves the
    /// selected mark from the old item to the new one. The preview is rebuilt in either case.
    /// </summary>
    protected override void updatePreview(CustomizationItemDefinition item)
    {
        switch (CurrentCategory())
        {
            case VehicleCustomizationCategory.Antenna:
                if(ReferenceEquals(selection.Antenna, item) == false)
                {
                    markChanges();
                    var oldAntenna = selection.Antenna;
                    selection.Antenna = item as VehicleAntennaDefinition;
                    SetSelected(item, oldAntenna, false);
                }
                break;

            case VehicleCustomizationCategory.Body:
                if(ReferenceEquals(selection.Body, item) == false)
                {
                    markChanges();
                    var oldBody = selection.Body;
                    selection.Body = item as VehicleBodyDefinition;
                    SetSelected(item, oldBody, false);
                }
                // Which items count as new depends on the body, so every tab's marker is checked
                // again after a body pick.
                refreshCategoryNewIcons();
                break;
            
            case VehicleCustomizationCategory.Pattern:
                if(ReferenceEquals(selection.Pattern, item) == false)
                {
                    markChanges();
                    var oldPattern = selection.Pattern;
                    selection.Pattern = item as VehiclePatternDefinition;
                    SetSelected(item, oldPattern, false);
                }
                break;
        }
        vehicleBody.SetVehicle(selection);
        SetVehiclePreview();
        base.updatePreview(item);
    }

    private void SetVehiclePreview()
    {
        var psList = vehicleBody.GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in psList)
        {
            ps.enableEmission = false;
        }
    }

    protected override void updateCategoryButtons()
    {
        var category = CurrentCategory();
        // The list is filtered by the current body, so the antennas and patterns offered depend on
        // selection.Body.
        var list = VehicleManager.GetItemEnum(category, selection.Body);
        CustomizationItemDefinition selected = null;

        switch (category)
        {
            case VehicleCustomizationCategory.Antenna:
                selected = selection.Antenna; 
                break;
            
            case VehicleCustomizationCategory.Pattern:
                selected = selection.Pattern;   
                break;

            case VehicleCustomizationCategory.Body:
                selected = selection.Body;
                break;
        }

        addButtons(list, selected);
    }

    public override void Update()
    {
        base.Update();

        if (vehicleBody != null)
        {
            // Rotation is applied each frame without time scaling. An itemRotation of 0.5 turns
            // the model by -30 degrees per frame.
            vehicleBody.transform.localRotation *= Quaternion.AngleAxis(-60f * itemRotation, Vector3.up);
        }
    }

    /// <summary>
    /// Color changes update the preview at once and mark changes. Nothing is saved until
    /// ActionApply.
    /// </summary>
    public void ActionSetPrimaryColor()
    {
        selection.PrimaryColor = primaryColorSelector.Value;
        vehicleBody.SetVehicle(selection);
        markChanges();
    }

    public void ActionSetSecondaryColor()
    {
        selection.SecondaryColor = secondaryColorSelector.Value;
        vehicleBody.SetVehicle(selection);
        markChanges();
    }

    /// <summary>
    /// Writes the edited selection into the main preset, saves, and unlocks the customize_tractor
    /// award before the base apply runs.
    /// </summary>
    public override void ActionApply()
    {
        var avatar = FarmManager.Instance.MainPreset.Avatar;

        avatar.VehicleSelection.Assign(selection);
        FarmManager.Instance.Save();
        AwardManager.Instance.UnlockAward(GameManager.MainPlayerIndex.Value, "customize_tractor");
        base.ActionApply();
    }

    /// <summary>
    /// The preview model belongs to this screen and is destroyed on cleanup.
    /// </summary>
    protected override void cleanup()
    {
        Destroy(vehicleBody.gameObject);
    }
}
