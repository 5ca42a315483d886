/*
 * Insets a RectTransform from all four edges by a share of the canvas reference resolution, scaled
 * by the configured safe-area size. This is recomputed each time the panel is enabled.
 */
using UnityEngine;

public class UISafeAreaPanel : MonoBehaviour {
    private static readonly Vector2 DefaultResolution = new Vector2(1920, 1080);

    private RectTransform rectTransform;
    public Vector2 DefaultOffsetProportion;

    void Awake() {
        rectTransform = GetComponent<RectTransform>();
    }

    void OnEnable() {
        OnSettingsChanged();
    }

    void OnSettingsChanged() {
        if (rectTransform == null) {
            return;
        }

        Vector2 resolution;
        if (transform.parent != null) {
            UnityEngine.UI.CanvasScaler scaler = transform.parent.GetComponent<UnityEngine.UI.CanvasScaler>();
            if (scaler != null) {
                resolution = scaler.referenceResolution;
            } else {
                resolution = DefaultResolution;
            }
        } else {
            resolution = DefaultResolution;
        }

        Vector2 modifier =  Vector2.one;
        switch(Config.GameConfig.GameConfigSection.SafeArea) {
            case Config.GameConfigSection.SafeAreaSizes.Default:
            default:
                modifier = Vector2.one;
                break;
            case Config.GameConfigSection.SafeAreaSizes.Big:
                modifier = new Vector2(0.25f, 0.75f);
                break;
        }

        // Each inset is proportion × modifier × resolution × 0.5 per axis. Proportion (0.05, 0.05)
        // at 1920×1080 gives insets of 48 and 27, and the Big size (0.25, 0.75) turns those into
        // 12 and 20.25. The negative offsetMax pulls the top-right corner inward.
        rectTransform.offsetMax = -DefaultOffsetProportion * modifier * resolution * 0.5f;
        rectTransform.offsetMin = DefaultOffsetProportion * modifier * resolution * 0.5f;
    }
}
