/*
 * Lets a player pick what a planter holds. Start fills a grid with one button per enabled planter
 * item, skipping items whose DLC is not owned. Pressing a button applies that item and closes the
 * panel. SetDecoration must run before Start so that the button for the current contents can take
 * the focus. Every way of closing resumes the stage at the end of the frame.
 */
using System.Text;
using Logic.Farm.Buildings;
using Logic.Mode;
using Lorrevia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

class PlanterEditPanel : MilkPanel
{
	public GameObject ButtonPrefab;
	private Decoration decoration;
	private LocalPlayerScript player;
	private Button gridSelection;


	public override void Start()
	{
		base.Start();

		var grid = GetComponentInChildren<GridLayoutGroup>();
		var seeds = ShopManager.GetPlanterItems();

		StringBuilder sb = new StringBuilder();
		foreach (var seed in seeds)
		{
			if (!seed.IsEnabled || (seed.RequiresDLC && !FarmManager.Instance.OwnsDLC(seed.RequiredDLC)))
			{
				continue;
			}

			var obj = Instantiate(ButtonPrefab, grid.transform);
			var expansion = BaseShopHud.ExpansionPackage.Base;
			// Event items get the Event tag even when they also need DLC; only non-event DLC items
			// get the DLC tag.
			if (seed.IsEventItem || seed.IsEventReward)
			{
				expansion = BaseShopHud.ExpansionPackage.Event;
			}
			else if (seed.RequiresDLC)
			{
				expansion = BaseShopHud.ExpansionPackage.DLC;
			}
			BaseShopHud.SetupShopButton(obj, sb, SpriteLibrary.GetSprite(seed.SpriteId), UnlockState.Unlocked, true, BaseShopHud.NotificationIcon.None, expansion);
			var button = obj.GetComponent<Button>();
			button.onClick.AddListener(() => selectItem(seed));

			if (decoration != null && decoration.PlanterContents != null && decoration.PlanterContents.Item != null && seed == decoration.PlanterContents.Item)
			{
				button.Select();
			}
			else if (grid.transform.childCount <= 1)
			{
				// Otherwise focus goes to a button while it is the grid's only child, which is the
				// first one created if the grid started empty.
				button.Select();
			}
		}
	}

	private void selectItem(FarmItemDefinition item)
	{
		// The planter change and the resume wait for the end of the frame, while the panel closes
		// right away.
		StartCoroutine(Lorrevia.Utils.Coroutines.DelayUntilEndOfFrame(() =>
		{
			decoration.SetPlanterData(player, item);

			StageScript.Instance.Resume();
		}));

		base.ActionBack();
	}

	public void SetDecoration(Decoration decoration, LocalPlayerScript player)
	{
		this.decoration = decoration;
		this.player = player;
	}

	public override void Update()
	{
		base.Update();

		// OK takes the focus when the arrows reach it, so the grid's last focused button is kept
		// for it.
		var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		if (selected != null && selected.transform.parent != null && selected.transform.parent.GetComponent<GridLayoutGroup>() != null)
		{
			gridSelection = selected.GetComponent<Button>();
		}
	}

	/// <summary>
	/// Runs the click handler of the grid button that Update last saw focused, so the choice goes
	/// through selectItem.
	/// </summary>
	public void ActionOK()
	{
		// With nothing selected in the grid, OK behaves like back: it resumes without changing the planter.
		if (gridSelection != null)
		{
			gridSelection.onClick.Invoke();
		}
		else
		{
			StartCoroutine(Lorrevia.Utils.Coroutines.DelayUntilEndOfFrame(() => 
			{
				StageScript.Instance.Resume();
			}));

			base.ActionBack();
		}
	}

	public override void ActionBack()
	{
		StartCoroutine(Lorrevia.Utils.Coroutines.DelayUntilEndOfFrame(() =>
		{
			StageScript.Instance.Resume();
		}));

		base.ActionBack();
	}
}
