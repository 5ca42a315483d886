// Stand-in for UnityEngine.Rendering (Unity engine): command buffers and rendering enums; nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Vulkan = 21 }
    public enum CameraEvent { BeforeImageEffects = 12, AfterImageEffects = 13 }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }
    public enum RenderBufferLoadAction { Load = 0, Clear = 1, DontCare = 2 }
    public enum RenderBufferStoreAction { Store = 0, Resolve = 1, StoreAndResolve = 2, DontCare = 3 }

    public struct RenderTargetIdentifier
    {
        /// <summary>
        /// Each conversion drops its argument, unlike Unity, which keeps the id, type or texture.
        /// </summary>
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(); }
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(); }
    }

    public class CommandBuffer
    {
        public string name { get; set; }

        /// <summary>
        /// These methods record nothing, unlike Unity, where each call queues a command that runs
        /// when the buffer executes.
        /// </summary>
        public void Clear() { }
        public void BeginSample(string name) { }
        public void EndSample(string name) { }
        public void DisableShaderKeyword(string keyword) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { }
        public void SetRenderTarget(RenderTargetIdentifier rt, RenderBufferLoadAction loadAction, RenderBufferStoreAction storeAction) { }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
        public void SetViewport(Rect pixelRect) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }
    }
}
