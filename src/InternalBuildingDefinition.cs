/*
 * Defines a farm internal building by type, and infers which neighbouring chunk an edge cell
 * faces.
 */
using Lorrevia.Utils;
using UnityEngine;

[CreateAssetMenu( fileName = "SpawnPointDefinition", menuName = "Definitions/Farm/SpawnPoint" )]
public class InternalBuildingDefinition : BaseBuildingDefinition
{
	public InternalBuildingTypes InternalType;

	public override ShopItemType Category => ShopItemType.InternalBuilding;

	public static Int2 InferChunkOffset( Int2 cellPosition )
	{
		// Edges are tested in the order left, bottom, right, top, so a corner cell such as (0, 0)
		// yields Left. A cell on no edge logs a warning and yields Zero.
		if( cellPosition.x == 0 )
		{
			return Int2.Left;
		}

		if( cellPosition.y == 0 )
		{
			return Int2.Down;
		}

		if( cellPosition.x == GameGlobals.ChunkSize.x - 1 )
		{
			return Int2.Right;
		}

		if( cellPosition.y == GameGlobals.ChunkSize.y - 1 )
		{
			return Int2.Up;
		}

		Debug.LogWarning( "Chunk Offset Not Inferred! " + cellPosition );
		return Int2.Zero;
	}

}
