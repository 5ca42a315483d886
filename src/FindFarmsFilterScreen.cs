/*
 * Edits the search settings for finding farms: a filter, a minimum permission level and a sort
 * order, plus an optional name. Awake finds the three selectors and the name button by name
 * suffix. Start fills the selectors from the current findParameters, so FindParameters should be
 * set before the panel starts. Closing with back or with a confirmed name writes the selector
 * positions back into findParameters, closes the panel and raises OnBack. Listeners read the
 * result through FindParameters.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


using Lorrevia;
using Lorrevia.Game;
using TMPro;

public class FindFarmsFilterScreen : MilkPanel
{
	private MilkUISelector searchFilterSelector;
	private MilkUISelector permissionsSelector;
	private MilkUISelector sortSelector;
	private Button usernameButton;

	public string SearchFilterSelectorTag = "SearchFilter";
	public string PermissionsTag = "Permissions";
	public string SortTag = "Sort";
	public string UsernameTag = "Username";

	/// <summary>
	/// Holds both the values shown at Start and the result read by the OnBack listener.
	/// </summary>
	private FindFarmsScreen.FindParameters findParameters;

	public event Action OnBack;

	public FindFarmsScreen.FindParameters FindParameters
	{
		get { return findParameters; }
		set { findParameters = value; }
	}

	public override void Awake()
	{
		base.Awake();
		searchFilterSelector = Lorrevia.Utils.SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, SearchFilterSelectorTag);

		permissionsSelector = Lorrevia.Utils.SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, PermissionsTag);
		sortSelector = Lorrevia.Utils.SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, SortTag);
		usernameButton = Lorrevia.Utils.SceneUtils.GetComponentInChildWithSuffix<Button>(gameObject, UsernameTag);
	}

	public override void Start()
    {
		base.Start();
		GetSearchFilters();
		GetPermissions();
		GetSort();
	}

	void GetSearchFilters()
    {
		if (searchFilterSelector == null)
			return;

		searchFilterSelector.Options.Clear();

		// Four options are built, one for each of the first four SearchFilters values. Each key is
		// "SearchFilter_" plus the enum value's name, so option index and enum value stay equal.
		for (int i = 0; i < 4; i++)
        {
			searchFilterSelector.Options.Add(Localization.Get("SearchFilter_" + (FindFarmsScreen.FindParameters.SearchFilters)i));

			// If the stored filter matches none of the four, the selector keeps its previous
			// Value.
			if (i == (int)findParameters.SearchFilter)
			{
				searchFilterSelector.Value = i;
			}
        }

		searchFilterSelector.Refresh();
    }

	void GetPermissions()
    {
		if (permissionsSelector == null)
			return;

		permissionsSelector.Options.Clear();

		// Option order must match the numeric PlayerPermissions values, because the selector index
		// is cast straight to and from that enum.
		permissionsSelector.Options.Add(Localization.Get("PermissionNone"));
		permissionsSelector.Options.Add(Localization.Get("PermissionHarvest"));
		permissionsSelector.Options.Add(Localization.Get("PermissionCustom"));
		permissionsSelector.Options.Add(Localization.Get("PermissionQuests"));
		permissionsSelector.Options.Add(Localization.Get("PermissionPlant"));

		permissionsSelector.Value = (int)findParameters.MinimumPermissions;

		permissionsSelector.Refresh();
	}

	void GetSort()
    {
		if (sortSelector == null)
			return;

		sortSelector.Options.Clear();

		// Same pattern as the filters: the index is the SortModes value and the key uses its name.
		for (int i = 0; i < 4; i++)
		{
			sortSelector.Options.Add(Localization.Get("SearchSort_" + (FindFarmsScreen.FindParameters.SortModes)i));

			if (i == (int)findParameters.SortMode)
			{
				sortSelector.Value = i;
			}
		}

		sortSelector.Refresh();
	}

	public void ActionUsername()
    {
		// A null name is shown as an empty field.
		PanelManager.Instance.ShowTextInput(Localization.Get("FilterByName"), Localization.Get("FilterByNameText"), findParameters.Name ?? string.Empty, OnTextDialogComplete);
	}

	private void OnTextDialogComplete(bool isValid, Lorrevia.PlayerIndex who, string result)
	{
		// Cancelling the name dialog changes nothing and leaves this screen open.
		if (!isValid)
		{
			return;
		}

		// Confirming a name reads the selectors and closes the screen; the name is kept as entered,
		// empty included.
		findParameters.Name = result;
		findParameters.SortMode = (FindFarmsScreen.FindParameters.SortModes)sortSelector.Value;
		findParameters.SearchFilter = (FindFarmsScreen.FindParameters.SearchFilters)searchFilterSelector.Value;
		findParameters.MinimumPermissions = (PlayerPermissions)permissionsSelector.Value;
		base.ActionBack();

		if(OnBack != null)
		{
			OnBack();
		}
	}

	public override void ActionBack()
	{
		// Closing with back keeps the previous Name and stores only the three selector values.
		findParameters.SortMode = (FindFarmsScreen.FindParameters.SortModes)sortSelector.Value;
		findParameters.SearchFilter = (FindFarmsScreen.FindParameters.SearchFilters)searchFilterSelector.Value;
		findParameters.MinimumPermissions = (PlayerPermissions)permissionsSelector.Value;

		base.ActionBack();

		if (OnBack != null)
		{
			OnBack();
		}
	}
}
