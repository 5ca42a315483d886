/*
 * Panel that shows a title, a body and either one OK button or a yes/no pair, then reports the
 * choice through callback. Awake finds the three buttons by child-name suffix, so SetValues must
 * run after it; each SetValues activates the panel, toggles the buttons and sets their labels.
 * ActionYes and ActionNo close the panel through ActionBack, then call callback with true or
 * false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lorrevia.Utils;

[AddComponentMenu("Game/UI/Message Box Container")]
public class UIMessageBoxContainer : MilkPanel
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Body;
    public string OkButtonTag = "OK";
    public string YesButtonTag = "Yes";
    public string NoButtonTag = "No";
    protected GameObject okButton;
    protected GameObject yesButton;
    protected GameObject noButton;

    bool delayInteraction;
    float startTime;
    /// <summary>
    /// Measured in real time from Start, so time scale does not affect it.
    /// </summary>
    const float DelayInteractionTime = 0.5f;
    public Action<bool> callback;

    public override void Start()
    {
        base.Start();
        startTime = Time.realtimeSinceStartup;
    }

	public override void Awake ()
	{
		base.Awake ();
		okButton = SceneUtils.GetChildWithSuffix (gameObject, OkButtonTag);
		yesButton = SceneUtils.GetChildWithSuffix (gameObject, YesButtonTag);
		noButton = SceneUtils.GetChildWithSuffix (gameObject, NoButtonTag);
	}

	bool CheckDelay()
    {
        // Example: with the delay on, Start at 10.0 s and a press at 10.3 s, 0.3 < 0.5, so the
        // press is ignored.
        if (delayInteraction && Time.realtimeSinceStartup - startTime < DelayInteractionTime)
        {
            return false;
        }
        return true;
    }

	public virtual void ActionYes()
	{
        if (!CheckDelay()) { return; }
        // The panel is closed before the callback runs.
        ActionBack();
        if (callback != null)
        {
            callback(true);
        }
    }

    public virtual void ActionNo()
	{
        if (!CheckDelay()) { return; }
        ActionBack();
        if (callback != null)
        {
            callback(false);
        }
    }


    public virtual void SetValues(string titleText, string bodyText, string okText, bool delayInteraction)
    {
		this.gameObject.SetActive (true);
		// Single-button mode. The OK button is reactivated here.
		okButton.SetActive (true);
		yesButton.SetActive (false);
		noButton.SetActive (false);
        this.delayInteraction = delayInteraction;
        SetValues(titleText, bodyText);
        // The label is the first TextMeshProUGUI found under the button.
        okButton.GetComponentInChildren<TextMeshProUGUI>().text = okText;
    }

    public virtual void SetValues(string titleText, string bodyText, string yesText, string noText, bool delayInteraction)
    {
		this.gameObject.SetActive (true);
		// New couple of buttons style
        okButton.SetActive(false);
        yesButton.SetActive(true);
        noButton.SetActive(true);
        this.delayInteraction = delayInteraction;
        SetValues(titleText, bodyText);
		yesButton.GetComponentInChildren<TextMeshProUGUI>().text = yesText;
		noButton.GetComponentInChildren<TextMeshProUGUI>().text = noText;
    }

    protected virtual void SetValues(string titleText, string bodyText)
    {
		// Title is optional; Body must be assigned.
		if(Title != null)
            Title.text = titleText;
        Body.text = bodyText;
    }
}
