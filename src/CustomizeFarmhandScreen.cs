/*
 * Lets the player pick the farmhand's body. Start builds a working FarmhandSelection from the main
 * preset, derives a full character selection for it from the FarmhandClothes resource and a fresh
 * random seed, and previews it on a cloned player model. Each chosen body definition is resolved
 * to the concrete body for the preview's body type, and apply writes the farmhand selection back
 * and saves.
 */
#pragma warning disable 0649
using Logic;
using Logic.Mode;
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Lorrevia;

public class CustomizeFarmhandScreen : CustomizeBaseScreen
{
	CharacterBody characterBody;
	CharacterSelection selection;
	FarmhandSelection farmhandSelection;
	FarmhandClothesDefinition clothesDefinition;
	long randomValue;

	public override void Start()
	{
		Lorrevia.Utils.GameMath.Random.Randomize( 10 );
		// The seed read here is what GetSelection uses to build the preview outfit.
		randomValue = Lorrevia.Utils.GameMath.Random.CurrentSeed;

		clothesDefinition = Resources.Load<FarmhandClothesDefinition>("FarmhandClothes");
		farmhandSelection = new FarmhandSelection( FarmManager.Instance.MainPreset.Farmhand );
		selection = clothesDefinition.GetSelection( randomValue, farmhandSelection );

		GameObject previewParent = GameObject.Find("AvatarPreview").gameObject;
		GameObject original = ShopManager.LoadResourceGameObject( "base", "Player", "Characters/" );
		GameObject clone = Instantiate( original );
		clone.transform.parent = previewParent.transform;
		clone.transform.Reset();


		characterBody = clone.GetComponent<CharacterBody>();
		characterBody.SetAvatar( selection );
		characterBody.PreviewMode = true;

		updateButtons();

		base.Start();
	}

	protected override ResourceDefinition getResource(CustomizationItemDefinition def)
	{
		// Only farmhand body definitions resolve to resources, using the preview's body type; any
		// other definition gives null.
		if(def is FarmhandBodyDefinition)
		{
			var castedDef = def as FarmhandBodyDefinition;
			return CharacterManager.GetResources<ResourceDefinition>(castedDef.GetBody(selection.Body.BodyType));
		}

		return null;
	}

	protected override void onRefreshNewIcon()
	{
	}

	protected override void updatePreview( CustomizationItemDefinition item )
	{
		// Both selections are kept in step: the farmhand keeps the generic body definition while
		// the preview gets the variant for its current body type.
		if( farmhandSelection.Body != item )
		{
			markChanges();
			var body = item as FarmhandBodyDefinition;
			var oldItem = farmhandSelection.Body;
			farmhandSelection.Body = body;
			selection.Body = body.GetBody( selection.Body.BodyType );
			SetSelected(item, oldItem);
		}

		characterBody.SetAvatar( selection );
		base.updatePreview( item);
	}

	void updateButtons()
	{
		// Body is the only category listed, so the switch picks the current farmhand body as the
		// focused item.
		FarmhandCustomizationCategory category = FarmhandCustomizationCategory.Body;
		IEnumerable<CustomizationItemDefinition> itemCollection = CharacterManager.GetFarmhandItemEnum(category);
		CustomizationItemDefinition selectedItem = null; 
		switch( category )
		{
			case FarmhandCustomizationCategory.Body:
				selectedItem = farmhandSelection.Body;
				break;
		}
		addButtons( itemCollection, selectedItem );
	}

	public override void Update()
	{
		base.Update();
		if( characterBody != null ) {
			characterBody.transform.localRotation *= Quaternion.AngleAxis( -60f * itemRotation, Vector3.up );
		}
	}

	protected override void cleanup()
	{
		// Guarded so exiting still works if Start never built the preview.
		if( characterBody != null )
		{
			Destroy( characterBody.gameObject );
		}
	}

	public override void ActionApply()
	{
		FarmManager.Instance.MainPreset.Farmhand.Assign( farmhandSelection );
		FarmManager.Instance.Save();
		base.ActionApply();
	}
}
