/*
 * Farmhand body item that pairs a male and a female character body. Its FullId is "Farmhand" plus
 * Id, and its hash is that string's GetHashCode; both are cached in OnEnable.
 */
using Logic;
using Logic.Mode;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Farmhand Body Definition")]
public class FarmhandBodyDefinition : CustomizationItemDefinition
{
	private string cachedId;

	private int cachedHash;

	public CharacterBodyDefinition BodyMale;

	public CharacterBodyDefinition BodyFemale;

	public override string FullId
	{
		get
		{
			return cachedId;
		}
	}

	public override int FullIdHash
	{
		get
		{
			return cachedHash;
		}
	}

	/// <summary>
	/// Body types other than Female and Male give null.
	/// </summary>
	public CharacterBodyDefinition GetBody(BodyTypes bodyType)
	{
		switch (bodyType)
		{
		case BodyTypes.Female:
			return BodyFemale;
		case BodyTypes.Male:
			return BodyMale;
		default:
			return null;
		}
	}

	private void OnEnable()
	{
		cachedId = "Farmhand" + Id;
		cachedHash = cachedId.GetHashCode();
	}
}
