/*
 * A text input dialog with a title, body, OK and Cancel buttons and an input field, which returns
 * the entered text through callback. Awake finds the buttons by tag suffix, and SetValues opens
 * and fills the dialog. ActionOK and ActionCancel disable the field, run ActionBack, and then call
 * callback with true or false plus the field's text.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using Lorrevia.Utils;

[AddComponentMenu("Game/UI/Text Input Container")]
public class UITextInputContainer : MilkPanel {
    public string OkButtonTag = "OK";
    public string CancelButtonTag = "Cancel";

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Body;

    private GameObject okButton;
    private GameObject cancelButton;

    public TMP_InputField InputField;

    public System.Action<bool, string> callback;

    public override void Awake() {
        base.Awake();

        okButton = SceneUtils.GetChildWithSuffix(gameObject, OkButtonTag);
        cancelButton = SceneUtils.GetChildWithSuffix(gameObject, CancelButtonTag);
    }

    public void ActionOK() {
        // An OK that arrives in the same frame Space is released is ignored.
        if(Input.GetKeyUp(KeyCode.Space)) {
            return;
        }

        InputField.enabled = false;
        ActionBack();
        if (callback != null) {
            callback(true, InputField.text);
        }
    }

    public void ActionCancel() {
        InputField.enabled = false;
        ActionBack();
        if (callback != null) {
            callback (false, InputField.text);
        }
    }

    public void SetValues(string titleText, string bodyText, string okText, string cancelText, string defaultText) {
        gameObject.SetActive(true);

        Title.text = titleText;
        Body.text = bodyText;
        okButton.GetComponentInChildren<TextMeshProUGUI>().text = okText;
        cancelButton.GetComponentInChildren<TextMeshProUGUI>().text = cancelText;
        InputField.text = defaultText;
    }

    public override void Update() {
        base.Update();

        if (!Interactable || IsDestroying) {
            return;
        }

        // Releasing Return or keypad Enter invokes the OK button's onClick listeners, unless the
        // panel is not Interactable or IsDestroying is set.
        if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp (KeyCode.KeypadEnter)) {
            if (okButton != null) {
                Button btn = okButton.GetComponent<Button>();
                if (btn != null) {
                    btn.onClick.Invoke();
                }
            }
        }
    }
}
