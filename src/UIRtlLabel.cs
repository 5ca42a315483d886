/*
 * Keeps a TextMeshProUGUI label's right-to-left flag matched to Localization.IsRTL and mirrors its
 * horizontal alignment whenever that flag changes. It refreshes on each Localization.onLocalize
 * event, which is subscribed in Awake and removed in OnDestroy, and again each time the label is
 * enabled.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
[DisallowMultipleComponent]
public class UIRtlLabel : MonoBehaviour {
    protected TextMeshProUGUI label;

    protected virtual void Awake() {
        label = GetComponent<TextMeshProUGUI>();
        Localization.onLocalize += UpdateLabel;
    }

    void OnDestroy() {
        Localization.onLocalize -= UpdateLabel;
    }

    protected virtual void UpdateLabel() {
        bool flippedAlignment = false;
        // Alignment is mirrored only when IsRTL differs from the label's current flag, so repeated
        // refreshes in the same direction leave it alone.
        if (label.isRightToLeftText != Localization.IsRTL) {
            flippedAlignment = true;
        }

        label.isRightToLeftText = Localization.IsRTL;

        // As TMPro doesn't, automatically switch aligns and use Flipped ones when in RTL mode
        if (flippedAlignment) {
            // In each row, Left and Right are set to Right under RTL and to Left otherwise. For
            // example, TopLeft becomes TopRight on switching to RTL and TopLeft again on leaving
            // it. Unlisted alignments, such as centered or justified, are kept.
            switch (label.alignment) {
                case TextAlignmentOptions.Capline: break;

                case TextAlignmentOptions.BaselineLeft:
                case TextAlignmentOptions.BaselineRight:
                    label.alignment = Localization.IsRTL ? TextAlignmentOptions.BaselineRight : TextAlignmentOptions.BaselineLeft;
                    break;

                case TextAlignmentOptions.BottomLeft:
                case TextAlignmentOptions.BottomRight:
                    label.alignment = Localization.IsRTL ? TextAlignmentOptions.BottomRight : TextAlignmentOptions.BottomLeft;
                    break;

                case TextAlignmentOptions.CaplineLeft:
                case TextAlignmentOptions.CaplineRight:
                    label.alignment = Localization.IsRTL ? TextAlignmentOptions.CaplineRight : TextAlignmentOptions.CaplineLeft;
                    break;

                case TextAlignmentOptions.Left:
                case TextAlignmentOptions.Right:
                    label.alignment = Localization.IsRTL ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
                    break;

                case TextAlignmentOptions.MidlineLeft:
                case TextAlignmentOptions.MidlineRight:
                    label.alignment = Localization.IsRTL ? TextAlignmentOptions.MidlineRight : TextAlignmentOptions.MidlineLeft;
                    break;

                case TextAlignmentOptions.TopLeft:
                case TextAlignmentOptions.TopRight:
                    label.alignment = Localization.IsRTL ? TextAlignmentOptions.TopRight : TextAlignmentOptions.TopLeft;
                    break;
            }
        }
    }

    protected virtual void OnEnable() {
        UpdateLabel();
    }
}
