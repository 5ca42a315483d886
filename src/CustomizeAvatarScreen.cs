/*
 * Avatar editor screen. It spawns a preview character, fills the special tab's gender, height and
 * color controls from the current avatar, and routes item and control changes into a working
 * CharacterSelection that the preview shows after each change. Category tabs come from the base
 * class: tab 0 is the special tab, and tab i shows AvatarCustomizationCategory value i - 1.
 * Nothing reaches the preset until ActionApply assigns the working selection back, saves the farm
 * and unlocks an award; cleanup destroys the preview.
 */
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia.Game.Awards;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;

using random = UnityEngine.Random;


public class CustomizeAvatarScreen : CustomizeBaseCatScreen
{
	/// <summary>
	/// Preview instance spawned in Start; Update spins it and cleanup destroys it.
	/// </summary>
	CharacterBody characterBody;

	Logic.Mode.PlayerAvatar avatar;
	/// <summary>
	/// Working selection that every action edits; only ActionApply writes it back to the preset.
	/// </summary>
	CharacterSelection selection;

	MilkUISelector genderSelector;
	Slider scaleSlider;
	MilkUISelectorColor skinColorSelector;
	MilkUISelectorColor hairColorSelector;
	MilkUISelectorColor eyeColorSelector;

	/// <summary>
	/// Hair colors ordered by ColorSort; the hair selector's indices point into this list, not into
	/// CharacterManager.HairColorList.
	/// </summary>
	List<ColorTintDefinition> hairColorSortList;

	public override void Start()
	{
		avatar = FarmManager.Instance.MainPreset.Avatar;
		selection = new CharacterSelection(avatar.Selection);

		// The preview is parented under the scene object named AvatarPreview.
		var previewBase = GameObject.Find("AvatarPreview").gameObject;

		var characterPrefab = ShopManager.LoadResourceGameObject("base", "Player", "Characters/");
		var characterGameObject = Instantiate(characterPrefab);
		characterGameObject.transform.parent = previewBase.transform;
		characterGameObject.transform.Reset();

		characterBody = characterGameObject.GetComponent<CharacterBody>();
		characterBody.SetAvatar(selection);
		characterBody.PreviewMode = true;

		genderSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelector>("Gender");
		genderSelector.Options.Clear();
		genderSelector.Options.Add(Localization.Get("Male", true));
		genderSelector.Options.Add(Localization.Get("Female", true));
		// Male maps to option 0 and every other body type to option 1.
		genderSelector.Value = (selection.Features.BodyType == BodyTypes.Male) ? 0 : 1;
		genderSelector.Refresh();

		scaleSlider = SpecialTab.GetComponentInChildWithSuffix<Slider>("Height");
		// Scale is stored as a fraction of the slider's maximum. For example, scale 0.5 with
		// maxValue 2 puts the slider at 1; ActionSetScale divides it back.
		scaleSlider.value = selection.Features.Scale * scaleSlider.maxValue;

		skinColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("SkinColor");
		skinColorSelector.Options.Clear();
		foreach (var c in CharacterManager.SkinColorList) {
			skinColorSelector.Options.Add(c.PreviewColor);
		}

		hairColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("HairColor");
		hairColorSelector.Options.Clear();
		hairColorSortList = new List<ColorTintDefinition>(CharacterManager.HairColorList);
		hairColorSortList.Sort(SortColors);

		foreach (var c in hairColorSortList) {
			hairColorSelector.Options.Add(c.PreviewColor);
		}

		eyeColorSelector = SpecialTab.GetComponentInChildWithSuffix<MilkUISelectorColor>("EyeColor");
		eyeColorSelector.Options.Clear();
		foreach (var c in CharacterManager.EyesColorList) {
			eyeColorSelector.Options.Add(c.PreviewColor);
		}

		skinColorSelector.Value = selection.Features.SkinColor;
		// Converts the stored HairColorList index to its position in the sorted list, e.g. stored
		// entry 0 whose color sorts third shows as 2.
		hairColorSelector.Value = hairColorSortList.IndexOf(CharacterManager.HairColorList[selection.Features.HairColor]);
		eyeColorSelector.Value = selection.Features.EyeColor;
		skinColorSelector.Refresh();
		hairColorSelector.Refresh();
		eyeColorSelector.Refresh();

		// Opens on the special tab and marks new items on the other tabs before the base Start
		// runs.
		setCategory(0);
		refreshCategoryNewIcons();

		base.Start();
	}

	/// <summary>
	/// Sorts ascending by ColorSort; used to order the hair color options.
	/// </summary>
	private int SortColors(ColorTintDefinition ctd1, ColorTintDefinition ctd2)
	{
		return ctd1.ColorSort.CompareTo(ctd2.ColorSort);
	}

	protected override ResourceDefinition getResource(CustomizationItemDefinition def)
	{
		return CharacterManager.GetResources<ResourceDefinition>(def);
	}

	protected override void onRefreshNewIcon()
	{
		// The current tab index minus one gives the category, as in refreshCategoryNewIcon.
		var category = (AvatarCustomizationCategory)(currentCategory -1);
		refreshCategoryNewIcon(category);
	}

	void refreshCategoryNewIcons()
	{
		// Index 0 is included here, but the call skips it as the special tab.
		for (int i = 0; i < categoryButtons.Length; i++) {
			refreshCategoryNewIcon(i);
		}
	}

	void refreshCategoryNewIcon(AvatarCustomizationCategory category)
	{
		var categoryIndex = (int)(category + 1);
		refreshCategoryNewIcon(categoryIndex);
	}

	void refreshCategoryNewIcon(int categoryIndex)
	{
		// The special tab has no category and no new-item icon.
		if (categoryIndex == SpecialTabIndex) {
			return;
		}
		var category = (AvatarCustomizationCategory)(categoryIndex - 1);
		// The icon shows only when NewIconUI reports new items for this category and the current
		// body type.
		var iconNewObj = categoryButtons[categoryIndex].gameObject.GetChildWithSuffix("IconNew", true);

		if (NewIconUI.CheckAvatarNewItems(category, selection.Body.BodyType)) {
			iconNewObj.SetActive(true);
		} else {
			iconNewObj.SetActive(false);
		}
	}

	protected override void updatePreview(CustomizationItemDefinition item)
	{
		// In single-slot categories, a different item marks changes, and SetSelected gets the new
		// item and the previous one.
		switch ((AvatarCustomizationCategory)(currentCategory-1)) {
			case AvatarCustomizationCategory.Body:
				if (selection.Body != item) {
					markChanges();
					var itemSelected = selection.Body;
					selection.Body = item as CharacterBodyDefinition;
					SetSelected(item, itemSelected);
				}
				break;

            case AvatarCustomizationCategory.Head:
				if (selection.Head != item) {
					markChanges();
					var itemSelected = selection.Head;
					selection.Head = item as CharacterHeadDefinition;
					SetSelected(item, itemSelected);
				}
				break;

            case AvatarCustomizationCategory.Backpack:
				if (selection.Backpack != item) {
					markChanges();
					var itemSelected = selection.Backpack;
					selection.Backpack = item as CharacterBackpackDefinition;
					SetSelected(item, itemSelected);
				}
				break;

            case AvatarCustomizationCategory.Hair:
				if (selection.Hair != item) {
					markChanges();
					var itemSelected = selection.Hair;
					selection.Hair = item as CharacterHairDefinition;
					SetSelected(item, itemSelected);
				}
				break;

            case AvatarCustomizationCategory.Glasses:
				// The glasses tab lists both glasses and earrings head decos.
				var headDeco = item as CharacterHeadDecoDefinition;
				// Picking the default item clears the earrings and then sets the default deco,
				// passing each change to SetSelected.
				if (item.IsDefault) {
					var itemSelected = selection.ClearHeadDeco(CharacterHeadDecoTypes.Earrings);
					SetSelected(null, itemSelected);
					itemSelected = selection.SetHeadDeco(headDeco);
					SetSelected(headDeco, itemSelected);
				} else if (selection.GetHeadDeco(headDeco.DecoType) != item) {
					markChanges();
					var itemSelected = selection.SetHeadDeco(headDeco);
					SetSelected(headDeco, itemSelected, 
						headDeco.DecoType != CharacterHeadDecoTypes.Glasses && selection.Glasses.IsDefault);
				}
				break;
		}

		// The preview is refreshed on every call, whether or not anything changed.
		characterBody.SetAvatar(selection);
		base.updatePreview(item);
	}

	protected override void updateCategoryButtons()
	{
		var category = (AvatarCustomizationCategory)(currentCategory-1);

		// Which items are offered depends on the body type.
		var items = CharacterManager.GetItemEnum(category, selection.Features.BodyType);
		var activeItems = new List<CustomizationItemDefinition>();
		switch (category) {

			case AvatarCustomizationCategory.Body:
				activeItems.Add(selection.Body);
				break;

			case AvatarCustomizationCategory.Head:
				activeItems.Add(selection.Head);
				break;

			case AvatarCustomizationCategory.Backpack:
				activeItems.Add(selection.Backpack);
				break;

			// Default glasses count as active only when no earrings are worn, so with default
			// glasses and earrings only the earrings are active.
			case AvatarCustomizationCategory.Glasses:
				if (selection.Glasses != null) {
					if (!selection.Glasses.IsDefault || selection.Earrings == null) {
						activeItems.Add(selection.Glasses);
					}
				}
				if (selection.Earrings != null) {
					activeItems.Add(selection.Earrings);
				}
				break;

			case AvatarCustomizationCategory.Hair:
				activeItems.Add(selection.Hair);
				break;
		}
		addButtons(items, activeItems);
	}
	
	public override void Update()
	{
		base.Update();

		if (characterBody != null) {
			// Each frame, turns the preview around the vertical axis by -60 degrees times the
			// inherited itemRotation value.
			characterBody.transform.localRotation *= Quaternion.AngleAxis(-60f * itemRotation, Vector3.up);
		}
	}

	protected override void cleanup()
	{
		Destroy(characterBody.gameObject);
	}

	public void ActionSetGender()
	{
		// The selector index is cast directly to BodyTypes. New-item icons are refreshed because
		// the available items depend on body type.
		selection.SetBodyType((BodyTypes)genderSelector.Value);
		characterBody.SetAvatar(selection);

		refreshCategoryNewIcons();

		markChanges();
	}

	public void ActionSetScale()
	{
		// Returns while Start has not yet built the selection.
		if (selection == null) {
			return;
		}
		selection.Features.Scale = scaleSlider.value / scaleSlider.maxValue;
		characterBody.SetAvatar(selection);

		markChanges();
	}

	public void ActionSetSkinColor()
	{
		selection.Features.SkinColor = skinColorSelector.Value;
		characterBody.SetAvatar(selection);

		markChanges();
	}
	public void ActionSetHairColor()
	{
		// Maps the sorted position back to the HairColorList index stored on the avatar.
		selection.Features.HairColor = CharacterManager.HairColorList.IndexOf(hairColorSortList[hairColorSelector.Value]);
		characterBody.SetAvatar(selection);

		markChanges();
	}
	public void ActionSetEyeColor()
	{
		selection.Features.EyeColor = eyeColorSelector.Value;
		characterBody.SetAvatar(selection);

		markChanges();
	}

	public override void ActionApply()
	{
		// Copies the working selection into the preset's avatar, saves the farm, then grants the
		// award to the main player.
		FarmManager.Instance.MainPreset.Avatar.Selection.Assign(selection);
		FarmManager.Instance.Save(false);

		AwardManager.Instance.UnlockAward(GameManager.MainPlayerIndex.Value, "customize_avatar");

		base.ActionApply();
	}
}
