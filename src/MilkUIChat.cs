using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This class provides UI functionality for a chat box, along with an input field, functionality to fade out old text after a period of time as well as outside formatting for the text.
/// </summary>
public class MilkUIChat : MonoBehaviour
{
	/// <summary>
	/// 0 disables fading. ClearOldMessages also treats this as the maximum age of an entry.
	/// </summary>
	[Range(0, 20)]
	public float FadeAfterSecs = 0;
	public ClipGroup ChatSfx;
	
    /// <summary>
    /// Allows outside code to process text measure, to apply filtering or outline information.
    /// </summary>
    /// <param name="unfilteredText">Text to filter.</param>
    /// <param name="msgType">0 indicates own text being submitted, 1 and higher indicates mod or system text.</param>
    /// <returns>Filtered text to put into chat.</returns>
    public interface MilkUIChatFilter
    {
        string FilterText(string unfilteredText, int msgType);
    }
    
    //fade out animation length
    private const float FadeTime = 1;

    //the active MilkUIChat behind the scenes
    private static MilkUIChat instance;

    //canvas used to fade in/out the chat window
    private CanvasGroup canvasGroup;

    //canvas group of the input field, used to calculate a proper alpha for the background
    private CanvasGroup inputCanvas;
    private TMP_InputField inputField;
    private ScrollRect scrollRect;

    /// <summary>
    /// Main text to display the chat.
    /// </summary>
    public TextMeshProUGUI Text;

    /// <summary>
    /// Background to draw with the text.
    /// </summary>
    public Image TextBackground;

    //background alpha, just for changing the shade, does not regard the visibility of the whole chat
    private float backgroundAlpha;

    //list of queued messages in the order of them being added
    private struct TextEntry
    {
        public float Time;
        public string Text;

        public TextEntry(float time, string text)
        {
            Time = time;
            Text = text;
        }
    }

    /// <summary>
    /// Oldest entry first, capped at Lines entries by submitType.
    /// </summary>
    private List<TextEntry> textList;

    //string builder to build the text for the label
    StringBuilder stringBuilder = new StringBuilder();
  
    //filter text by code and check it with external sources
    private MilkUIChatFilter filter;

    //we may want to stop the fade coroutine, the fade after another sentence is enqueued
    private Coroutine fadeCoroutine;
    

	//we submit the submit event
	public event Action OnSubmit;
	public event Action<bool> OnSelected;
    
    public int Lines = 6;
    /// <summary>
    /// Visible line count. UpdateScroll derives the wheel step from it.
    /// </summary>
    public int LinesShown = 6;
    public bool InputActive => inputField != null && inputField.interactable;

    public MilkUIChatFilter Filter => filter;

    private Coroutine updateScroll;

    /// <summary>
    /// Background alpha is the input alpha times the original alpha. Example: base 0.6 gives 0.6
    /// while the input is shown and 0 while it is hidden.
    /// </summary>
    void updateBackground()
    {
        //adjust alpha to depend on the input field
        var energyColor = TextBackground.color;
        energyColor.a = inputCanvas.alpha * backgroundAlpha;
        TextBackground.color = energyColor;
    }
    
    //initialize vars
    void Awake()
    {
        // Requires a child TMP_InputField carrying a CanvasGroup, a child ScrollRect, and both
        // Text and TextBackground assigned.
        textList = new List<TextEntry>(Lines);

        canvasGroup = GetComponent<CanvasGroup>();
        inputField = GetComponentInChildren<TMP_InputField>();
        inputCanvas = inputField.GetComponent<CanvasGroup>();
		scrollRect = GetComponentInChildren<ScrollRect>();
        
        inputField.onValueChanged.AddListener(OnTypeText);
        inputField.onSubmit.AddListener(_OnSubmit);
        inputField.onSelect.AddListener(_OnSelect);
        inputField.onDeselect.AddListener(_OnDeselect);
        
        // Must be read before updateBackground runs, or the base alpha would be captured as 0.
        backgroundAlpha = TextBackground.color.a;

        //cancel default behaviour, hide the input
        inputField.interactable = false;
        inputField.text = string.Empty;
        inputCanvas.alpha = 0;
        updateBackground();

        filter = GetComponent<MilkUIChatFilter>();

        Text.SetText(string.Empty);
    }
    
	public static void ClearOldMessages()
	{
		if (instance != null)
			instance.clearOldMessages();
	}

    //static function to enqueue text
	public static void PostMessage(string msg, int msgType, ClipGroup sound = null)
    {
        if (instance != null)
            instance.submitType(msg, msgType, sound);
    }

    private void clearOldMessages()
    {
	    // Relies on insertion order being time order, so it stops at the first entry that is still
	    // young enough.
	    while (textList.Count > 0)
	    {
		    if (Time.realtimeSinceStartup - textList[0].Time > FadeAfterSecs)
		    {
			    textList.RemoveAt(0);
		    }
		    else
		    {
			    break;
		    }
	    }
    }

    void OnEnable()
    {
        // The first enabled chat becomes the static target. PostMessage silently drops messages
        // while no instance is enabled.
        if (instance == null)
            instance = this;

        if (FadeAfterSecs>0)
            canvasGroup.alpha = 0;
    }

    void OnDisable()
    {
        if (instance == this)
            instance = null;
    }

    public void Click()
    {
        canvasGroup.alpha = 1;
        inputCanvas.alpha = 1;
        updateBackground();

        inputField.interactable = true;
        inputField.text = string.Empty;
        inputField.Select();

        stopFade();
        updateScroll = StartCoroutine(UpdateScroll());
    }

    void _OnSelect(string value)
    {
        OnSelected?.Invoke(true);

        //reset fade timer if we are using it
        resetFade();
    }

    void _OnDeselect(string value)
	{
		OnSelected?.Invoke(false);

		HideInput(false);
    }

    void _OnSubmit(string value)
    {
        if (inputField.wasCanceled)
        {
            // Resetting the input axes keeps the cancel key from acting elsewhere in the same
            // frame.
            Input.ResetInputAxes();

            Deselect();
        }
        else
        {
            //post chat
            submitType(inputField.text, 0);

            //prepare a new zero-length string
            inputField.text = string.Empty;

            //release focus
            Deselect();
            
            //invoke the event
            OnSubmit?.Invoke();
		}
    }

    void Deselect()
    {
        //hide input
        inputField.interactable = false;

        if (updateScroll != null)
            StopCoroutine(updateScroll);

        //make sure no UI element has focus
        if (EventSystem.current.currentSelectedGameObject == inputField.gameObject)
            EventSystem.current.SetSelectedGameObject(null);
    }

    public void HideInput(bool deselect = true)
    {
        //do not input anything
        inputField.text = string.Empty;

        //make a fade effect
        inputCanvas.alpha = 0;
        updateBackground();

        //make sure no UI element has focus
        if (deselect)
            Deselect();

        //reset fade timer if we are using it
        resetFade();
    }

    /// <summary>
    /// Empty input is ignored. The filter can veto a message by returning empty. A passed sound
    /// takes precedence over ChatSfx. Own messages (type 0) clear the input field even when
    /// filtered out.
    /// </summary>
    void submitType(string msg, int msgType, ClipGroup sound = null)
    {
        var text = msg;

        //ignore null strings
        if (!string.IsNullOrEmpty(text))
        {
            //filter here
            if (filter != null)
            {
                text = filter.FilterText(text, msgType);
            }

            //only display valid text ...
            if (!string.IsNullOrEmpty(text))
            {
                if (sound != null)
                {
                    AudioUtils.PlaySound(sound, 0);
                }
                else if (ChatSfx != null)
                {
                    AudioUtils.PlaySound(ChatSfx, 0);
                }

                //post text
                textList.Add(new TextEntry(Time.realtimeSinceStartup, text));

                //too many entries?, remove oldest element
                if (textList.Count > Lines)
                    textList.RemoveAt(0);

				//build the label
				UpdateLabel();

				//fade out after a while
				resetFade();

                // Scrolling to the bottom is deferred to the end of the frame, after the label
                // holds the new text.
                StartCoroutine(Coroutines.DelayUntilEndOfFrame(
                delegate
                {
                    scrollRect.verticalNormalizedPosition = 0;
                }
                ));
            }

            //wipe out text box if this is our own chat
            if (msgType == 0)
                inputField.text = string.Empty;
        }
    }

    void UpdateLabel()
    {
	    //build the label
	    stringBuilder.Length = 0;
	    foreach (var entry in textList)
		    stringBuilder.AppendLine(entry.Text);

	    FarmHelper.SetLabelText(Text, stringBuilder);
    }

	void stopFade()
    {
		// Alpha is forced back to 1 only when a fade was actually running.
		if (fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
			canvasGroup.alpha = 1;
			fadeCoroutine = null;
		}
	}

    void resetFade()
    {
        //fade out after a while
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }

        // No fade while the input is open. Each call restarts the timer from full alpha.
        if (FadeAfterSecs > 0 && !inputField.interactable)
            fadeCoroutine = StartCoroutine(fadeOut());
    }

    //remove a fade coroutine if we type something
    public void OnTypeText(string text)
    {
		stopFade();
    }

    /// <summary>
    /// Real time is used so a zero timeScale cannot freeze the fade. Example: FadeAfterSecs 5 shows
    /// the chat fully for 5 s, then fades linearly, reaching alpha 0.5 half a second in.
    /// </summary>
    IEnumerator fadeOut()
    {
        canvasGroup.alpha = 1;

        if (FadeAfterSecs > 0)
        {
            //wait some time till fading out
			yield return new WaitForSecondsRealtime(FadeAfterSecs);

			//we have limited time to fade, a workaround for 0 alpha when using the pause menu
			var startTime = Time.realtimeSinceStartup;
			float progress = 0;
			do
			{
				//use dynamic delta time, which depends on the actual FPS
				progress = (Time.realtimeSinceStartup - startTime)/FadeTime;

				canvasGroup.alpha = 1 - Mathf.Clamp01(progress);
				yield return new WaitForEndOfFrame();
			} while (progress < 1);

            canvasGroup.alpha = 0;
        }
    }
	IEnumerator UpdateScroll()
	{
		while (true)
		{
			if (inputField.interactable)
			{
                // The guard keeps index at 1 or more, so the step never divides by zero. Example:
                // 10 entries with 6 shown gives index 4, a step of 0.25 per wheel tick.
                if (textList.Count > LinesShown)
                {
                    // Do a simple up - down based on mouse scrolling
                    var yVel = Input.mouseScrollDelta.y;
                    var index = textList.Count - LinesShown;

                    if (yVel > 0)
                    {
                        // Scroll up
                        scrollRect.verticalNormalizedPosition += 1f / (index);
                    }
                    else if (yVel < 0)
                    {
                        // Scroll down
                        scrollRect.verticalNormalizedPosition -= 1f / (index);
                    }
                }
            }
			yield return null;
		}
	}
}
