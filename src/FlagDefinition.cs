/*
 * Defines a flag item whose FullId is its asset name prefixed with "Flag". The id and its hash are
 * cached once in OnEnable.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "FlagDefinition", menuName = "Definitions/Farm/Flag" )]
public class FlagDefinition : ItemDefinition
{
	private string cachedId;

	private int cachedHash;

	public override string FullId { get { return cachedId; } }
	public override int FullIdHash { get { return cachedHash; } }

	public bool IsCountryFlag = true;


	/// <summary>
	/// A flag named X gets the FullId "FlagX", which is distinct from a plain item with the same
	/// name.
	/// </summary>
	protected virtual void OnEnable()
	{
		// cache the id since we compute it often
		cachedId = "Flag" + Id;
		cachedHash = cachedId.GetHashCode();
	}
}
