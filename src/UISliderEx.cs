/*
 * Wraps a Slider so it moves in whole steps from 0 to the step count, while value maps that
 * position onto minValue to maxValue. The mapped number is shown in Label. Init runs on Start or
 * on the first value set, whichever comes first.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;
using System.Text;
using Lorrevia.Utils;

[RequireComponent(typeof(Slider))]
public class UISliderEx : MonoBehaviour {

    private Slider slider;

    public Slider Slider {
        get {
            return slider;
        }
    }

    public float step = 1f;
    public float minValue;
    public float maxValue = 10f;
    private bool showDecimals;

    public TextMeshProUGUI Label;
    StringBuilder sb;

    void Awake() {
        slider = GetComponent<Slider> ();
        slider.wholeNumbers = true;

        if (Label != null) {
            sb = new StringBuilder();
            slider.onValueChanged.AddListener(updateSliderValue);
            // This runs before Init, so the first label uses the Slider's own maxValue.
            updateSliderValue(slider.value);
        }
    }

    void Start () {
        Init ();
    }

    bool init;
    void Init() {
        if (init) {
            return;
        }

        step = Mathf.Max(0.01f, step);
        // A fractional step such as 0.5 shows one decimal place in the label.
        showDecimals = (step % 1) == 0 ? false : true;

        // Example: min 0, max 10, step 0.5 gives 20 steps, so slider position 7 reads as Lerp(0,
        // 10, 7/20) = 3.5.
        int numberOfSteps = Mathf.RoundToInt(Mathf.Abs(maxValue - minValue) / step);

        slider.minValue = 0;
        slider.maxValue = numberOfSteps;

        init = true;
    }

    void updateSliderValue (float value) {
        sb.Length = 0;
        sb.AppendNumber(this.value, showDecimals ? 1 : 0);
        FarmHelper.SetLabelText (Label, sb);
    }

    public float value {
        get {
            return Mathf.Lerp (minValue, maxValue, slider.value / slider.maxValue);
        }

        set {
            Init ();
            slider.value = Mathf.RoundToInt (Mathf.InverseLerp (minValue, maxValue, value) * slider.maxValue);
        }
    }
}
