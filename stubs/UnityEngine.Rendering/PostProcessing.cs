// Stand-in for UnityEngine.Rendering.PostProcessing (Unity's post-processing package): settings kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum KernelSize { Small, Medium, Large, VeryLarge }
    public enum AmbientOcclusionMode { ScalableAmbientObscurance, MultiScaleVolumetricObscurance }
    public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }

    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public sealed class FloatParameter : ParameterOverride<float> { }
    public sealed class IntParameter : ParameterOverride<int> { }
    public sealed class BoolParameter : ParameterOverride<bool> { }
    public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }
    public sealed class AmbientOcclusionModeParameter : ParameterOverride<AmbientOcclusionMode> { }
    public sealed class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public FloatParameter dirtIntensity = new FloatParameter();
        public BoolParameter fastMode = new BoolParameter();
    }

    public sealed class ColorGrading : PostProcessEffectSettings { }
    public sealed class Vignette : PostProcessEffectSettings { }

    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionModeParameter mode = new AmbientOcclusionModeParameter { value = AmbientOcclusionMode.MultiScaleVolumetricObscurance };
        public AmbientOcclusionQualityParameter quality = new AmbientOcclusionQualityParameter { value = AmbientOcclusionQuality.Medium };
    }

    public sealed class MotionBlur : PostProcessEffectSettings
    {
        public IntParameter sampleCount = new IntParameter { value = 10 };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.Find(s => s is T) as T;
            return outSetting != null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        private PostProcessProfile internalProfile;

        public PostProcessProfile profile
        {
            // The first read creates an empty profile and keeps it; Unity's getter also copies the
            // settings of sharedProfile into that new profile, and this stub has no sharedProfile.
            get { return internalProfile ?? (internalProfile = ScriptableObject.CreateInstance<PostProcessProfile>()); }
            set { internalProfile = value; }
        }
    }

    public sealed class TemporalAntialiasing
    {
        public float motionBlending = 0.85f;
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Antialiasing antialiasingMode;
        public bool stopNaNPropagation = true;
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
    }
}
