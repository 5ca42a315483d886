/*
 * Holds per-gender hair and head pools and builds random farmhand CharacterSelections from them.
 * Both builders set Features directly instead of calling SetBodyType, so glasses, backpack and
 * emotes keep the default constructor's choices.
 */
using System.Collections.Generic;
using Logic;
using Lorrevia.Utils;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Farmhand Clothes Definition")]
public class FarmhandClothesDefinition : ScriptableObject
{
	public const int MaxSkinColor = 7;

	public const int MaxHairColor = 7;

	public List<CharacterHairDefinition> FemaleHairs;

	public List<CharacterHairDefinition> MaleHairs;

	public List<CharacterHeadDefinition> FemaleHeads;

	public List<CharacterHeadDefinition> MaleHeads;

	/// <summary>
	/// Draws from a FastRandom made from randValue in a fixed order: gender, eye, hair color, skin
	/// color, scale, hair item, head item. Reordering these draws changes the result for a given
	/// randValue. The body is the farmhand body's match for the drawn gender.
	/// </summary>
	public CharacterSelection GetSelection(long randValue, FarmhandSelection farmhandSelection)
	{
		FastRandom fastRandom = new FastRandom(randValue);
		CharacterSelection characterSelection = new CharacterSelection();
		bool flag = fastRandom.NextBool();
		BodyTypes bodyType = flag ? BodyTypes.Male : BodyTypes.Female;
		characterSelection.Features.BodyType = bodyType;
		characterSelection.Features.EyeColor = fastRandom.Next(CharacterManager.EyesColorList.Count);
		// Next(8) is one above the MaxHairColor and MaxSkinColor constants.
		characterSelection.Features.HairColor = fastRandom.Next(8);
		characterSelection.Features.SkinColor = fastRandom.Next(8);
		characterSelection.Features.Scale = fastRandom.NextFloat();
		characterSelection.Body = farmhandSelection.Body.GetBody(bodyType);
		characterSelection.Hair = fastRandom.PickOne(flag ? MaleHairs : FemaleHairs);
		characterSelection.Head = fastRandom.PickOne(flag ? MaleHeads : FemaleHeads);
		return characterSelection;
	}

	/// <summary>
	/// Uses the shared GameMath.Random, so the result does not depend on any value passed in here;
	/// the caller supplies both the body type and the body.
	/// </summary>
	public CharacterSelection GetSelection(BodyTypes bt, CharacterBodyDefinition body)
	{
		FastRandom random = GameMath.Random;
		CharacterSelection characterSelection = new CharacterSelection();
		characterSelection.Features.BodyType = bt;
		characterSelection.Features.EyeColor = random.Next(CharacterManager.EyesColorList.Count);
		characterSelection.Features.HairColor = random.Next(8);
		characterSelection.Features.SkinColor = random.Next(8);
		characterSelection.Features.Scale = random.NextFloat();
		characterSelection.Body = body;
		characterSelection.Hair = random.PickOne((bt != 0) ? FemaleHairs : MaleHairs);
		characterSelection.Head = random.PickOne((bt != 0) ? FemaleHeads : MaleHeads);
		return characterSelection;
	}
}
