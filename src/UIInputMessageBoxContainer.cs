/*
 * Message box that adds an input callback and a tag for finding its text-input child to
 * UIMessageBoxContainer; its yes/no actions and both SetValues overloads pass through to the base
 * behaviour.
 */
using UnityEngine;
using Lorrevia.Utils;

public class UIInputMessageBoxContainer : UIMessageBoxContainer
{
    public System.Action<bool, string> inputCallback;
	public string TextInputTag = "TextInput";

    public override void Awake()
    {
		base.Awake();
		var textInput = SceneUtils.GetChildWithSuffix(gameObject, this.TextInputTag);
    }
    public override void ActionYes()
    {
        base.ActionYes();
    }

    public override void ActionNo()
    {
        base.ActionNo();
    }

    /// <summary>
    /// Single-button form: the base shows only the OK button.
    /// </summary>
    public void SetValues(string titleText, string bodyText, string defaultText, string okText, bool delayInteraction, int maxCharacters = 25)
    {
        base.SetValues(titleText, bodyText, okText, delayInteraction);
    }

    /// <summary>
    /// Two-button form: the base hides OK and shows yes and no.
    /// </summary>
    public void SetValues(string titleText, string bodyText, string defaultText, string yesText, string noText, bool delayInteraction, int maxCharacters = 25)
    {
        base.SetValues(titleText, bodyText, yesText, noText, delayInteraction);
    }
}
