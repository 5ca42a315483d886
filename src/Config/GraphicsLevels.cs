/*
 * Four graphics quality scales, each starting at Disabled, which is 0; anti-aliasing tops out at
 * High, 3, while the other three go on to VeryHigh, 4.
 */
namespace Config
{
    // Saved in the global config as ints: keep the order.
    public enum AntiAliasQuality
    {
        Disabled,
        Low,
        Medium,
        High
    }

    public enum AmbientOcclusionLevel
    {
        Disabled,
        Low,
        Medium,
        High,
        VeryHigh
    }

    public enum DepthOfFieldLevel
    {
        Disabled,
        Low,
        Medium,
        High,
        VeryHigh
    }

    public enum MotionBlurQuality
    {
        Disabled,
        Low,
        Medium,
        High,
        VeryHigh
    }
}
