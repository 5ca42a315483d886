/*
 * Provides the shared flow for customization menus: subclasses build a grid of item buttons with
 * addButtons, and clicking or selecting a button sends the item to their updatePreview override.
 * That override edits a working selection and calls SetSelected to move the Equipped icon. Each
 * frame Update turns menu-aim input and right-half mouse drags into itemRotation, which subclasses
 * apply to their preview model. markChanges only counts once Start has run, so choices made while
 * a subclass builds its screen before calling base.Start do not trigger the discard prompt in
 * ActionBack. Exit runs the subclass cleanup before the panel's own back action.
 */
#pragma warning disable 0649
using Logic;
using Logic.Mode;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Lorrevia;
using System.Xml.Linq;

public abstract class CustomizeBaseScreen : MilkPanel
{
	[Header("Customize Properties")]
	// general references
	public GameObject ButtonPrefab;
	public Transform ButtonGrid;
	// list to save items for center on selectable component
	List<KeyValuePair<CustomizationItemDefinition, GameObject>> buttons = new List<KeyValuePair<CustomizationItemDefinition, GameObject>>();
	/// <summary>
	/// Items currently shown as equipped; index 0 is the item whose button gets focus when the grid
	/// is built, and the new-icon handlers read this live list rather than the list passed to
	/// addButtons.
	/// </summary>
	List<CustomizationItemDefinition> selectedItems = new List<CustomizationItemDefinition>();
	protected UICenterOnSelected centerOnSelectedRef;

	// Track when a change has been done, to prevent from exiting without prompt.
	bool initialized = false;
	bool pendingChanges = false;

	// Notify the user to changes are about to be discarded.
	protected void markChanges()
	{
		// Before Start sets initialized, edits are part of building the screen, so they are
		// ignored here.
		if( initialized )
		{
			pendingChanges = true;
		}
	}

	// Get resource definitions to re-assemble the character
	protected abstract ResourceDefinition getResource( CustomizationItemDefinition def );

	public override void Awake()
	{
		base.Awake();
		centerOnSelectedRef = GetComponentInChildren<UICenterOnSelected>();
	}

	public override void Start()
	{
		initialized = true;
		base.Start();
	}

	public const float DragScreenThreshold = 0.5f;    // Setting this too low will make it hard to activate while dragging
	protected float itemRotation = 0;
	protected bool rotatingItem = false;

	protected virtual void updatePreview( CustomizationItemDefinition item )
	{

	}

	public override void Update()
	{
		base.Update();

		// Stick or key aim gives a frame-rate-scaled turn: an x of 1 at 60 fps adds 2.5 / 60,
		// about 0.042.
		Vector2 direction = Lorrevia.Input.InputManager.MenuAim();
		float newRotation = direction.x * 2.5f * Time.deltaTime;

		if( rotatingItem )
		{
			if( Input.GetMouseButtonUp(0) )
			{
				rotatingItem = false;
			}
		}
		else
		{
			if( Input.GetMouseButtonDown(0) )
			{
				// A drag starts only when the press lands on the right half of the screen, for
				// example at x 1000 or more on a 1920-wide screen.
				if( Input.mousePosition.x >= Screen.width * 0.5f )
				{
					rotatingItem = true;
				}
			}
		}

		if( rotatingItem )
		{
			// While dragging, raw horizontal mouse motion is added on top of the aim input;
			// itemRotation is overwritten every frame, so it is a per-frame delta rather than an
			// accumulated angle.
			float mouseX = Input.GetAxisRaw("Mouse X");
			newRotation += mouseX * 0.1f;
		}

		itemRotation = newRotation;
	}


	protected void addButtons( IEnumerable<CustomizationItemDefinition> collection, CustomizationItemDefinition selectedItem )
	{
		IEnumerable<CustomizationItemDefinition> itemCollection = collection;
		// A null selectedItem still yields a one-entry list; no button matches it, so the grid
		// falls back to focusing its first button.
		var selectedItems = new List<CustomizationItemDefinition>
		{ selectedItem };
		addButtons( itemCollection, selectedItems );
	}

	protected int Comparer( CustomizationItemDefinition a, CustomizationItemDefinition b )
	{
		// Items that are default, not unlocked, DLC, event rewards, or that both lack a Family
		// keep CharacterManager's order. Otherwise an item with a Family sorts before one without,
		// so Family "Hats" against an empty Family returns -1, and two different families compare
		// as strings.
		if( a.IsDefault || b.IsDefault ||
			FarmManager.Instance.IsUnlocked( a ) != UnlockState.Unlocked || FarmManager.Instance.IsUnlocked( b ) != UnlockState.Unlocked ||
			a.RequiresDLC || b.RequiresDLC || a.IsEventReward || b.IsEventReward ||
			(string.IsNullOrEmpty( a.Family ) && string.IsNullOrEmpty(b.Family) ) )
		{
			return CharacterManager.CompareItems( a, b );
		}
		else
		{
			if( string.IsNullOrEmpty( a.Family ) )
			{
				return 1;
			}
			else if ( string.IsNullOrEmpty( b.Family ) )
			{
				return -1;
			}
			else if ( a.Family == b.Family )
			{
				return CharacterManager.CompareItems( a, b );
			}
			else
			{
				return a.Family.CompareTo( b.Family );
			}
		}
	}

	protected void addButtons( IEnumerable<CustomizationItemDefinition> collection, List<CustomizationItemDefinition> selectedItems )
	{
		buttons.Clear();
		this.selectedItems.Clear();
		// Copied into the field because the selection handlers created below read it later, after
		// SetSelected may have changed it.
		this.selectedItems.AddRange( selectedItems );
		bool setSelection = false;

		List<CustomizationItemDefinition> sortedCollection = new List<CustomizationItemDefinition>( collection );
		sortedCollection.Sort( Comparer );

		foreach(CustomizationItemDefinition item in sortedCollection)
		{
			if( item == null )
			{
				break;
			}

			UnlockState lockState = FarmManager.Instance.IsUnlocked( item );   
			if( lockState == UnlockState.Locked_Event || lockState == UnlockState.Locked_Secret || lockState == UnlockState.Locked_DLC ) {
				// Hide special or event items when already locked
				continue;
			}

			GameObject buttonInstance = Instantiate( ButtonPrefab, ButtonGrid );
			// adding button behavior
			Button button = buttonInstance.GetComponent<Button>();

			StringBuilder sb = new StringBuilder();
			// Locked items that stay visible show their requirement as the required level followed
			// by the localized level snippet; unlocked items get an empty label.
			if (lockState != UnlockState.Unlocked) {
				sb.AppendNumber( item.RequiredLevel );
				sb.Append(Localization.GetSnippet( "{PlayerLevel}" ));
			}

			// Equipped wins over New: an unvisited, unlocked item that is also in the passed
			// selection shows only the Equipped icon.
			var newIcon = !FarmManager.Instance.IsItemVisited( item ) && lockState == UnlockState.Unlocked;
			var equippedIcon = selectedItems.Contains( item );
			var iconFlag = equippedIcon ? BaseShopHud.NotificationIcon.Equipped : (newIcon ? BaseShopHud.NotificationIcon.New : BaseShopHud.NotificationIcon.None);

			// The Event or DLC badge is used only when the item's event or DLC definition is
			// found; otherwise the button keeps the Base look.
			var type = BaseShopHud.ExpansionPackage.Base;
			if( item.IsEventItem || item.IsEventReward )
			{
				var eventDef = Logic.Events.EventManager.GetEvent( item.SeasonalEvent );
				if( eventDef != null )
				{
					type = BaseShopHud.ExpansionPackage.Event;
				}
			}
			else if (item.RequiresDLC)
			{
				var dlcDef = DLCManager.GetDLC( item.RequiredDLC );
				if( dlcDef != null )
				{
					type = BaseShopHud.ExpansionPackage.DLC;
				}
			}

			BaseShopHud.SetupShopButton( buttonInstance, sb, SpriteLibrary.GetSprite(item.SpriteId), lockState, true, iconFlag, type );

			// Focusing the first selected item also runs updatePreview so the preview model shows
			// the current choice.
			if( selectedItems.Count > 0 && selectedItems[0] == item )
			{
				setSelection = true;
				button.Select();
				updatePreview( item );
			}

			// Locked buttons get no click listener, so they can be focused but never previewed or
			// chosen.
			if( lockState == UnlockState.Unlocked )
			{
				button.onClick.AddListener(() => {
					updatePreview( item );
				});
			}

			// The first time an unvisited item's button is selected it is recorded as visited,
			// subclasses refresh their tab badges through onRefreshNewIcon, and the New icon
			// becomes Equipped or nothing based on the current selection.
			if( newIcon ) {
				UISelectionNotifier notifier = button.gameObject.AddComponent<UISelectionNotifier>();
				notifier.OnSelection += ()=>
				{
					if( lockState == UnlockState.Unlocked )
					{
						FarmManager.Instance.SetVisitedItem( item );
						onRefreshNewIcon();
					}

					if( this.selectedItems.Contains(item) )
					{
						BaseShopHud.RefreshNotificationButtonIcon( buttonInstance, BaseShopHud.NotificationIcon.Equipped );
					}
					else
					{
						BaseShopHud.RefreshNotificationButtonIcon( buttonInstance, BaseShopHud.NotificationIcon.None );
					}
				};
			}

			buttons.Add( new KeyValuePair<CustomizationItemDefinition, GameObject>(item, buttonInstance));
		}

		// Make sure to always select the element if we need to (there is no selectables right now, so it's not trigger Updatepreview)
		if( !setSelection && buttons.Count > 0 )
		{
			Button button = buttons[0].Value.GetComponent<Button>();
			button.Select();
			updatePreview( buttons[0].Key );
		}
	}

	protected void SetSelected( CustomizationItemDefinition definition, CustomizationItemDefinition previousDef, bool clearSelectedItems = false )
	{
		// In single-choice mode only the previous item leaves the list; with clearSelectedItems
		// every selected item is dropped after the loop.
		if( !clearSelectedItems )
		{
			selectedItems.Remove( previousDef );
		}
		// The loop must run before the list is cleared, because it reads selectedItems to find
		// which buttons still show Equipped.
		foreach( var obj in buttons )
		{
			if( obj.Key == definition )
			{
				BaseShopHud.RefreshNotificationButtonIcon(obj.Value, BaseShopHud.NotificationIcon.Equipped);
			}
			else if ( clearSelectedItems && selectedItems.Contains(obj.Key) )
			{
				BaseShopHud.RefreshNotificationButtonIcon(obj.Value, BaseShopHud.NotificationIcon.None);
			}
			else if( obj.Key == previousDef )
			{
				BaseShopHud.RefreshNotificationButtonIcon(obj.Value, BaseShopHud.NotificationIcon.None);
			}
		}

		if( clearSelectedItems )
		{
			selectedItems.Clear();
		}

		// A null definition only clears the old choice without adding a new one.
		if( definition != null )
		{
			selectedItems.Add( definition );
		}
	}

	protected virtual void onRefreshNewIcon()
	{

	}

	public virtual void ActionApply()
	{
		// Clearing the flag first means applying never shows the discard prompt.
		pendingChanges = false;
		Exit();
	}

	public override void ActionBack()
	{
		if( pendingChanges )
		{
			// The dialog's answer goes to DialogExit, which exits only on yes.
			PanelManager.Instance.ShowDialog( "UI/Menu/Dialog", Localization.Get( "DiscardChangesTitle" ), Localization.Get( "DiscardChangesBody" ),
										Localization.Get( "DialogYes" ), Localization.Get( "DialogNo" ), false, DialogExit );
		}
		else
		{
			Exit();
		}
	}

	void DialogExit( bool back )
	{
		if( back )
		{
			Exit();
		}
	}

	public virtual void Exit()
	{
		// Subclasses destroy their preview model in cleanup before the panel closes.
		cleanup();
		base.ActionBack();
	}

	protected abstract void cleanup();

}
