/*
 * Shows progress by letting a Slider on filler size the fill. When the fill would be shorter than
 * the bar's thickness, it switches to a Filled image instead. Awake finds or adds that Slider,
 * Update chooses the mode from progress each frame, and LateUpdate copies progress into
 * slider.value while the slider is enabled. filler must be assigned before Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class UIProgressBar : MonoBehaviour {

    private RectTransform rect;
    public Image filler;
    [Range(0, 1)]
    public float progress;

    private Slider slider;
    private float spriteSize;

    public FillDirection fillDirection;

    public enum FillDirection {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom
    }

    void Awake() {
        Initialize();
    }

    private void Initialize () {
        rect = this.GetComponent<RectTransform>();
        slider = filler.GetComponent<Slider> ();

        if (slider == null) {
            slider = filler.gameObject.AddComponent<Slider>();
        }

        slider.fillRect = filler.rectTransform;
    }

    private void Update()
    {
        SetProgressFill();
    }

    public void LateUpdate()
    {
        if(slider != null && slider.enabled)
        {
            slider.value = progress;
        }
    }

    public void SetProgressFill()
    {
        switch (fillDirection)
        {
            case FillDirection.LeftToRight:
            case FillDirection.RightToLeft:
                slider.direction = fillDirection == FillDirection.RightToLeft ? Slider.Direction.RightToLeft : Slider.Direction.LeftToRight;
                // For a horizontal bar, thickness is the height and length is the width, both read
                // from sizeDelta.
                spriteSize = rect.sizeDelta.y;
                float size = rect.sizeDelta.x;
                // Below one thickness of fill, the slider is switched off. filler becomes a
                // thickness-sized square anchored at the start edge and is cut down by fillAmount.
                // Example: width 200, height 20, progress 0.05 gives 10 < 20, so fillAmount = 10 /
                // 20 = 0.5.
                if (size * progress < spriteSize) {
                    slider.enabled = false;
                    int edgePoint = fillDirection == FillDirection.LeftToRight ? 0 : 1;
                    filler.rectTransform.anchorMin = new Vector2(edgePoint, 0);
                    filler.rectTransform.anchorMax = new Vector2(edgePoint, 1);
                    filler.rectTransform.pivot = new Vector2(edgePoint, filler .rectTransform.pivot.y);
                    filler.rectTransform.sizeDelta = new Vector2(spriteSize, 0);
                    filler.type = Image .Type.Filled;
                    filler.fillMethod = Image.FillMethod.Horizontal;
                    filler.fillOrigin = edgePoint;
                    filler.fillAmount = (size * progress) / spriteSize;
                } else {
                    // From one thickness up, the slider positions the fill rect again. The image
                    // goes back to Sliced with zero sizeDelta, so its anchors alone set its size.
                    slider.enabled = true;
                    filler.rectTransform.pivot = new Vector2(0, filler.rectTransform.pivot.y);
                    filler.rectTransform.sizeDelta = new Vector2(0, 0);
                    filler.type = Image.Type.Sliced;
                }
                break;

            case FillDirection.BottomToTop:
            case FillDirection.TopToBottom:
                slider.direction = fillDirection == FillDirection.BottomToTop ? Slider.Direction.BottomToTop : Slider.Direction.TopToBottom;
                spriteSize = rect.sizeDelta.x;
                size = rect.sizeDelta.y;
                // 1 puts the fill's edge at the top for TopToBottom; 0 puts it at the bottom for
                // BottomToTop.
                int EdgePoint = fillDirection == FillDirection.TopToBottom ? 1 : 0;
                if (size * progress < spriteSize) {
                    slider.enabled = false;
                    filler.rectTransform.anchorMin = new Vector2(0, EdgePoint);
                    filler.rectTransform.anchorMax = new Vector2(1, EdgePoint);
                    filler.rectTransform.pivot = new Vector2(filler.rectTransform.pivot.x, EdgePoint);
                    filler.rectTransform.sizeDelta = new Vector2(0, spriteSize);
                    filler.type = Image.Type.Filled;
                    filler.fillMethod = Image.FillMethod.Vertical;
                    filler.fillOrigin = EdgePoint;
                    filler.fillAmount = (size * progress) / spriteSize;
                }
                else {
                    slider.enabled = true;
                    filler.rectTransform.pivot = new Vector2(filler.rectTransform.pivot.x, EdgePoint);
                    filler.rectTransform.sizeDelta = new Vector2(0, 0);
                    filler.type = Image.Type.Sliced;
                }
                break;
        }
       
    }
     /// <summary>
     /// Reruns Initialize and the fill layout immediately, and does nothing while filler is
     /// unassigned.
     /// </summary>
     public void ApplyValues()
    {
        if (filler != null)
        {
            Initialize();
            SetProgressFill();
        }
    }
}
