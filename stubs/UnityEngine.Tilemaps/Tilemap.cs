// Stand-in for UnityEngine.Tilemaps (Unity engine): tiles and tilemaps; nothing is drawn.
namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
    }

    public sealed class Tilemap : GridLayout
    {
        public void SetTile(Vector3Int position, TileBase tile)
        {
        }

        public void SetTransformMatrix(Vector3Int position, Matrix4x4 transform)
        {
        }

        public void RefreshAllTiles()
        {
        }
    }

    public sealed class TilemapRenderer : Renderer
    {
    }
}
