/*
 * Customizes the pet on a copy of the avatar's pet selection, previewed on a cloned pet model
 * under PetPreview. Item tabs are filled through updateCategoryButtons and routed through
 * updatePreview by the current category. Tab 3 instead holds a size slider and three colour
 * selectors whose Action methods write straight into the selection. Changes refresh the model with
 * SetPet and mark pending changes; apply writes the selection back to the avatar and saves.
 */
#pragma warning disable 0649
using Logic;
using Logic.Mode;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Lorrevia;

public class CustomizePetScreen : CustomizeBaseCatScreen
{
	PetBody petBody;
	PlayerAvatar avatar;
	PetSelection selection;
	Slider scaleSlider;
	MilkUISelectorColor eyeColorSelector;
	MilkUISelectorColor collarColorSelector;
	MilkUISelectorColor detailColorSelector;

	/// <summary>
	/// Index 3 is the tab of slider and colour selectors; it has no item list and no New badge.
	/// </summary>
	protected override int SpecialTabIndex { get { return 3; } }

	public override void Start()
	{
		avatar = FarmManager.Instance.MainPreset.Avatar;
		selection = new PetSelection( avatar.PetSelection );

		// Create preview and components
		GameObject previewParent = GameObject.Find("PetPreview").gameObject;
		GameObject original = ShopManager.LoadResourceGameObject( "base", "Pet", "Pets/" );
		GameObject clone = Instantiate( original );
		clone.transform.parent = previewParent.transform;
		clone.transform.Reset();


		petBody = clone.GetComponent<PetBody>();
		petBody.SetPet( selection );

		scaleSlider = SpecialTab.GetComponentInChildWithSuffix<Slider>("Size", false);
		// The slider shows scale as a share of its maximum: scale 0.5 with a maximum of 10 shows
		// 5, and ActionSetScale divides back to 0.5.
		scaleSlider.value = selection.Scale * scaleSlider.maxValue;
		eyeColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("EyeColor", false);
		eyeColorSelector.Options.Clear();
		foreach (var item in PetManager.EyesColorList)
		{
			eyeColorSelector.Options.Add(item.PreviewColor);
		}
		collarColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("CollarColor", false);
		collarColorSelector.Options.Clear();
		detailColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("DetailColor", false);
		detailColorSelector.Options.Clear();
		// Collar and detail selectors share the collar palette, so their values index the same
		// list.
		foreach (var item in PetManager.CollarColorList)
		{
			collarColorSelector.Options.Add(item.PreviewColor);
			detailColorSelector.Options.Add(item.PreviewColor);
		}

		// Each selector takes the pet's current index and is then refreshed to show it.
		eyeColorSelector.Value = selection.EyeColor;
		collarColorSelector.Value = selection.CollarColor;
		detailColorSelector.Value = selection.DetailColor;
		eyeColorSelector.Refresh();
		collarColorSelector.Refresh();
		detailColorSelector.Refresh();

		// Opening on the first tab fills the grid before base.Start, so that initial preview is
		// not counted as a change.
		setCategory(0);
		refreshCategoryNewIcons();

		base.Start();
	}

	protected override ResourceDefinition getResource(CustomizationItemDefinition def)
	{
		return PetManager.GetResources<ResourceDefinition>( def as PetItemDefinition );
	}

	protected override void onRefreshNewIcon()
	{
		// After an item is visited only the current tab's New badge can have changed, so only it
		// is rechecked.
		PetCustomizationCategory category = (PetCustomizationCategory)currentCategory;
		this.refreshCategoryNewIcon(category);
	}

	void refreshCategoryNewIcons()
	{
		for( int i = 0; i < categoryButtons.Length; i++ )
		{
			refreshCategoryNewIcon(i);
		}
	}

	void refreshCategoryNewIcon( PetCustomizationCategory category )
	{
		int index = (int)category;
		refreshCategoryNewIcon(index);
	}

	void refreshCategoryNewIcon( int categoryIndex )
	{
		// The special tab has no items that can be new, so its badge is left alone.
		if( categoryIndex == SpecialTabIndex )
		{
			return;
		}

		PetCustomizationCategory category = (PetCustomizationCategory)categoryIndex;
		GameObject overlay = categoryButtons[categoryIndex].gameObject.GetChildWithSuffix("IconNew", true);
		if(NewIconUI.CheckPetNewItems(category))
		{
			overlay.SetActive(true);
		}
		else
		{
			overlay.SetActive(false);
		}
	}

	protected override void updatePreview( CustomizationItemDefinition item )
	{
		// The current tab decides which part of the selection an item replaces; an unchanged item
		// only refreshes the model.
		switch ((PetCustomizationCategory)currentCategory)
        {
            case PetCustomizationCategory.Pet:
				if( selection.Body != item )
				{
					markChanges();
					var def = selection.Body;
					selection.Body = item as PetBodyDefinition;
					SetSelected( item, def );
				}
                break;
            case PetCustomizationCategory.Collar:
				if( selection.Collar != item )
				{
					markChanges();
					var def = selection.Collar;
					selection.Collar = item as PetCollarDefinition;
					SetSelected( item, def );
				}
                break;
            case PetCustomizationCategory.Tag:
				if( selection.Tag != item )
				{
					markChanges();
					var def = selection.Tag;
					selection.Tag = item as PetTagDefinition;
					SetSelected( item, def );
				}
                break;
        }

		// SetPet runs even when nothing changed, so clicking the current item still refreshes the
		// model.
		petBody.SetPet( selection );
		base.updatePreview( item);
	}

	protected override void updateCategoryButtons()
	{
		PetCustomizationCategory category = (PetCustomizationCategory)currentCategory;
		IEnumerable<CustomizationItemDefinition> itemCollection = PetManager.GetItemEnum(category);
		CustomizationItemDefinition selectedItem = null; 
		// Categories without a case leave selectedItem null, so addButtons focuses the first
		// button.
		switch( category )
		{
			case PetCustomizationCategory.Pet:
				selectedItem = selection.Body;
				break;
			case PetCustomizationCategory.Collar:
				selectedItem = selection.Collar;
				break;
			case PetCustomizationCategory.Tag:
				selectedItem = selection.Tag;
				break;
		}
		addButtons( itemCollection, selectedItem );
	}

	public override void Update()
	{
		base.Update();
		if( petBody != null ) {
			petBody.transform.localRotation *= Quaternion.AngleAxis( -60f * itemRotation, Vector3.up );
		}
	}

	protected override void cleanup()
	{
		Destroy( petBody.gameObject );
	}

    public void ActionSetScale()
    {
		// selection is null until Start builds it, so slider events before then are ignored.
		if( selection == null )
		{
			return;
		}
		selection.Scale = scaleSlider.value / scaleSlider.maxValue;
		petBody.SetPet(selection);
		markChanges();
    }

    public void ActionSetEyeColor()
    {
		// Colour setters store the selector's index and mark changes even when the value is
		// unchanged.
		selection.EyeColor = eyeColorSelector.Value;
		petBody.SetPet(selection);
		markChanges();
    }

    public void ActionSetCollarColor()
    {
		selection.CollarColor = collarColorSelector.Value;
		petBody.SetPet(selection);
		markChanges();
    }

    public void ActionSetDetailColor()
    {
		selection.DetailColor = detailColorSelector.Value;
		petBody.SetPet(selection);
		markChanges();
    }

	public override void ActionApply()
	{
		// Applying assigns the edited pet selection to the main avatar, saves, then exits without
		// the discard prompt.
		FarmManager.Instance.MainPreset.Avatar.PetSelection.Assign( selection );
		FarmManager.Instance.Save();
		base.ActionApply();
	}
}
