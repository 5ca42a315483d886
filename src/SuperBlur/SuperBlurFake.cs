/*
 * Runs the camera image through blurMaterial, tinted from the fog color, by recording a command
 * buffer that executes before the camera's image effects. Awake creates the buffer, OnEnable and
 * OnDisable attach and detach it, and Update re-records it every frame. Each recording copies the
 * camera image into a temporary render texture and back, using two material passes picked by
 * kernelSize.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace SuperBlur
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("Effects/Super Blur Fake", -1)]
    public class SuperBlurFake : MonoBehaviour
    {
        protected static class Uniforms
        {
            public static readonly int _Radius = Shader.PropertyToID("_Radius");
            public static readonly int _BackgroundTexture = Shader.PropertyToID("_SuperBlurTexture");
        }

        [Range(0f, 1f)]
        public float interpolation = 1f;
        public Material blurMaterial;
        /// <summary>
        /// Picks the pass pair: Small, or any size without a case, uses passes 1 and 2; Medium uses
        /// 3 and 4; Big uses 5 and 6.
        /// </summary>
        public BlurKernelSize kernelSize;

        private Camera _camera;
        CommandBuffer commandBuffer;
       
        private void Awake()
        {
            // Awake runs before OnEnable, so the buffer already exists at the first attach.
            _camera = GetComponent<Camera>();

            commandBuffer = new CommandBuffer();
            commandBuffer.name = "SuperBlurFake";
        }

        private void OnDisable()
        {
            if (commandBuffer != null)
                _camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, commandBuffer);
        }

        private void OnEnable()
        {
            if (commandBuffer != null)
                _camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, commandBuffer);
        }

        void Update()
        {

            // Clear drops last frame's commands; without it, each Update would append another blit
            // pair.
            commandBuffer.Clear();
            
            commandBuffer.BeginSample("BlurFake");
       
            // Multiplying a Color by 0.7 scales alpha too, e.g. white fog gives (0.7, 0.7, 0.7,
            // 0.7); the tint is set on the material directly, not recorded in the buffer.
            Color fakeFogColor = RenderSettings.fogColor * 0.7f;
            blurMaterial.color = fakeFogColor;
            Blur2(commandBuffer);
            commandBuffer.EndSample("BlurFake");
        }




        protected void Blur2( CommandBuffer commandBuffer )
        {
            // this gets rendered into the existing FB
            commandBuffer.DisableShaderKeyword("GAMMA_CORRECTION");

            int offset = 0;

            switch (kernelSize)
            {
                case BlurKernelSize.Small: offset = 0; break;
                case BlurKernelSize.Medium: offset = 2; break;
                case BlurKernelSize.Big: offset = 4; break;
            }

            float radius = interpolation;
            blurMaterial.SetFloat(Uniforms._Radius, radius);

            int downSample = 0;

            // The temporary texture is requested, used by both blits and released within the same
            // recording, so ID 1 is free again the next frame.
            const int temporaryRenderTargetID = 1;


            // paso 1, llevar a la resolucion correcta.

            commandBuffer.GetTemporaryRT(temporaryRenderTargetID, _camera.pixelWidth >> downSample, _camera.pixelHeight >> downSample, 0, FilterMode.Point);
            RenderTargetIdentifier backBufferID = BuiltinRenderTextureType.CameraTarget;
            commandBuffer.Blit(backBufferID, temporaryRenderTargetID, blurMaterial, 1 + offset);
            commandBuffer.Blit(temporaryRenderTargetID, backBufferID, blurMaterial, 2 + offset);
            commandBuffer.ReleaseTemporaryRT(temporaryRenderTargetID);

        }
    }
}
