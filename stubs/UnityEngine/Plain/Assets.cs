// Stand-in for UnityEngine (Unity engine): asset bundles (none ship, so none load) and the tile grid.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            return null;
        }

        public string[] GetAllAssetNames()
        {
            return new string[0];
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }
    }

    public class AssetBundleManifest : Object
    {
        public string[] GetAllDependencies(string assetBundleName)
        {
            return new string[0];
        }
    }

    public class GridLayout : Behaviour
    {
    }

    public sealed class Grid : GridLayout
    {
        public Vector3 cellSize { get; set; } = Vector3.one;
    }
}
