/*
 * Asset grouping a list of tiles with one separate cross tile.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "PlayerFX", menuName = "Definitions/Tilemap")]
public class TilemapDefinition : ScriptableObject
{
	public Tile CrossTile;
	public Tile[] Tiles;
}
