using UnityEngine;

/// <summary>
/// Drives a vertex-animation shader: which baked clip plays, from when, and the cycle offset that
/// keeps a group of animals out of step.
/// </summary>
public class MilkVertexAnimation : MonoBehaviour
{
    private Renderer meshRenderer;

    private Material Material
    {
        get
        {
            if (meshRenderer == null)
            {
                meshRenderer = GetComponent<Renderer>();
            }
            return meshRenderer != null ? meshRenderer.material : null;
        }
    }

    public void PlayAnimation(int index)
    {
        var material = Material;
        if (material != null)
        {
            material.SetFloat("_AnimIndex", index);
            material.SetFloat("_AnimStart", Time.timeSinceLevelLoad);
        }
    }

    public void SetAnimationOffset(float offset)
    {
        var material = Material;
        if (material != null)
        {
            material.SetFloat("_AnimOffset", offset);
        }
    }
}
