/*
 * Edits interface preferences stored in GameConfig.GameConfigSection. Awake locates nine selectors
 * by tag suffix, Start loads each one from the saved config, and ActionBack stores them back,
 * applies, saves and broadcasts OnSettingsChanged. In the multi-choice selectors, a position in
 * the option list equals the numeric value of the matching config enum, so values pass between
 * selector and config by casting both ways. Boolean settings use selectors switched to toggle
 * mode. Edits take effect only when the panel is left through ActionBack; there is no separate
 * apply step.
 */
using Config;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using static Lorrevia.Utils.SceneUtils;

public class SettingsUIScreen : MilkPanel
{
    private MilkUISelector recycleConfirmToggle;
    private MilkUISelector expertModeToggle;
    private MilkUISelector show3DIconsSelector;
    private MilkUISelector interfaceSizeSelector;
    private MilkUISelector safeAreaSelector;
    private MilkUISelector preferredPoiSelector;
    private MilkUISelector splitScreenModeSelector;
    private MilkUISelector splitScreenBigUISelector;
    private MilkUISelector compassToggle;
    public string RecycleConfirmTag = "RecycleConfirm";
    public string ExpertModeTag = "ExpertMode";
    public string Show3DIconsTag = "Show3DIcons";
    public string PreferredPoiTag = "PreferredPoI";
    public string InterfaceSizeTag = "InterfaceSize";
    public string SafeAreaTag = "SafeArea";
    public string SplitScreenModeTag = "SplitScreenMode";
    public string SplitScreenBigUITag = "SplitScreenBigUI";
    public string CompassTag = "Compass";
    public override void Awake()
    {
        base.Awake();
        // Each child is matched by the public tag string given as a suffix, so a tag and the child
        // it refers to in the scene must change together.
        recycleConfirmToggle = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, RecycleConfirmTag);
        expertModeToggle = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, ExpertModeTag);
        show3DIconsSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, Show3DIconsTag);
        interfaceSizeSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, InterfaceSizeTag);
        safeAreaSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, SafeAreaTag);
        preferredPoiSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, PreferredPoiTag);
        splitScreenModeSelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, SplitScreenModeTag);
        splitScreenBigUISelector = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, SplitScreenBigUITag);
        compassToggle = GetComponentInChildWithSuffix<MilkUISelector>(gameObject, CompassTag);
    }
    public override void Start()
    {
        base.Start();
        GetInterfaceSize();
        GetSafeArea();
        // Toggles are set up with MakeToggle before their state is loaded from config; ActionBack
        // reads them back through AsToggle.
        recycleConfirmToggle.MakeToggle();
        recycleConfirmToggle.Toggle = GameConfig.GameConfigSection.ShowRecycleConfirm;

        expertModeToggle.MakeToggle();
        expertModeToggle.Toggle = GameConfig.GameConfigSection.ExpertMode;

        compassToggle.MakeToggle();
        compassToggle.Toggle = GameConfig.GameConfigSection.Compass;

        // A position in this list is the PoiFilter value: Start casts the enum to int, and
        // ActionBack casts the index back. The order of the Add calls must therefore follow the
        // enum's numbering.
        preferredPoiSelector.Options.Clear();
        preferredPoiSelector.Options.Add(Localization.Get("InternalBuildingSpawnPoint"));
        preferredPoiSelector.Options.Add(Localization.Get("Closest"));
        preferredPoiSelector.Value = (int)GameConfig.GameConfigSection.PreferredPoi;
        preferredPoiSelector.Refresh();

        Get3DIcons();

        GetSplitScreenMode();
        splitScreenBigUISelector.MakeToggle();
        splitScreenBigUISelector.Toggle = GameConfig.GameConfigSection.SplitScreenBigUI;
    }

    private void GetSplitScreenMode()
    {
        if (splitScreenModeSelector == null)
            return;
        splitScreenModeSelector.Options.Clear();
        // Two modes are labelled from the SplitScreenModes names at 0 and 1 with a "SplitScreen_"
        // key prefix, so index equals enum value.
        for (var i = 0; i < 2; i++)
        {
            splitScreenModeSelector.Options.Add(Localization.Get("SplitScreen_" + ((GameConfigSection.SplitScreenModes)i).ToString()));
        }
        splitScreenModeSelector.Value = (int)GameConfig.GameConfigSection.SplitScreenMode;
        splitScreenModeSelector.Refresh();
    }

    private void Get3DIcons()
    {
        if (show3DIconsSelector == null)
            return;
        // Three sizes sit at indices 0, 1 and 2, matched to IconSize by the int casts here and in
        // ActionBack.
        show3DIconsSelector.Options.Clear();
        show3DIconsSelector.Options.Add(Localization.Get("No"));
        show3DIconsSelector.Options.Add(Localization.Get("Small"));
        show3DIconsSelector.Options.Add(Localization.Get("Yes"));
        show3DIconsSelector.Value = (int)GameConfig.GameConfigSection.Show3DIcons;
        show3DIconsSelector.Refresh();
    }

    private void GetInterfaceSize()
    {
        if (interfaceSizeSelector == null)
            return;
        // Four sizes at indices 0 to 3 follow the numbering of InterfaceSizes; the saved size,
        // cast to int, picks the entry.
        interfaceSizeSelector.Options.Clear();
        interfaceSizeSelector.Options.Add(Localization.Get("UI_Small"));
        interfaceSizeSelector.Options.Add(Localization.Get("Default"));
        interfaceSizeSelector.Options.Add(Localization.Get("Big"));
        interfaceSizeSelector.Options.Add(Localization.Get("Bigger"));
        interfaceSizeSelector.Value = (int)GameConfig.GameConfigSection.InterfaceSize;
        interfaceSizeSelector.Refresh();
    }

    private void GetSafeArea()
    {
        if (safeAreaSelector == null)
            return;
        // Two entries at 0 and 1 follow the numbering of SafeAreaSizes.
        safeAreaSelector.Options.Clear();
        safeAreaSelector.Options.Add(Localization.Get("Default"));
        safeAreaSelector.Options.Add(Localization.Get("Big"));
        safeAreaSelector.Value = (int)GameConfig.GameConfigSection.SafeArea;
        safeAreaSelector.Refresh();
    }

    public override void ActionBack()
    {
        // Each index is cast back to its enum, the inverse of the casts in Start, so the Add order
        // there decides which value is stored.
        GameConfig.GameConfigSection.InterfaceSize = (GameConfigSection.InterfaceSizes)interfaceSizeSelector.Value;
        GameConfig.GameConfigSection.SafeArea= (GameConfigSection.SafeAreaSizes)safeAreaSelector.Value;
        GameConfig.GameConfigSection.ShowRecycleConfirm = recycleConfirmToggle.AsToggle;
        GameConfig.GameConfigSection.ExpertMode = expertModeToggle.AsToggle;
        GameConfig.GameConfigSection.Compass = compassToggle.AsToggle;
        GameConfig.GameConfigSection.Show3DIcons = (GameConfigSection.IconSize)show3DIconsSelector.Value;
        GameConfig.GameConfigSection.PreferredPoi = (GameConfigSection.PoiFilter)preferredPoiSelector.Value;
        GameConfig.GameConfigSection.SplitScreenMode = (GameConfigSection.SplitScreenModes)splitScreenModeSelector.Value;
        GameConfig.GameConfigSection.SplitScreenBigUI = splitScreenBigUISelector.AsToggle;

        // Apply runs before either config is saved, and OnSettingsChanged is broadcast only after
        // both saves.
        GameConfig.Instance.Apply();

        GameConfig.SaveConfig();
        GlobalConfig.SaveConfig();
        BroadcastAll("OnSettingsChanged");
        base.ActionBack();
    }
}
