/*
 * Renders the attached camera into an offscreen texture of Width×Height. A generated child camera
 * then draws that texture back into the camera's original target and pixel viewport, using a
 * command buffer that draws one fullscreen triangle. Start sets started and calls OnEnable, and
 * OnEnable does nothing before that. OnEnable builds the child camera, the texture and the
 * material once, and rebuilds the command buffer on every call. OnDisable destroys the child
 * camera, restores the camera's recorded target, clear flags and rect, and releases the texture.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
class CameraDownsampleEffect : MonoBehaviour {

    /// <summary>
    /// Bound globally to the downsample texture so the pass-through material samples it as its main
    /// texture.
    /// </summary>
    internal static readonly int MainTexId = Shader.PropertyToID("_MainTex");
    /// <summary>
    /// Full normalized viewport, applied to the source camera so it fills the whole downsample
    /// texture.
    /// </summary>
    static Rect defaultRect = new Rect(0, 0, 1, 1);

    /// <summary>
    /// Read only when the texture is created, so changes need UpdateValues to take effect.
    /// </summary>
    public int Width = 1600;
    public int Height = 900;
    Camera _camera;
    RenderTexture downsampleTarget;
    /// <summary>
    /// Recorded from the source camera before it is redirected, and put back by OnDisable.
    /// </summary>
    RenderTexture originalTarget;
    CameraClearFlags originalFlags;
    Rect originalRect;
    /// <summary>
    /// Its existence marks whether setup has already run; OnEnable branches on it.
    /// </summary>
    GameObject childCamera;
    CommandBuffer cb;
    /// <summary>
    /// Unity calls OnEnable before Start, so OnEnable and OnDisable return early until Start sets
    /// this.
    /// </summary>
    bool started = false;

    static Mesh s_FullscreenTriangle;
    Material downsampleMaterial;

    void Awake() {
        _camera = GetComponent<Camera>();
    }

    /// <summary>
    /// Full teardown and rebuild, so a new Width or Height gets a new texture; does nothing while
    /// disabled.
    /// </summary>
    public void UpdateValues() {
        if (enabled) {
            OnDisable();
            OnEnable();
        }
    }

    /// <summary>
    /// Changes only the rect that OnDisable restores, not the viewport currently in use.
    /// </summary>
    public void SetOriginalViewport(Rect rect) {
        originalRect = rect;
    }

    void Start() {
        started = true;
        OnEnable();
    }

    /// <summary>
    /// Builtin fullscreen triangle mesh. Useful for fullscreen-quad passes, as it covers the
    /// whole screen with a single triangle.
    /// </summary>
    public static Mesh fullscreenTriangle {
        // Built lazily once and shared through the static field by every instance.
        get {
            if (s_FullscreenTriangle != null)
                return s_FullscreenTriangle;

            // Vertices (-1,-1), (-1,3), (3,-1) give a triangle whose inside covers the whole -1..1
            // clip square, so one triangle fills the screen.
            s_FullscreenTriangle = new Mesh {
                name = "Fullscreen Triangle"
            };

            // Because we have to support older platforms (GL ES2/3, DX9 etc) we can't do all of
            // this directly in the vertex shader using vertex ids :(
            s_FullscreenTriangle.SetVertices(new System.Collections.Generic.List<Vector3>
            {
                new Vector3(-1f, -1f, 0f),
                new Vector3(-1f,  3f, 0f),
                new Vector3( 3f, -1f, 0f)
            });
            s_FullscreenTriangle.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0, false);
            // Passing false keeps the mesh data readable on the CPU after upload.
            s_FullscreenTriangle.UploadMeshData(false);

            return s_FullscreenTriangle;
        }
    }

    /// <summary>
    /// Re-runs OnEnable without OnDisable, so the existing child camera and texture are reused and
    /// only the buffer and camera settings are reapplied.
    /// </summary>
    public void RefreshViewport() {
        if (!enabled)
            return;

        OnEnable();
    }

    void OnEnable() {
        if (!started)
            return;
        if (!_camera.enabled)
            return;

        // Recorded only on first setup, because on later calls the camera already points at the
        // downsample texture and would overwrite the originals.
        if (childCamera == null) {
            originalTarget = _camera.targetTexture;
            originalFlags = _camera.clearFlags;
            originalRect = _camera.rect;
        }

        Camera camera;
        // Taken before _camera.rect is reset below; the command buffer draws into this pixel area
        // of the original target.
        var finalRect = _camera.pixelRect;

        if (childCamera == null) {
            childCamera = new GameObject("DownsampleCamera");
            childCamera.transform.parent = this.transform;
            camera = childCamera.AddComponent<Camera>();
            // The child clears nothing and culls every layer, so its only output is the command
            // buffer draw.
            camera.clearFlags = CameraClearFlags.Nothing;
            camera.cullingMask = 0;
            // A higher depth makes the child render after the source camera has filled the
            // texture.
            camera.depth = _camera.depth + 0.1f;
            camera.renderingPath = RenderingPath.Forward;
            camera.useOcclusionCulling = false;
            camera.allowMSAA = false;
            camera.allowHDR = false;
            // Null here means the child draws to the screen, as the source camera did.
            camera.targetTexture = originalTarget;

            // An HDR source keeps half-float precision; the texture also gets a 24-bit depth
            // buffer.
            var rtFormat = _camera.allowHDR ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.Default;
            downsampleTarget = new RenderTexture(Width, Height, 24, rtFormat, RenderTextureReadWrite.sRGB);
            downsampleTarget.name = "Downsample";
            downsampleTarget.filterMode = FilterMode.Bilinear;
            downsampleTarget.anisoLevel = 0;
            downsampleTarget.autoGenerateMips = false;
            downsampleTarget.wrapMode = TextureWrapMode.Clamp;

            // With Nothing, the texture's depth would never be cleared between frames; OnDisable
            // restores the original flags.
            if (_camera.clearFlags == CameraClearFlags.Nothing) {
                _camera.clearFlags = CameraClearFlags.Depth;
            }

            // Created once per component and kept across rebuilds; HideAndDontSave keeps it out of
            // the hierarchy and out of saved scenes.
            if (downsampleMaterial == null) {
                var shader = Resources.Load<Shader>("Shaders/PassThroughShader");
                if (shader == null) {
                    Debug.LogError("Could not find passthrough shader!");
                }

                downsampleMaterial = new Material(shader);
                downsampleMaterial.name = "PassThrough";
                downsampleMaterial.hideFlags = HideFlags.HideAndDontSave;
            }



        } else {
            camera = childCamera.GetComponent<Camera>();
        }

        // Detaches the old buffer so repeated OnEnable calls don't stack duplicate draws on the
        // child camera.
        if(cb != null) {
            camera.RemoveCommandBuffer(CameraEvent.AfterImageEffects, cb);
        }

        cb = new CommandBuffer();
        cb.name = "Downsample";

        // The previous target contents are not loaded (DontCare), and the drawn result is stored.
        cb.SetRenderTarget(BuiltinRenderTextureType.CameraTarget, RenderBufferLoadAction.DontCare, RenderBufferStoreAction.Store);
        cb.SetGlobalTexture(MainTexId, downsampleTarget);
        cb.SetViewport(finalRect);
        cb.DrawMesh(fullscreenTriangle, Matrix4x4.identity, downsampleMaterial);

        camera.AddCommandBuffer(CameraEvent.AfterImageEffects, cb);


        // On screen, the aspect comes from the original pixel rect, e.g. 1280×720 gives 1.78, and
        // a zero height falls back to 1. Both cameras get this aspect so the texture's own shape
        // (1600×900 by default) doesn't stretch the image.
        float aspect = _camera.aspect;
        if (_camera.targetTexture == null) {
            if (finalRect.height == 0) aspect = 1;
            else aspect = finalRect.width / finalRect.height;
        }

        // Must follow the targetTexture check above, which needs the camera's pre-redirect target.
        _camera.targetTexture = downsampleTarget;
        _camera.rect = defaultRect;
        _camera.aspect = aspect;
        camera.aspect = aspect;
    }

    void OnDisable() {
        // Also returns when the texture is already released, so a second call does nothing.
        if (!started || downsampleTarget == null)
            return;

        if (childCamera != null) {
            Destroy(childCamera);
            childCamera = null;
        }

        _camera.targetTexture = originalTarget;
        _camera.clearFlags = originalFlags;
        _camera.rect = originalRect;
        // Drops the aspect override so the camera again derives its aspect from its rect and
        // target.
        _camera.ResetAspect();

        if (downsampleTarget != null) {
            downsampleTarget.Release();
            downsampleTarget = null;
        }
    }
}
