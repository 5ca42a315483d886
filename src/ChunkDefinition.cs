/*
 * Describes one farm chunk as an asset: a flat array of tile definitions stored row by row and
 * looked up by local tile coordinates. Each accessor checks x and y against GameGlobals.ChunkSize
 * with GameMath.Between before indexing, and gives false, 0 or null for coordinates outside the
 * chunk.
 */
using Lorrevia.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "ChunkDefinition", menuName = "Definitions/Farm/Chunk")]
public class ChunkDefinition : ScriptableObject
{
	public const string CHUNK_PATH = "Chunks/";

	public string Id;

	public TileDefinition[] Tiles;

	[AssetBundleId]
	public string AssetBundleId;

	public bool Enabled = true;

	/// <summary>
	/// The index is x + y * width; with a width of 16, tile (3, 2) reads element 35.
	/// </summary>
	public bool HasTile(Int2 tile)
	{
		if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
		{
			return false;
		}
		if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
		{
			return false;
		}
		return Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x].IsValid;
	}

	/// <summary>
	/// def stays null for coordinates outside the chunk, but it is set to the stored definition
	/// even when that definition is not valid.
	/// </summary>
	public bool HasTile(Int2 tile, out TileDefinition def)
	{
		def = null;
		if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
		{
			return false;
		}
		if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
		{
			return false;
		}
		def = Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x];
		return def.IsValid;
	}

	public float GetTileHeight(Int2 tile)
	{
		if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
		{
			return 0f;
		}
		if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
		{
			return 0f;
		}
		TileDefinition tileDefinition = Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x];
		return tileDefinition.Height;
	}

	public TileDefinition GetTileDefinition(Int2 tile)
	{
		if (!GameMath.Between(0, GameGlobals.ChunkSize.x - 1, tile.x))
		{
			return null;
		}
		if (!GameMath.Between(0, GameGlobals.ChunkSize.y - 1, tile.y))
		{
			return null;
		}
		TileDefinition tileDefinition = Tiles[tile.x + tile.y * GameGlobals.ChunkSize.x];
		return tileDefinition;
	}

	/// <summary>
	/// Uses the tile's own height when it exists. Otherwise a horizontal fence (or any unlisted
	/// orientation) takes the tile one step Down, and a vertical fence the tile one step Left. The
	/// result is 0 when neither tile exists.
	/// </summary>
	public float GetFenceHeight(Int2 tile, FenceOrientation orientation)
	{
		TileDefinition def;
		if (HasTile(tile, out def))
		{
			return def.Height;
		}
		switch (orientation)
		{
		case FenceOrientation.Horizontal:
		default:
			if (HasTile(tile + Int2.Down, out def))
			{
				return def.Height;
			}
			break;
		case FenceOrientation.Vertical:
			if (HasTile(tile + Int2.Left, out def))
			{
				return def.Height;
			}
			break;
		}
		return 0f;
	}

	public string ResourcePath
	{
		get
		{
			return "Chunks/" + Id;
		}
	}

	public string AssetPath
	{
		get
		{
			return GetAssetPath(base.name);
		}
	}

	public static string GetAssetPath(string name)
	{
		return "Assets/Resources/Shop/Chunk/" + name + ".asset";
	}
}
