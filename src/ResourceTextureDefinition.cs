/*
 * Sets its texture on a material, either in a given slot or in the main or ramp slot. The two
 * shader property IDs are looked up once, on the first ApplyMain or ApplyRamp call, and shared by
 * all instances.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Resources (Texture)")]
public class ResourceTextureDefinition : ResourceDefinition
{
    public Texture Texture;

    static int ShaderMainTex;
    static int ShaderRampTex;
    private static bool hashInitialized = false;
    private static void initHashes()
    {
        ShaderMainTex = Shader.PropertyToID("_MainTex");
        ShaderRampTex = Shader.PropertyToID("_RampTex");
    }

    /// <summary>
    /// Apply itself never triggers the lookup, so callers pass their own property ID.
    /// </summary>
    public void Apply(Material mat, int textureId)
    {
        mat.SetTexture(textureId, Texture);
    }

    private static void checkInit() { if (!hashInitialized) { hashInitialized = true; initHashes(); }  }
    public void ApplyMain(Material mat) { checkInit(); Apply(mat, ShaderMainTex); }
    public void ApplyRamp(Material mat) { checkInit(); Apply(mat, ShaderRampTex); }
}
