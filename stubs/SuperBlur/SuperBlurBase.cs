// Stand-in for SuperBlur (outside library): the blur base keeps its settings and draws nothing.
using UnityEngine;

namespace SuperBlur
{
    public enum BlurKernelSize
    {
        Small,
        Medium,
        Big
    }

    public enum RenderMode
    {
        Full,
        UI,
        OnlyUI
    }

    public class SuperBlurBase : MonoBehaviour
    {
        protected static class Uniforms
        {
            public static readonly int _BackgroundTexture = Shader.PropertyToID("_SuperBlurTexture");
        }

        public RenderMode renderMode = RenderMode.Full;

        [Range(0f, 1f)]
        public float interpolation = 1f;

        [Range(0, 4)]
        public int downsample = 1;

        public Material blurMaterial;

        public Material UIMaterial;

        protected void Blur(RenderTexture source, RenderTexture destination)
        {
        }
    }
}
