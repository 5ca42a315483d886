/*
 * Shows four emote slot buttons, each labelled with the input binding for its gesture and showing
 * the slot's current emote icon; pressing one stores the slot in CustomizeEmoteScreen and pushes
 * the emote menu. Icons are re-read from the main avatar's selection whenever the panel becomes
 * interactable again, so they reflect changes applied in the pushed menu.
 */
#pragma warning disable 0649
using Logic;
using Logic.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.UI;
public class CustomizeEmoteSelectionScreen : MilkPanel
{
	public GameObject ButtonPrefab;
	GridLayoutGroup grid;

	public override void Awake()
	{
		base.Awake();
		grid = GetComponentInChildren<GridLayoutGroup>();
		// create buttons
		for( int i = 0; i < 4; i++ )
		{
			// Shop overlays that do not apply to slots are stripped: the New icon is destroyed and
			// the DLC and event badges hidden.
			var buttonInstance = Instantiate( ButtonPrefab, grid.transform );
			var iconNew = buttonInstance.GetComponentInChildWithSuffix<Image>("IconNew", false);
			if ( iconNew != null)
			{
				Destroy(iconNew.gameObject);
			}
			var overlayDLC = buttonInstance.GetComponentInChildWithSuffix<Image>("OverlayDLC", false);
			if ( overlayDLC != null)
			{
				overlayDLC.enabled = false;
			}
			var overlayEvent = buttonInstance.GetComponentInChildWithSuffix<Image>("OverlayEvent", false);
			if ( overlayEvent != null)
			{
				overlayEvent.enabled = false;
			}
			var label = buttonInstance.GetComponentInChildren<TMPro.TextMeshProUGUI>();
			if ( label != null )
			{
				// Assumes Gesture1 to Gesture4 are consecutive enum values, so slot i maps to Gesture1 +
				// i.
				var action = CharacterInput.InputActions.Gesture1 + i;
				label.text = ControllerBindsText.Get(action);
			}
			var button = buttonInstance.GetComponent<Button>();
			// local copy to not mess with lambda binding
			int temp = i;
			button.onClick.AddListener(()=>{
				customizeEmote( temp );
			});
		}
		updateButtonData();
	}

	public override void Start()
	{
		base.Start();
		// Child 0 is the first slot button created in Awake.
		Button first = grid.transform.GetChild(0).GetComponent<Button>();
		if( first != null )
		{
			first.Select();
		}
	}

	void customizeEmote( int slot )
	{
		CustomizeEmoteScreen.SelectedEmoteSlot = slot;
		ActionPush( "UI/Menu/CustomizeEmoteMenu" );
	}

	void updateButtonData()
	{
		PlayerAvatar avatar = FarmManager.Instance.MainPreset.Avatar;
		CharacterSelection selection = new CharacterSelection( avatar.Selection );
		// Child order matches slot order because Awake created the buttons in slot order.
		for( int i = 0; i < 4; i++ )
		{
			GameObject buttonInstance = grid.transform.GetChild( i ).gameObject;
			Image icon = buttonInstance.GetComponentInChildWithSuffix<Image>("Icon", false);

			var emote = selection.EmoteList[i];
			icon.sprite = SpriteLibrary.GetSprite( emote.SpriteId );
		}
	}

	protected override void OnInteractable( bool value )
	{
		base.OnInteractable( value );
		updateButtonData();
	}
}
