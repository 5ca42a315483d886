/*
 * Lets the player pick display resolution, window mode, quality level and vertical sync, reading
 * their current values from Unity's Screen and QualitySettings rather than from saved config. Each
 * control sets pendingChanges when edited after Start. ActionApply writes the chosen values into
 * GraphicsConfig, applies and saves GlobalConfig, and ActionBack offers a discard dialog while
 * anything is unapplied. The resolution list is kept in a field so the selected index can be
 * mapped back to a Resolution.
 */
using UnityEngine;
using TMPro;
using Config;
using static Localization;
using static Lorrevia.Utils.SceneUtils;
using static Config.GlobalConfig;
using Lorrevia.Game;
using Lorrevia.GameUtils.Config;

public class SettingsVideoScreen : MilkPanel
{
    public string ResolutionSelectorTag;
    public string FullscreenCheckboxTag;
    public string QualitySelectorTag;
    public string VSyncTag;
    public string PowerSavingMode = "PowerSavingMode";
    public string AdvancedSettings = "Advanced";
    private MilkUISelector resolutionSelector;
    private MilkUISelector fullscreenSelector;
    private MilkUISelector qualitySelector;
    private MilkUISelector vSyncToggle;
    private MilkUISelector powerSavingModeSelector;
    private GameObject advancedSettings;
    private bool pendingChanges = false;
    private Resolution[] resolutions;
    public override void Awake()
    {
        base.Awake();
        resolutionSelector = GetChildWithSuffix(gameObject, ResolutionSelectorTag).GetComponent<MilkUISelector>();
        fullscreenSelector = GetChildWithSuffix(gameObject, FullscreenCheckboxTag).GetComponent<MilkUISelector>();
        qualitySelector = GetChildWithSuffix(gameObject, QualitySelectorTag).GetComponent<MilkUISelector>();
        vSyncToggle = GetChildWithSuffix(gameObject, VSyncTag).GetComponent<MilkUISelector>();
        powerSavingModeSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, PowerSavingMode);
        advancedSettings = GetChildWithSuffix(gameObject, AdvancedSettings, true);
        // The power-saving selector is located and then destroyed at once, so it never appears on
        // this screen.
        Destroy(powerSavingModeSelector.gameObject);
    }

    public override void Start()
    {
        base.Start();

        GetResolutions();
        GetFullScreen();
        vSyncToggle.MakeToggle();
        // Any nonzero vSyncCount counts as on; ActionApply stores only the boolean.
        vSyncToggle.Toggle = QualitySettings.vSyncCount != 0;
        vSyncToggle.onValueChanged.AddListener(valueChanged);

        GetQuality();
    }

    private void GetResolutions()
    {
        resolutionSelector.Options.Clear();
        // Index 0 stays selected if no listed mode matches the current display.
        resolutionSelector.Value = 0;
        resolutions = Screen.resolutions;
        // The search runs in two passes. The first looks for an exact width, height and
        // refresh-rate match and keeps the last one found. If there is none, the second takes the
        // first entry of matching size at any rate; for example, 1920 x 1080 at an unlisted rate
        // selects the first 1920 x 1080 entry.
        bool found = false;
        for (int i = 0; i < resolutions.Length; i++)
        {
            var r = resolutions[i];
            resolutionSelector.Options.Add(r.width + " x " + r.height + " @ " + r.refreshRate + "Hz");
            if (CheckCurrentResolution(r, true))
            {
                found = true;
                resolutionSelector.Value = i;
            }
        }
        if (!found)
        {
            for (int i = 0; i < resolutions.Length; i++)
            {
                if (CheckCurrentResolution(resolutions[i], false))
                {
                    found = true;
                    resolutionSelector.Value = i;
                    break;
                }
            }
        }

        var curRes = Screen.currentResolution;
        Debug.Log("Current resolution: " + curRes.width + " x " + curRes.height + " @ " + curRes.refreshRate + "Hz Fullscreen Mode:" + Screen.fullScreenMode);
        resolutionSelector.Refresh();
        // The listener is attached after the current value is chosen, so filling the list does not
        // set pendingChanges.
        resolutionSelector.onValueChanged.AddListener(valueChanged);        
    }


    void GetFullScreen()
    {
        fullscreenSelector.Options.Clear();

        fullscreenSelector.Options.Add(Get("VideoMode_Windowed"));
        fullscreenSelector.Options.Add(Get("VideoMode_Fullscreen"));
        fullscreenSelector.Options.Add(Get("VideoMode_FSWindow"));
        // The entries must follow the game's fullscreen mode numbering. ToGameFSMode converts
        // Unity's mode into that numbering, and ActionApply casts the index back to
        // FullScreenModes.
        fullscreenSelector.Value = (int)GraphicsConfigSection.ToGameFSMode(Screen.fullScreenMode);
        fullscreenSelector.Refresh();
        fullscreenSelector.onValueChanged.AddListener(valueChanged); 
    }

    void GetQuality()
    {
        qualitySelector.Options.Clear();
        // There is one entry per Unity quality level, localized as "Quality" plus its name, so the
        // index is the level number returned by GetQualityLevel.
        var names = QualitySettings.names;
        for (int i = 0; i < names.Length; i++)
        {
            qualitySelector.Options.Add(Get("Quality"+names[i]));
        }
        qualitySelector.Value = QualitySettings.GetQualityLevel();
        qualitySelector.Refresh();
        qualitySelector.onValueChanged.AddListener(valueChanged);
    }

    bool CheckCurrentResolution(Resolution r1, bool enforceRefreshRate)
    {
        // In fullscreen the reference is Screen.currentResolution. When windowed, it is the
        // window's own size, with the refresh rate still taken from the display.
        if (Screen.fullScreen)
        {
            var r2 = Screen.currentResolution;           
            return r1.width == r2.width
                && r1.height == r2.height
                && (!enforceRefreshRate || r1.refreshRate == r2.refreshRate);
        }
        else
        {
            return r1.width == Screen.width && r1.height == Screen.height && (!enforceRefreshRate || r1.refreshRate == Screen.currentResolution.refreshRate);
        }
    }
    void valueChanged(int newValue) => pendingChanges = true;
    void valueChanged(string newValue) => pendingChanges = true;
    void valueChanged(bool newValue) => pendingChanges = true;

    public void ActionApply()
    {
        // The index reads from the array captured in GetResolutions, whose order matches the
        // options.
        var r = resolutions[resolutionSelector.Value];
        GraphicsConfig.Resolution = new Lorrevia.Utils.Int2 (r.width, r.height);
        GraphicsConfig.RefreshRate = r.refreshRate;
        GraphicsConfig.FullscreenMode = (GraphicsConfigSection.FullScreenModes)fullscreenSelector.Value;
        GraphicsConfig.Quality = qualitySelector.Value;
        GraphicsConfig.VSync = vSyncToggle.AsToggle;
        GlobalConfig.Instance.Apply();
        GlobalConfig.SaveConfig();
        BroadcastAll("OnSettingsChanged");
        pendingChanges = false;
    }

    public override void ActionBack()
    {
        if (pendingChanges)
        {
            // base.ActionBack runs only when the dialog reports true; otherwise the screen stays
            // with its edits pending.
            PanelManager.Instance.ShowDialog(Get("DiscardChangesTitle"), Get("DiscardChangesBody"), false, b => { if (b) base.ActionBack(); });
        }
        else
        {
            base.ActionBack();
        }
    }
}
