/*
 * Label whose text at Awake becomes a localization id, after which every label update replaces the
 * text with the localized string.
 */
using UnityEngine;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(TextMeshProUGUI))]
public class UILocalizeLabel : UIRtlLabel
{
    protected string id;
    public bool LocalizeOnlyTags;

    protected override void Awake()
    {
        base.Awake();
        id = label.text;
    }

    public void SetLabel(string id) {
        this.id = id;
        UpdateLabel();
    }

    protected override void UpdateLabel()
    {
        // The base update runs first, then its text is overwritten with the localized result.
        base.UpdateLabel();
        if (LocalizeOnlyTags)
        {
            // LocalizeOnlyTags selects GetTags instead of Get.
            label.text = Localization.GetTags(id, true);
        } else
        {
            label.text = Localization.Get(id, true);
        }
    }
}
