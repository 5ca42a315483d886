/*
 * Redirects the camera into a downsampled temporary render texture before culling, then after
 * rendering processes that texture according to renderMode and releases it. OnPreCull and
 * OnPostRender work as a pair around the rt field: both run the same null-material check, so a
 * texture is taken only when it will also be released.
 */
using UnityEngine;

namespace SuperBlur
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Effects/Super Blur Fast", -1)]
    public class SuperBlurFast : SuperBlurBase
    {

        private Camera m_Camera;
        RenderTexture rt;


        private void OnEnable()
        {
            m_Camera = GetComponent<Camera>();
        }


        void OnPreCull()
        {
            if (blurMaterial == null || UIMaterial == null)
                return;

            // Downsample is a right shift, e.g. width 1920 gives 960 with downsample 1 and 480
            // with downsample 2.
            int newWidth = Screen.width >> downsample;
            int newHeight = Screen.height >> downsample;

            rt = RenderTexture.GetTemporary(newWidth, newHeight, 24, RenderTextureFormat.Default);
            m_Camera.targetTexture = rt;
        }


        private void OnPostRender()
        {
            if (blurMaterial == null || UIMaterial == null)
                return;

            m_Camera.targetTexture = null;

            if (renderMode == RenderMode.Full)
            {
                // no renderizar la ui => no actualizar la RT
                Blur(rt, null);
            }
            else if (renderMode == RenderMode.UI)
            {
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
                // UI mode also blits the texture to the screen with pass 0, while OnlyUI skips
                // that step.
                Graphics.Blit(rt, null, blurMaterial, 0);
            }
            else if (renderMode == RenderMode.OnlyUI)
            {
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
            }

            RenderTexture.ReleaseTemporary(rt);
        }
    }
}
