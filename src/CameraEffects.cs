/*
 * Turns the global graphics configuration into render settings for the camera this component sits
 * on. The public ApplySettings fills one reused QualityOptions object from the quality tier, or
 * from fixed photo-mode values, and from the individual config entries. It then passes that object
 * to the private overload, which pushes the values onto sibling components: the PostProcessLayer,
 * the WeatherScript singleton, the post-processing profile, the Camera, the fake blur, and a
 * CameraDownsampleEffect that is added when first needed. Start and OnSettingsChanged both re-run
 * this whole pass. The stored viewport rect feeds the downsample size and decides whether motion
 * blur may run.
 */
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

internal class CameraEffects : MonoBehaviour
{
    public enum BloomQuality
    {
        Disabled,
        Low,
        Medium,
        High,
        VeryHigh
    }

    public enum FakeBlurQuality
    {
        Disabled,
        Low,
        Medium,
        High
    }

    public enum SkyboxReflectionQuality
    {
        Disabled,
        Low,
        Medium,
        High
    }

    /// <summary>
    /// One resolved set of choices handed from the public ApplySettings to the private overload; a
    /// single instance is kept in settings and overwritten in place on each call.
    /// </summary>
    protected class QualityOptions
    {
        public bool Vignette;

        public Config.AmbientOcclusionLevel AmbientOcclusion;

        public Config.MotionBlurQuality MotionBlur;

        public bool HDR;

        public SkyboxReflectionQuality SkyboxReflection;

        public BloomQuality Bloom;

        public Config.AntiAliasQuality AntiAlias;

        public Config.DepthOfFieldLevel DepthOfField;

        public bool Downsample;

        public Int2 DownsampleSize;

        public FakeBlurQuality FakeBlur;

        public bool SunlightCookie;
    }

    /// <summary>
    /// When false, the downsample effect is switched off even if the settings ask for it.
    /// </summary>
    public bool AllowDownsample = true;

    protected QualityOptions settings;

    /// <summary>
    /// Normalized viewport, full screen (0,0,1,1) by default; multiplied by the screen size for the
    /// downsample target and compared with full screen to gate motion blur.
    /// </summary>
    private Rect viewportRect = new Rect(Vector2.zero, Vector2.one);

    public Rect ViewportRect
    {
        get
        {
            return viewportRect;
        }
        set
        {
            // This only stores the rect and forwards it to an existing downsample effect; the
            // downsample size and the motion blur gate pick up the new rect on the next
            // ApplySettings call.
            viewportRect = value;
            CameraDownsampleEffect component = GetComponent<CameraDownsampleEffect>();
            if (component != null)
            {
                component.SetOriginalViewport(value);
            }
        }
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Photo mode ignores the user's choices and forces tier 4, very high ambient occlusion and
    /// temporal antialiasing, with motion blur and depth of field off.
    /// </summary>
    public virtual void ApplySettings(bool photoMode = false)
    {
        if (settings == null)
        {
            settings = new QualityOptions();
        }
        // The options object is reused, so these two fields are reset on every call: only tier 0
        // turns the cookie off, and downsampling is only turned back on below.
        settings.Downsample = false;
        settings.SunlightCookie = true;
        // A tier outside 0–4 matches no case, so bloom, HDR, vignette, blur and reflection keep
        // their values from the previous call, or their defaults on the first call.
        switch ((!photoMode) ? Config.GlobalConfig.GraphicsConfig.Quality : 4)
        {
            // Tier 0 turns everything off, including the sunlight cookie.
            case 0:
                settings.Bloom = BloomQuality.Disabled;
                settings.HDR = false;
                settings.Vignette = false;
                settings.FakeBlur = FakeBlurQuality.Disabled;
                settings.SkyboxReflection = SkyboxReflectionQuality.Disabled;
                settings.SunlightCookie = false;
                break;
            case 1:
                settings.HDR = false;
                settings.Bloom = BloomQuality.Low;
                settings.Vignette = false;
                settings.FakeBlur = FakeBlurQuality.Low;
                settings.SkyboxReflection = SkyboxReflectionQuality.Low;
                break;
            // Tier 2 is the lowest tier with HDR and vignette enabled.
            case 2:
                settings.Bloom = BloomQuality.Medium;
                settings.HDR = true;
                settings.FakeBlur = FakeBlurQuality.Medium;
                settings.SkyboxReflection = SkyboxReflectionQuality.Low;
                settings.Vignette = true;
                break;
            case 3:
                settings.HDR = true;
                settings.Bloom = BloomQuality.High;
                settings.Vignette = true;
                settings.FakeBlur = FakeBlurQuality.High;
                settings.SkyboxReflection = SkyboxReflectionQuality.Medium;
                break;
            case 4:
                settings.HDR = true;
                settings.Bloom = BloomQuality.VeryHigh;
                settings.Vignette = true;
                settings.FakeBlur = FakeBlurQuality.High;
                settings.SkyboxReflection = SkyboxReflectionQuality.High;
                break;
        }
        settings.AmbientOcclusion = (Config.AmbientOcclusionLevel)((!photoMode) ? Config.GlobalConfig.Instance.AmbientOcclusion : Config.AmbientOcclusionLevel.VeryHigh);
        settings.AntiAlias = ((!photoMode) ? Config.GlobalConfig.Instance.Antialiasing : Config.AntiAliasQuality.High);
        settings.MotionBlur = ((!photoMode) ? Config.GlobalConfig.Instance.MotionBlur : Config.MotionBlurQuality.Disabled);
        settings.DepthOfField = ((!photoMode) ? Config.GlobalConfig.Instance.DepthOfField : Config.DepthOfFieldLevel.Disabled);
        // Downsampling is used in photo mode, or whenever the render scale is anything other than
        // exactly 1.
        if (photoMode || Config.GlobalConfig.Instance.RenderSize != 1f)
        {
            settings.Downsample = true;
            float num = Config.GlobalConfig.Instance.RenderSize;
            if (photoMode)
            {
                // Photo mode renders at 1.5× the viewport's pixel size; for example, 1920×1080
                // with a full viewport gives 2880×1620.
                settings.DownsampleSize = new Int2(Mathf.RoundToInt((float)Screen.width * viewportRect.width * 1.5f), Mathf.RoundToInt((float)Screen.height * viewportRect.height * 1.5f));
            }
            else
            {
                // The render scale multiplies the viewport's pixel size; for example, a scale of
                // 0.5 on 1920×1080 with a full viewport gives 960×540.
                settings.DownsampleSize = new Int2(Mathf.RoundToInt(num * (float)Screen.width * viewportRect.width), Mathf.RoundToInt(num * (float)Screen.height * viewportRect.height));
            }
        }
        ApplySettings(settings);
    }

    public void OnSettingsChanged()
    {
        ApplySettings();
    }

    private void Start()
    {
        ApplySettings();
    }

    /// <summary>
    /// Each sibling component is looked up on every call, and a missing one is skipped, so the same
    /// code serves cameras with different component sets.
    /// </summary>
    private void ApplySettings(QualityOptions settings)
    {
        PostProcessLayer component = GetComponent<PostProcessLayer>();
        PostProcessVolume component2 = GetComponent<PostProcessVolume>();
        if (component != null)
        {
            switch (settings.AntiAlias)
            {
                case Config.AntiAliasQuality.Disabled:
                    component.antialiasingMode = PostProcessLayer.Antialiasing.None;
                    break;
                case Config.AntiAliasQuality.Low:
                    component.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                    break;
                case Config.AntiAliasQuality.Medium:
                    component.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                    break;
                case Config.AntiAliasQuality.High:
                    component.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                    // Temporal antialiasing is also the only mode that changes a sub-setting,
                    // setting its motion blending to 0.5.
                    component.temporalAntialiasing.motionBlending = 0.5f;
                    break;
            }
            // NaN propagation stopping is turned off whatever antialiasing mode was chosen.
            component.stopNaNPropagation = false;
        }
        // WeatherScript is a shared singleton, so every camera that applies settings overwrites
        // these global reflection and cookie values.
        if (WeatherScript.Instance != null)
        {
            switch (settings.SkyboxReflection)
            {
                case SkyboxReflectionQuality.Disabled:
                    WeatherScript.Instance.EnableReflections = false;
                    break;
                case SkyboxReflectionQuality.Low:
                    WeatherScript.Instance.EnableReflections = true;
                    // The probe update interval gets smaller as the tier rises: 2, then 1, then
                    // 0.5.
                    WeatherScript.Instance.ProbeUpdateInternal = 2f;
                    break;
                case SkyboxReflectionQuality.Medium:
                    WeatherScript.Instance.EnableReflections = true;
                    WeatherScript.Instance.ProbeUpdateInternal = 1f;
                    break;
                case SkyboxReflectionQuality.High:
                    WeatherScript.Instance.EnableReflections = true;
                    WeatherScript.Instance.ProbeUpdateInternal = 0.5f;
                    break;
            }
            // Whenever reflections are on after this pass, a probe render is triggered right away.
            if (WeatherScript.Instance.EnableReflections)
            {
                WeatherScript.Instance.Reflection.RenderProbe();
            }
            WeatherScript.Instance.SunlightCookie = settings.SunlightCookie;
        }
        if (component2 != null)
        {
            PostProcessProfile profile = component2.profile;
            if (profile != null)
            {
                Bloom bloom;
                if (profile.TryGetSettings<Bloom>(out bloom))
                {
                    // Bloom is active unless Disabled, which is enum value 0; Disabled has no
                    // case, so its parameters are left as they were.
                    bloom.active = settings.Bloom != 0;
                    switch (settings.Bloom)
                    {
                        case BloomQuality.Low:
                            bloom.diffusion.value = 2f;
                            bloom.dirtIntensity.value = 0f;
                            // Low is the only bloom tier using fast mode, and Low and Medium have
                            // no dirt.
                            bloom.fastMode.Override(true);
                            break;
                        case BloomQuality.Medium:
                            bloom.diffusion.value = 4f;
                            bloom.dirtIntensity.value = 0f;
                            bloom.fastMode.Override(false);
                            break;
                        case BloomQuality.High:
                            bloom.diffusion.value = 7f;
                            bloom.dirtIntensity.value = 9f;
                            bloom.fastMode.Override(false);
                            break;
                        case BloomQuality.VeryHigh:
                            bloom.diffusion.value = 9f;
                            bloom.dirtIntensity.value = 9f;
                            bloom.fastMode.Override(false);
                            break;
                    }
                }
                ColorGrading colorGrading;
                if (profile.TryGetSettings<ColorGrading>(out colorGrading))
                {
                    // Color grading is always on, whatever the settings say.
                    colorGrading.active = true;
                }
                Vignette vignette;
                if (profile.TryGetSettings<Vignette>(out vignette))
                {
                    vignette.active = settings.Vignette;
                }
                DepthOfField depthOfField;
                if (profile.TryGetSettings<DepthOfField>(out depthOfField))
                {
                    // Disabled has no case below, so the kernel, focal length and focus distance
                    // are left unchanged.
                    depthOfField.active = settings.DepthOfField != Config.DepthOfFieldLevel.Disabled;
                    // The multiplier is 1, so the focal lengths below apply exactly as written.
                    float num = 1f;
                    switch (settings.DepthOfField)
                    {
                        case Config.DepthOfFieldLevel.Low:
                            depthOfField.kernelSize.value = KernelSize.Small;
                            depthOfField.focalLength.value = 29f * num;
                            depthOfField.focusDistance.value = 5.27f;
                            break;
                        case Config.DepthOfFieldLevel.Medium:
                            depthOfField.kernelSize.value = KernelSize.Medium;
                            depthOfField.focalLength.value = 45f * num;
                            depthOfField.focusDistance.value = 5.27f;
                            break;
                        case Config.DepthOfFieldLevel.High:
                            depthOfField.kernelSize.value = KernelSize.Large;
                            depthOfField.focalLength.value = 57f * num;
                            depthOfField.focusDistance.value = 4.77f;
                            break;
                        // VeryHigh uses the same focal length and focus distance as High and
                        // differs only by its larger kernel.
                        case Config.DepthOfFieldLevel.VeryHigh:
                            depthOfField.kernelSize.value = KernelSize.VeryLarge;
                            depthOfField.focalLength.value = 57f * num;
                            depthOfField.focusDistance.value = 4.77f;
                            break;
                    }
                }
                AmbientOcclusion ambientOcclusion;
                if (profile.TryGetSettings<AmbientOcclusion>(out ambientOcclusion))
                {
                    ambientOcclusion.active = settings.AmbientOcclusion != Config.AmbientOcclusionLevel.Disabled;
                    // Scalable ambient obscurance is the default mode; only VeryHigh switches to
                    // multi-scale volumetric obscurance. Disabled leaves the quality unchanged.
                    AmbientOcclusionMode value = AmbientOcclusionMode.ScalableAmbientObscurance;
                    switch (settings.AmbientOcclusion)
                    {
                        case Config.AmbientOcclusionLevel.High:
                            ambientOcclusion.quality.value = AmbientOcclusionQuality.High;
                            break;
                        case Config.AmbientOcclusionLevel.VeryHigh:
                            ambientOcclusion.quality.value = AmbientOcclusionQuality.Ultra;
                            value = AmbientOcclusionMode.MultiScaleVolumetricObscurance;
                            break;
                        case Config.AmbientOcclusionLevel.Low:
                            ambientOcclusion.quality.value = AmbientOcclusionQuality.Low;
                            value = AmbientOcclusionMode.ScalableAmbientObscurance;
                            break;
                        case Config.AmbientOcclusionLevel.Medium:
                            ambientOcclusion.quality.value = AmbientOcclusionQuality.Medium;
                            value = AmbientOcclusionMode.ScalableAmbientObscurance;
                            break;
                    }
                    ambientOcclusion.mode.value = value;
                }
                MotionBlur motionBlur;
                if (profile.TryGetSettings<MotionBlur>(out motionBlur))
                {
                    // This is true only for an exact full-screen viewport, so split or inset
                    // viewports never get motion blur.
                    bool flag = viewportRect.size == Vector2.one && viewportRect.position == Vector2.zero;
                    motionBlur.active = flag && settings.MotionBlur != Config.MotionBlurQuality.Disabled;
                    // Sample counts rise 4, 8, 12, 16; Disabled leaves the count unchanged.
                    switch (settings.MotionBlur)
                    {
                        case Config.MotionBlurQuality.Low:
                            motionBlur.sampleCount.value = 4;
                            break;
                        case Config.MotionBlurQuality.Medium:
                            motionBlur.sampleCount.value = 8;
                            break;
                        case Config.MotionBlurQuality.High:
                            motionBlur.sampleCount.value = 12;
                            break;
                        case Config.MotionBlurQuality.VeryHigh:
                            motionBlur.sampleCount.value = 16;
                            break;
                    }
                }
            }
        }
        Camera component3 = GetComponent<Camera>();
        // Unlike the other components, the Camera is required here: it is fetched without a null
        // check.
        component3.allowHDR = settings.HDR;
        // The camera rect is rewritten from the stored viewport on every apply.
        component3.rect = viewportRect;
        SuperBlur.SuperBlurFake component4 = GetComponent<SuperBlur.SuperBlurFake>();
        if (component4 != null)
        {
            // The blur is enabled unless its quality is Disabled; High, Medium and Low map to the
            // Big, Medium and Small kernels.
            component4.enabled = settings.FakeBlur != FakeBlurQuality.Disabled;
            switch (settings.FakeBlur)
            {
                case FakeBlurQuality.High:
                    component4.kernelSize = SuperBlur.BlurKernelSize.Big;
                    break;
                case FakeBlurQuality.Medium:
                    component4.kernelSize = SuperBlur.BlurKernelSize.Medium;
                    break;
                case FakeBlurQuality.Low:
                    component4.kernelSize = SuperBlur.BlurKernelSize.Small;
                    break;
            }
        }
        CameraDownsampleEffect cameraDownsampleEffect = GetComponent<CameraDownsampleEffect>();
        // The downsample component is added once and then reused; later calls only disable it and
        // never remove it.
        if (AllowDownsample && settings.Downsample)
        {
            if (cameraDownsampleEffect == null)
            {
                cameraDownsampleEffect = base.gameObject.AddComponent<CameraDownsampleEffect>();
            }
            cameraDownsampleEffect.Width = settings.DownsampleSize.x;
            cameraDownsampleEffect.Height = settings.DownsampleSize.y;
            // UpdateValues is called after both dimensions are set and before the effect is
            // enabled.
            cameraDownsampleEffect.UpdateValues();
            cameraDownsampleEffect.enabled = true;
        }
        else if (cameraDownsampleEffect != null)
        {
            cameraDownsampleEffect.enabled = false;
        }
    }
}
