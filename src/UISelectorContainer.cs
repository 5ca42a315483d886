/*
 * A dialog with a title, body, OK and Cancel buttons and an option selector, which reports the
 * choice through selectionCallback. Awake finds the buttons and the selector among its children by
 * tag suffix, so the tags must be set before Awake runs. SetValues opens and fills the dialog.
 * ActionOK and ActionCancel run ActionBack first and then call the callback.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System;
using Lorrevia.Utils;

public class UISelectorContainer : MilkPanel {
    public string OkButtonTag = "OK";
    public string CancelButtonTag = "Cancel";
    public string SelectorInputTag = "Selector";

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Body;

    private GameObject okButton;
    private GameObject cancelButton;
    private MilkUISelector selector;

    public System.Action<bool, int> selectionCallback;

    public override void Awake() {
        base.Awake();

        okButton = SceneUtils.GetChildWithSuffix(gameObject, OkButtonTag);
        cancelButton = SceneUtils.GetChildWithSuffix(gameObject, CancelButtonTag);
        selector = SceneUtils.GetComponentInChildrenWithSuffix<MilkUISelector>(gameObject, SelectorInputTag, false);
    }

    public void SetValues(string titleText, string bodyText, string okText, string cancelText, List<string> options, int selectedValue = -1) {
        gameObject.SetActive(true);

        Title.text = titleText;
        Body.text = bodyText;
        okButton.GetComponentInChildren<TextMeshProUGUI>().text = okText;
        cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = cancelText;
        selector.Options = options;
        // -1 keeps the selector's current Value, so it acts as "no change" rather than an index.
        if(selectedValue != -1) {
            selector.Value = selectedValue;
        }
    }

    public List<string> Options {
        get {
            return selector.Options;
        }
        set {
            selector.Options = value;
        }
    }

    public void SetOptions(List<string> options, int selectedIndex = -1) {
        selector.Options = options;
        if(selectedIndex != -1) {
           selector.Value = selectedIndex;
        }
    }

    public void ActionOK() {
        ActionBack();
        if (selectionCallback != null) {
            selectionCallback(true, selector.Value);
        }
    }

    public void ActionCancel()
    {
        ActionBack();
        if (selectionCallback != null)
        {
            // Cancel still passes the selector's current value, paired with false.
            selectionCallback(false, selector.Value);
        }
    }
}
