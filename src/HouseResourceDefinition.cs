/*
 * House shop resource that adds a preview rotation of 0 to 180 degrees.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "HouseResource", menuName = "Definitions/House/HouseResource" )]
public class HouseResourceDefinition : ShopResourceDefinition
{
	[Range( 0, 180 )]
	public float ShopPreviewRotation;
}
