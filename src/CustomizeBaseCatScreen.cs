/*
 * Base for customize screens split into category tabs. Awake wires one button per child of
 * CategoryButtonGrid. setCategory, which the Next/Prev actions and the listeners all call,
 * highlights the tab, clears the item grid and lets the subclass refill it through
 * updateCategoryButtons. The tab at SpecialTabIndex shows the SpecialTab object instead of item
 * buttons.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using random = UnityEngine.Random;


public abstract class CustomizeBaseCatScreen : CustomizeBaseScreen
{
	[Header("Cateyory Properties")]
	public Transform CategoryButtonGrid;
	protected Button[] categoryButtons;
	public GameObject SpecialTab;
	protected int currentCategory;

	protected abstract void updateCategoryButtons();

	protected virtual int SpecialTabIndex
	{
		get { return 0; }
	}

	public override void Awake()
	{
		base.Awake();

		categoryButtons = CategoryButtonGrid.GetComponentsInChildren<Button>();
		for (int i = 0; i < CategoryButtonGrid.childCount; i++) {
			// Copies the loop index so each listener keeps its own category instead of sharing the
			// loop variable.
			int category = i;
			categoryButtons[i].onClick.AddListener(() => {
				setCategory(category);
			});
		}
	}
	
	protected void highlightTab()
	{
		for (int i = 0; i < categoryButtons.Length; i++) {
			if (!categoryButtons[i].gameObject.activeInHierarchy) {
				continue;
			}

			var animator = categoryButtons[i].GetComponent<Animator>();
			bool match = currentCategory == i;
			// The current tab gets the Pressed trigger; every other active tab gets Normal.
			animator.SetTrigger(match ? "Pressed" : "Normal");

			var sound = categoryButtons[i].GetComponent<UIButtonSound>();
			if (sound != null) {
				sound.OnSubmit(null);
			}
		}
		// Removes the previous tab's item buttons before any refill.
		SceneUtils.DestroyChildren(ButtonGrid.gameObject, false, false);

		if (SpecialTab != null) {
			SpecialTab.gameObject.SetActive(currentCategory == SpecialTabIndex);
			if (SpecialTab.gameObject.activeSelf) {
				// Selects the special tab's first child for navigation.
				var firstChild = SpecialTab.transform.GetChild(0);
				Selectable selectable = firstChild.GetComponent<Selectable>();
				selectable.Select();
            }
		}
	}

	protected void setCategory(int index)
	{
		// Clamped to 0..childCount; the check below uses the unclamped index.
		currentCategory = Mathf.Clamp(index, 0, CategoryButtonGrid.childCount);
		highlightTab();
		if (index != SpecialTabIndex) {
			updateCategoryButtons();
			centerOnSelectedRef.SetWidgets(ButtonGrid);
		}
	}

	public void ActionCategoryNext()
	{
		var index = currentCategory + 1;
		// Wraps around: with 4 tabs, Next from 3 goes to 0 and Prev from 0 goes to 3.
		if (index >= CategoryButtonGrid.childCount) {
			index = 0;
		}
		setCategory(index);
	}

	public void ActionCategoryPrev()
	{
		var index = currentCategory - 1;
		if (index < 0) {
			index = CategoryButtonGrid.childCount - 1;
		}
		setCategory(index);
	}

}
