/*
 * A string-option selector that shows the chosen option's text in a caption, or acts as a yes/no
 * toggle where Value 0 means true. RefreshValue blanks the caption when the option is null.
 */
using System;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class MilkUISelector : MilkUISelectorBase<string>
{
    public TextMeshProUGUI caption;

    public bool AsToggle => Value == 0;


    public bool Toggle
    {
        get => Value == 0;
        set
        {
            // With fewer than two options there is no Value of 1 to set, so the setter leaves
            // Value unchanged.
            if (Options.Count < 2) return;
            Value = value ? 0 : 1;
            Refresh();
        }
    }

    public void MakeToggle()
    {
        Options.Clear();
        Options.Add(Localization.Get("Yes"));
        Options.Add(Localization.Get("No"));
        Refresh();
    }

    protected override void RefreshValue(string data)
    {
        if (caption != null)
        {
            if (data != null)
                caption.text = data;
            else
                caption.text = String.Empty;
        }
    }
}

[Serializable]
public class MilkUISelectorEvent : UnityEvent<int> { }
