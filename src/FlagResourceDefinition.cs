/*
 * Resource asset for a flag that adds a texture to the base resource data.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "FlagResource", menuName = "Definitions/Farm/FlagResource" )]
public class FlagResourceDefinition : ResourceDefinition
{
	public Texture Texture;
}
