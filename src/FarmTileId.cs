/*
 * Stores a tile position in world tile coordinates as two ints and converts it to and from a chunk
 * index plus a tile inside that chunk, using GameGlobals.ChunkSize. It also provides offset
 * arithmetic, distance, equality and JSON reading and writing through Int2 helpers. The comparer
 * applies the same X/Y equality and reuses the struct's hash, so tiles can serve as dictionary
 * keys.
 */
using System;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class FarmTileIDComparer : System.Collections.Generic.IEqualityComparer<FarmTileId>
{
    public static FarmTileIDComparer instance = new FarmTileIDComparer();

    public bool Equals(FarmTileId x, FarmTileId y)
    {
        // Compares only the two coordinates, which matches operator == on the struct.
        return x._TileX == y._TileX && x._TileY == y._TileY;
    }

    public int GetHashCode(FarmTileId obj)
    {
        return obj.GetHashCode();
    }

    public static FarmTileIDComparer Instance { get { return instance; } }
}

[Serializable]
public struct FarmTileId
{
    public static readonly FarmTileId Zero;

    public int _TileX;
    public int _TileY;

    public FarmTileId(Int2 tileId)
    {
        _TileX = tileId.x;
        _TileY = tileId.y;
    }

    public FarmTileId(Int2 chunk, Int2 tile)
    {
        // With a chunk size of 16, chunk (2,1) and tile (3,4) give world tile (35,20).
        _TileX = chunk.x * GameGlobals.ChunkSize.x + tile.x;
        _TileY = chunk.y * GameGlobals.ChunkSize.y + tile.y;
    }

    public Int2 WorldTile { get { return new Int2(_TileX, _TileY); } }
    /// <summary>
    /// Integer division and remainder round toward zero. For non-negative coordinates these two
    /// properties undo the chunk constructor, so (35,20) with size 16 gives chunk (2,1) and tile
    /// (3,4).
    /// </summary>
    public Int2 Chunk { get { return new Int2( _TileX / GameGlobals.ChunkSize.x, _TileY / GameGlobals.ChunkSize.y); } }
    public Int2 ChunkTile { get { return new Int2(_TileX % GameGlobals.ChunkSize.x, _TileY % GameGlobals.ChunkSize.y); } }

    public static int ManhattanDistance(FarmTileId t1, FarmTileId t2)
    {
        return Math.Abs( t1._TileX - t2._TileX ) + Math.Abs(t1._TileY - t2._TileY);
    }

    public override bool Equals(object obj)
    {
        if (obj is FarmTileId)
        {
            var otherID = (FarmTileId) obj;
            return otherID._TileX == _TileX && otherID._TileY == _TileY;
        }
        else
        {
            // Any other type goes to ValueType.Equals, which returns false when the types differ.
            return base.Equals(obj);
        }
    }

    public override int GetHashCode()
    {
        // X is shifted 12 bits and Y is added, so (3,4) hashes to 3*4096+4 = 12292. Different
        // tiles can share a hash, and equality then separates them.
        return (_TileX << 12) + _TileY;
    }

    public static FarmTileId operator +(FarmTileId ft1, Int2 offset)
    {
        return new FarmTileId(new Int2(ft1._TileX + offset.x, ft1._TileY + offset.y));
    }

    public static FarmTileId operator -(FarmTileId ft1, Int2 offset)
    {
        return new FarmTileId(new Int2(ft1._TileX - offset.x, ft1._TileY - offset.y));
    }

    public static Int2 operator -(FarmTileId ft1, FarmTileId ft2)
    {
        return new Int2( ft1._TileX - ft2._TileX, ft1._TileY - ft2._TileY );
    }

    public static bool operator ==(FarmTileId ft1, FarmTileId ft2)
    {
        return ft1._TileX == ft2._TileX && ft1._TileY == ft2._TileY;
    }

    public static bool operator !=(FarmTileId ft1, FarmTileId ft2)
    {
        return ft1._TileX != ft2._TileX || ft1._TileY != ft2._TileY;
    }

    public void ToJson(JObject json, string property)
    {
        json.SetInt2Attribute(property, new Int2(_TileX, _TileY));
    }

    /// <summary>
    /// The writer form stores the coordinate as a GameMath.Int2ToString string, while the JObject
    /// form goes through SetInt2Attribute. Both forms are read back by ParseInt2Attribute in
    /// FromJson.
    /// </summary>
    public void ToJson(JsonTextWriter writer, string property)
    {
        writer.AddProperty(property, GameMath.Int2ToString(new Int2(_TileX, _TileY)));
    }
    public override string ToString()
    {
        return new Int2(_TileX, _TileY).ToString();
    }

    public static FarmTileId FromJson(JObject json, string property)
    {
        return new FarmTileId(json.ParseInt2Attribute(property));
    }
}
