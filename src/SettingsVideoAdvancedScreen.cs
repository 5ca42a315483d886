/*
 * Edits advanced graphics options held in GlobalConfig.Instance, with an explicit apply step.
 * Start fills the selectors and sliders from the current config, then subscribes each one to a
 * valueChanged overload that sets pendingChanges. ActionApply copies every control back, applies,
 * saves and clears the flag. ActionBack asks through a discard dialog while unapplied changes
 * remain, and otherwise leaves directly. Render scale is offered as percentage steps that map
 * linearly to the stored fraction.
 */
using UnityEngine;
using TMPro;
using Config;
using static Localization;
using static Lorrevia.Utils.SceneUtils;
using static Config.GlobalConfig;
using System;

public class SettingsVideoAdvancedScreen: MilkPanel
{
    /// <summary>
    /// These tags have no default values, so each must be set on the component for Awake to find
    /// its child.
    /// </summary>
    public string AntialiasingTag;
    public string AmbientOcclusionTag;
    public string DepthOfFieldTag;
    public string MotionBlurTag;
    public string RenderSizeTag;
    public string LockCursorTag ;
    public string FramerateTag;
    public string BGFramerateTag;

    private MilkUISelector lockCursorToggle;
    private MilkUISelector aaSelector;
    private MilkUISelector aoSelector;
    private MilkUISelector motionBlurSelector;
    private MilkUISelector dofSelector;
    private MilkUISelector renderSizeSelector;
    private UISliderEx fpsSlider;
    private UISliderEx bgFramerateSlider;

    /// <summary>
    /// Set by any control change once Start has subscribed, cleared by ActionApply, and read by
    /// ActionBack to decide on the discard dialog.
    /// </summary>
    private bool pendingChanges = false;
    /// <summary>
    /// Render size options run from 20% to 120% in 5% steps: (120 - 20) / 5 + 1 = 21 entries, at
    /// indices 0 to 20.
    /// </summary>
    private const int RENDERSIZE_MIN = 20;
    private const int RENDERSIZE_MAX = 120;
    private const int RENDERSIZE_STEP = 5;

    public override void Awake()
    {
        base.Awake();
        lockCursorToggle = GetChildWithSuffix(gameObject, LockCursorTag).GetComponent<MilkUISelector>();
        aoSelector = GetChildWithSuffix(gameObject, AmbientOcclusionTag).GetComponent<MilkUISelector>();
        dofSelector = GetChildWithSuffix(gameObject, DepthOfFieldTag).GetComponent<MilkUISelector>();
        motionBlurSelector = GetChildWithSuffix(gameObject, MotionBlurTag).GetComponent<MilkUISelector>();
        aaSelector = GetChildWithSuffix(gameObject, AntialiasingTag).GetComponent<MilkUISelector>();
        renderSizeSelector = GetChildWithSuffix(gameObject, RenderSizeTag).GetComponent<MilkUISelector>();
        var fpsObj = GetChildWithSuffix(gameObject, FramerateTag);
        // The slider component sits below the found child, hence GetComponentInChildren.
        fpsSlider = fpsObj.GetComponentInChildren<UISliderEx>();
        var bgFramerateObj = GetChildWithSuffix(gameObject, BGFramerateTag);
        bgFramerateSlider = bgFramerateObj.GetComponentInChildren<UISliderEx>();
        // Ranges are set here in Awake so they are in place before Start assigns the saved
        // framerates: 30 to 200 in the foreground and 20 to 200 in the background, both in steps
        // of 5.
        if (fpsSlider != null)
        {
            fpsSlider.minValue = 30;
            fpsSlider.maxValue = 200;
            fpsSlider.step = 5;
        }
        if (bgFramerateSlider != null)
        {
            bgFramerateSlider.minValue = 20;
            bgFramerateSlider.maxValue = 200;
            bgFramerateSlider.step = 5;
        }
    }

    public override void Start()
    {
        base.Start();

        GetAmbientOcclusion();

        lockCursorToggle.MakeToggle();
        lockCursorToggle.Toggle = Config.GlobalConfig.Instance.LockCursor;
        // The listener is added after the saved value is set, so loading values in Start does not
        // itself mark the screen as changed.
        lockCursorToggle.onValueChanged.AddListener(valueChanged);
        GetRenderSize();
        GetAntialias();
        GetMotionBlur();
        GetDOF();
        fpsSlider.value = Config.GlobalConfig.Instance.TargetFramerate;
        fpsSlider.Slider.onValueChanged.AddListener(valueChanged);
        bgFramerateSlider.value = Config.GlobalConfig.Instance.BGFramerate;
        bgFramerateSlider.Slider.onValueChanged.AddListener(valueChanged);
    }
    private void GetAmbientOcclusion()
    {
        // Five levels, 0 to 4; the int cast of AmbientOcclusion selects the entry, and ActionApply
        // casts the index back.
        aoSelector.Options.Clear();
        aoSelector.Options.Add(Get("Disabled"));
        aoSelector.Options.Add(Get("Low"));
        aoSelector.Options.Add(Get("Medium"));
        aoSelector.Options.Add(Get("High"));
        aoSelector.Options.Add(Get("VeryHigh"));
        aoSelector.Value = (int)GlobalConfig.Instance.AmbientOcclusion;
        aoSelector.Refresh();
        aoSelector.onValueChanged.AddListener(valueChanged);
    }

    
    /// <summary>
    /// The motion blur selector gets its change listener after the saved value is set, like the
    /// other selectors.
    /// </summary>
    private void GetMotionBlur()
    {
        motionBlurSelector.Options.Clear();
        motionBlurSelector.Options.Add(Get("Disabled"));
        motionBlurSelector.Options.Add(Get("Low"));
        motionBlurSelector.Options.Add(Get("Medium"));
        motionBlurSelector.Options.Add(Get("High"));
        motionBlurSelector.Options.Add(Get("VeryHigh"));
        motionBlurSelector.Value = (int)GlobalConfig.Instance.MotionBlur;
        motionBlurSelector.Refresh();
        motionBlurSelector.onValueChanged.AddListener(valueChanged);
    }
    void GetRenderSize()
    {
        renderSizeSelector.Options.Clear();
        // Builds the labels "20%", "25%" and so on up to "120%".
        for (int i = RENDERSIZE_MIN; i <= RENDERSIZE_MAX; i+= RENDERSIZE_STEP)    
        {
            renderSizeSelector.Options.Add(i.ToString() +"%");
        }
        float rs = GlobalConfig.Instance.RenderSize;
        // Converts the stored fraction to an option index. For example, 0.85 gives (85 - 20) / 5 =
        // 13, the 85% entry; RoundToInt absorbs float error in rs * 100.
        int val = Mathf.RoundToInt((rs*100 - RENDERSIZE_MIN)/RENDERSIZE_STEP);
        // Only the top end is clamped here: a fraction of 1.5 gives index 26, which is replaced by
        // 20, the 120% entry.
        if (val >= renderSizeSelector.Options.Count)
            renderSizeSelector.Value = renderSizeSelector.Options.Count - 1;
        else
            renderSizeSelector.Value = val;
        renderSizeSelector.Refresh();
        renderSizeSelector.onValueChanged.AddListener(valueChanged);

    }
    private void GetAntialias()
    {
        aaSelector.Options.Clear();
        // Antialiasing offers four levels, 0 to 3, one fewer than the other effects.
        aaSelector.Options.Add(Get("Disabled"));
        aaSelector.Options.Add(Get("Low"));
        aaSelector.Options.Add(Get("Medium"));
        aaSelector.Options.Add(Get("High"));
        aaSelector.Value = (int)GlobalConfig.Instance.Antialiasing;
        aaSelector.Refresh();
        aaSelector.onValueChanged.AddListener(valueChanged);
    }
    private void GetDOF()
    {
        dofSelector.Options.Clear();
        dofSelector.Options.Add(Get("Disabled"));
        dofSelector.Options.Add(Get("Low"));
        dofSelector.Options.Add(Get("Medium"));
        dofSelector.Options.Add(Get("High"));
        dofSelector.Options.Add(Get("VeryHigh"));
        dofSelector.Value = (int)GlobalConfig.Instance.DepthOfField;
        dofSelector.Refresh();
        dofSelector.onValueChanged.AddListener(valueChanged);
    }

    /// <summary>
    /// The argument is ignored. The overloads exist so one method name can be subscribed to events
    /// with different value types, such as the sliders' float events.
    /// </summary>
    void valueChanged(int newValue)=> pendingChanges = true;
    void valueChanged(string newValue) => pendingChanges = true;
    void valueChanged(float newValue) => pendingChanges = true;
    void valueChanged(bool newValue) => pendingChanges = true;
    public void ActionApply()
    {
        GlobalConfig.Instance.Antialiasing = (Config.AntiAliasQuality)aaSelector.Value;
        GlobalConfig.Instance.AmbientOcclusion = (AmbientOcclusionLevel)aoSelector.Value;
        GlobalConfig.Instance.DepthOfField = (DepthOfFieldLevel)dofSelector.Value;
        GlobalConfig.Instance.MotionBlur = (MotionBlurQuality)motionBlurSelector.Value;
        // The inverse of GetRenderSize: index 13 gives (13 * 5 + 20) / 100 = 0.85.
        GlobalConfig.Instance.RenderSize = (renderSizeSelector.Value * RENDERSIZE_STEP + RENDERSIZE_MIN) / 100f;
        GlobalConfig.Instance.LockCursor = lockCursorToggle.AsToggle;
        // Slider values are floats and are rounded to whole frames per second.
        GlobalConfig.Instance.TargetFramerate = Mathf.RoundToInt(fpsSlider.value);
        GlobalConfig.Instance.BGFramerate = Mathf.RoundToInt(bgFramerateSlider.value);
        // Applies before saving, and clears the flag only after the save and the broadcast.
        GlobalConfig.Instance.Apply();
        GlobalConfig.SaveConfig();
        BroadcastAll("OnSettingsChanged");
        pendingChanges = false;
    }

    public override void ActionBack()
    {
        if (pendingChanges)
        {
            // base.ActionBack runs only when the dialog callback reports true; otherwise the panel
            // stays with its edits still pending.
            PanelManager.Instance.ShowDialog(Get("DiscardChangesTitle"), Get("DiscardChangesBody"), false, b => { if (b) base.ActionBack(); });
        }
        else
        {
            base.ActionBack();
        }
    }
}
