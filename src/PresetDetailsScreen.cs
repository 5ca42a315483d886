/*
 * Remembers the preset being shown and writes its name into the child text whose name ends in
 * NameLabelSuffix; without such a label only Preset changes.
 */
using Logic.Mode;
using Lorrevia.Utils;
using TMPro;

/// <summary>
/// Shows one avatar preset of the player.
/// </summary>
public class PresetDetailsScreen : MilkPanel
{
    public string NameLabelSuffix = "Name";

    public PlayerPreset Preset { get; private set; }

    public void SetPreset(PlayerPreset preset)
    {
        Preset = preset;
        var label = SceneUtils.GetComponentInChildrenWithSuffix<TextMeshProUGUI>(gameObject, NameLabelSuffix, true);
        if (label != null)
        {
            label.text = preset.Name;
        }
    }
}
