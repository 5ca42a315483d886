/*
 * Describes a house layout as a grid of tile definitions plus its rooms, with lookup helpers and
 * the paths used to load the asset. Tiles is stored row by row, so tile (x, y) sits at index x + y
 * * Size.x.
 */
using Lorrevia.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "HouseChunkDefinition", menuName = "Definitions/Farm/House Chunk")]
public class HouseChunkDefinition : ScriptableObject
{
	public const string HOUSE_CHUNK_PATH = "HouseChunks/";

	public string Id;
	public Int2 Size;
	public HouseTileDefinition[] Tiles;
	public HouseRoomDefinition[] Rooms;
	public float PlayerStartRotation;

	[AssetBundleId]
	public string AssetBundleId;

	public bool Enabled = true;

	/// <summary>
	/// Coordinates that fail GameMath.Between against 0 and Size - 1 on either axis return false
	/// before the array is read. Otherwise the tile's IsValid flag decides. For example, Size (4,
	/// 3) and tile (1, 2) read index 9.
	/// </summary>
	public bool HasTile( Int2 tile )
	{
		if( !GameMath.Between( 0, Size.x - 1, tile.x ) )
		{
			return false;
		}

		if( !GameMath.Between( 0, Size.y - 1, tile.y ) )
		{
			return false;
		}

		return Tiles[tile.x + tile.y * Size.x].IsValid;
	}

	public bool HasTile( Int2 tile, out HouseTileDefinition def )
	{
		def = null;
		if( !GameMath.Between( 0, Size.x - 1, tile.x ) )
		{
			return false;
		}

		if( !GameMath.Between( 0, Size.y - 1, tile.y ) )
		{
			return false;
		}

		def = Tiles[tile.x + tile.y * Size.x];

		return def.IsValid;
	}

	/// <summary>
	/// Unlike HasTile, this returns the stored definition even when its IsValid is false. Only
	/// out-of-range coordinates give null.
	/// </summary>
	public HouseTileDefinition GetTileDefinition( Int2 tile )
	{
		if( !GameMath.Between( 0, Size.x - 1, tile.x ) )
		{
			return null;
		}

		if( !GameMath.Between( 0, Size.y - 1, tile.y ) )
		{
			return null;
		}

		HouseTileDefinition def = Tiles[tile.x + tile.y * Size.x];

		return def;
	}

	/// <summary>
	/// ResourcePath is built from the Id field, while AssetPath uses the asset's name.
	/// </summary>
	public string ResourcePath { get { return HOUSE_CHUNK_PATH + Id; } }

	public string AssetPath => GetAssetPath( name );

	public static string GetAssetPath( string name ) => "Assets/Resources/Shop/HouseChunk/" + name + ".asset";
}
