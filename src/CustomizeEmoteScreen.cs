/*
 * Edits the emote in one of four slots on a copy of the main avatar's selection, shows it on a
 * cloned player model under AvatarPreview, and writes it back and saves only on apply. The slot
 * index is static and clamped to 0–3, so it persists between openings and is set by the slot
 * picker before this menu is pushed.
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
using TMPro;

public class CustomizeEmoteScreen : CustomizeBaseScreen
{
	[Header("Customize Emote Properties")]
	public GameObject ChangeEmoteFX;
	// static int because the behavior when we enter and exit
	public static int SelectedEmoteSlot { get { return selectedEmoteSlot; } set { selectedEmoteSlot = Mathf.Clamp(value, 0, 3); } }
	/// <summary>
	/// Throttles the change effect: with the last burst at 1.0 s, a change at 1.2 s plays none and
	/// one at 1.35 s plays it.
	/// </summary>
	float lastEmoteChangeTime;
	static int selectedEmoteSlot = 0;

	// Animator and selector variables
	CharacterBody characterBody;
	CharacterAnimator characterAnimator;
	PlayerAvatar avatar;
	CharacterSelection selection;
	CharacterProps props;


	public override void Start()
	{
		// Starting the timer now means the preview run by addButtons during Start is within 0.30 s
		// and spawns no effect.
		lastEmoteChangeTime = Time.time;
		avatar = FarmManager.Instance.MainPreset.Avatar;
		selection = new CharacterSelection( avatar.Selection );

		// Create preview and components
		GameObject previewParent = GameObject.Find("AvatarPreview").gameObject;
		GameObject original = ShopManager.LoadResourceGameObject( "base", "Player", "Characters/" );
		GameObject clone = Instantiate( original );
		clone.transform.parent = previewParent.transform;
		clone.transform.Reset();

		characterBody = clone.GetComponent<CharacterBody>();
		characterBody.SetAvatar( selection );
		characterBody.PreviewMode = true;

		characterAnimator = clone.GetComponent<CharacterAnimator>();
		props = characterAnimator.GetComponentInChildren<CharacterProps>();

		// Create buttons
		IEnumerable<CustomizationItemDefinition> itemCollection = CharacterManager.GetItemEnum( AvatarCustomizationCategory.Emote,
									BodyTypes.Male
		);
		// The emote list is fetched for the male body type regardless of the avatar's own body
		// type, and the slot's current emote is the one focused.
		addButtons( itemCollection, selection.EmoteList[ SelectedEmoteSlot ] );

		var buttons = ButtonGrid.GetComponentsInChildren<Selectable>();
		centerOnSelectedRef.SetWidgets( buttons );
		base.Start();
	}

	public override void Update()
	{
		base.Update();
		if( characterBody != null ) {
			// Rotation compounds each frame: an itemRotation of 0.05 turns the model 3 degrees
			// about its up axis, opposite in sense to the input.
			characterBody.transform.localRotation *= Quaternion.AngleAxis( -60f * itemRotation, Vector3.up );
		}
	}

	protected override ResourceDefinition getResource( CustomizationItemDefinition def )
	{
		return CharacterManager.GetResources<ResourceDefinition>( def );
	}

	protected override void cleanup()
	{
		Destroy( characterBody.gameObject );
	}

	protected override void updatePreview( CustomizationItemDefinition item )
	{
		// Only a different emote is stored and marked as a change; the gesture below still replays
		// when the same button is clicked again.
		if( selection.EmoteList[ SelectedEmoteSlot ] != item )
		{
			markChanges();
			CustomizationItemDefinition oldItem = selection.EmoteList[SelectedEmoteSlot];
			selection.EmoteList[ SelectedEmoteSlot ] = (CharacterEmoteDefinition) item;
			SetSelected(item, oldItem );
		}

		if( characterAnimator != null ) {
			var emote = CharacterManager.GetResources<ResourceEmoteDefinition>( item );
			characterAnimator.SetCurrentGesture( emote, selection.Body.BodyType );
			if( props != null )
			{
				// Emotes with no prop stop any prop animation left from the previous emote.
				if( emote.Prop == CharacterProps.PropType.None )
				{
					props.StopAnim();
				}
				else
				{
					props.StartEmoteAnim(emote);
				}
			}

			if( ChangeEmoteFX != null && Time.time - lastEmoteChangeTime > 0.30f )
			{
				lastEmoteChangeTime = Time.time;
				GameObject.Instantiate( ChangeEmoteFX,
										characterBody.transform.position,
										Quaternion.identity );
			}
		}

		base.updatePreview( item );
	}

	public override void ActionApply()
	{
		// Applying assigns the edited selection to the main avatar, saves, then exits without the
		// discard prompt.
		FarmManager.Instance.MainPreset.Avatar.Selection.Assign( selection );
		FarmManager.Instance.Save();
		base.ActionApply();
	}
}
