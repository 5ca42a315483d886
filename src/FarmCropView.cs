using UnityEngine;

/// <summary>
/// The view of a crop or flower tile; holds the shader property ids that growing items tint.
/// </summary>
public class FarmCropView : FarmTileContentsView
{
    public static int AlbedoHash { get; private set; }

    public static void InitHashes()
    {
        AlbedoHash = Shader.PropertyToID("_Color");
    }
}
