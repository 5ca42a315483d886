using System;
using System.Collections;
using Lorrevia.Input;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Panel behaviour, causes gamepad navigation to be constrained by the panel, closing a panel can return you to the previous one.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class MilkPanel : MonoBehaviour
{
	//used to quickly check if the animator has a certain state, faster then passing the a hashed string
	private static int HashFadeIn;
	private static int HashFadeOut;
	private static int HashNormal;
	private static int HashDisabled;

	//components
	private CanvasGroup canvasGroup;
	private Animator animator;

    /// <summary>
    /// Suffix looked up with SceneUtils.GetComponentInChildrenWithSuffix in Awake. The widget it
    /// finds is selected once, in Start.
    /// </summary>
    public string startSelectedTag = string.Empty;
    protected Selectable startSelected;

    //action buttons
    public ActionData[] QuickActions;

	public PanelAudio Audio;

	public bool ExitOnGamepadDisconnect = true;
	protected virtual bool IsHud => false;

	//holds the last seleted widget, we focus it in when the panel is entered next time
	private Selectable lastSelectedWidget;
	/// <summary>
	/// Remembered only when focus leaves this panel while the selected widget belongs to it.
	/// </summary>
	protected Selectable LastSelectedWidget => lastSelectedWidget;

	public bool IsDestroying => destroying;

	private bool interactable = false;
	/// <summary>
	/// The stored value is forced false while destroying. Raycast blocking and
	/// CanvasGroup.interactable always follow the final value. Becoming interactable resets the
	/// shared panel-change timer and restores the remembered widget.
	/// </summary>
	public bool Interactable
	{
		get { return interactable; }
		set
		{
			var prevSetting = interactable;

			//the stored value must be set after touching the EventSystem.current.currentSelectedGameObject value, otherwise we might end up in an endless loop, since 
			//changing the selection causes sometimes further functions to be called (mouse enter), which would call this again
			interactable = value && !destroying;

			//we reset the timer here, because we did not have the focus for a while, so we have to wait after gaining focus until the menu will disappear
			if (!prevSetting && interactable)
				resetPanelChangeTime();
			
			//clear the selection in the old object, so not 2 buttons will be on high-light
			if (prevSetting && !interactable)
			{
			    if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
			    {
			        lastSelectedWidget = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
			        if (lastSelectedWidget != null)
			        {
			            var hostingPanel = lastSelectedWidget.GetComponentInParent<MilkPanel>();
			            //don't remember it if it belongs to someone else
			            if (hostingPanel != this)
			                lastSelectedWidget = null;
			        }
			    }
			    else
			        lastSelectedWidget = null;
			}
			//restore the selection in the new object, if there is any
			else if (!prevSetting && interactable && lastSelectedWidget != null)
				lastSelectedWidget.Select();
			
			//support for input devices: show cursor when the panel becomes interactive
			if (PanelManager.Instance != null && PanelManager.Instance.CurrentPanel == this && !prevSetting && interactable)
			{
				// Inside this branch interactable is always true, so a HUD panel hides and locks
				// the cursor and any other panel shows and confines it.
				var isActive = interactable && !IsHud;

				GameInit.Instance.ShowCursor = isActive;
				GameInit.Instance.CursorLockMode = isActive ? CursorLockMode.Confined : CursorLockMode.Locked;
			}
			
			//the panel may not have an animator attached (fades in the window right away instead of using the animation transition
			if (animator == null)
			{
				//we have no animator, just manipulate the alpha value
				if (canvasGroup != null)
					canvasGroup.alpha = interactable ? 1 : 0;
			}
			else
			{
				//set the animator settings based on the interactable flag
				if (prevSetting != interactable && !destroying)
				{
					// A pending FadeOut trigger is cleared so it cannot fire after the panel
					// regains focus.
					animator.ResetTrigger(HashFadeOut);
					animator.SetTrigger(interactable ? HashNormal : HashDisabled);
				}
			}

			// Listeners hear only real changes. Setting the same value again raises no event.
			if (prevSetting != interactable)
				OnInteractable(interactable);

			//raycast flags need to be updated to allow input
			canvasGroup.blocksRaycasts =
			canvasGroup.interactable = interactable;
		}
    }
	
	public event Action<bool> onInteractChange;
	protected virtual void OnInteractable(bool value)
	{
		onInteractChange?.Invoke(value);
	}

	protected static void checkAnimatorHashes()
	{
		//on application start hash them, the strings are important, because the values can be different based on the editor and the device
		HashFadeIn = Animator.StringToHash("FadeIn");
		HashFadeOut = Animator.StringToHash("FadeOut");
		HashNormal = Animator.StringToHash("Normal");
		HashDisabled = Animator.StringToHash("Disabled");
	}
	
	/// <summary>
	/// Escape the menu - press the Back button
	/// </summary>
	public virtual void ActionBack()
	{
		PanelManager.Instance.Pop();
	}

	/// <summary>
	/// Push another panel
	/// </summary>
	public virtual void ActionPush(string panelName)
	{
		PanelManager.Instance.Push(panelName);
	}

	/// <summary>
	/// Deactivate this panel and show another
	/// </summary>
	public virtual void ActionSwitch(string panelName)
	{
		PanelManager.Instance.Switch(panelName);
	}

    
	/// <summary>
	/// Store the last panel change time
	/// </summary>
	private static float lastPanelChangeTime = 0;
	/// <summary>
	/// Uses realtime, so it is unaffected by timeScale. It is static, so it is shared by all
	/// panels. Example: focus gained at 12.0 s and read at 12.3 s gives 0.3.
	/// </summary>
	public static float TimeSinceLastPanelChange => Time.realtimeSinceStartup - lastPanelChangeTime;

	private static void resetPanelChangeTime()
	{
		lastPanelChangeTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// QuickActions must not be null here, because its Length is read without a check.
	/// </summary>
	public virtual void Awake()
	{
		checkAnimatorHashes();

		//we can safely assume that we have a canvas group
		canvasGroup = GetComponent<CanvasGroup>();
		animator = GetComponent<Animator>();

		//the animator property should be set AFTER we setup the animator component, as the OnEnable triggers will change the animator state
		if (animator!=null)
		{
			//otherwise animations will not run when a panel tries to de-activate itself when the time scale is zero (eg: pausedd menu)
			animator.updateMode = AnimatorUpdateMode.UnscaledTime;

			//prevent flickering when enabling / disabling the component (we use this to show / hide panels, we cannot use SetActive)
			animator.keepAnimatorControllerStateOnDisable = true;
		}

		//the panel should be not interactable by default
		Interactable = false;

		//determine the start selected froms the panel if specified
        startSelected = SceneUtils.GetComponentInChildrenWithSuffix<Selectable>(gameObject, startSelectedTag, false);
        
		//link the quick actions present in the panel to the prefab
		for (var i = 0; i < QuickActions.Length; i++)
		{
			// A missing button only logs a warning. Update skips null buttons.
			QuickActions[i].Button = SceneUtils.GetComponentInChildrenWithSuffix<Button>(gameObject, QuickActions[i].ButtonTag, false);
			if (QuickActions[i].Button == null)
				Debug.LogWarning("Element associated with Menu Input Code is null");
		}
	}

	//these flags are used for the start routine
	bool hasStartedSeltected = false;
	bool destroying = false;
	
	public virtual void Start()
	{
		//this panel has started, notify code about changing menus
		resetPanelChangeTime();
		destroying = false;

		//focus the widget
	    if (startSelected != null && (!hasStartedSeltected))
	    {
	        hasStartedSeltected = true;
            startSelected.Select();
        }

		if (Audio != null)
			Audio.PlayCreateSound();
	}

	/// <summary>
	/// Update Quick Action buttons
	/// </summary>
	public virtual void Update()
	{
		if (!interactable || destroying)
			return;

		for (var i = 0; i < QuickActions.Length; i++)
		{
			if (QuickActions[i].Button == null || !QuickActions[i].Button.gameObject.activeSelf)
				continue;

			// Quick actions fire on release, and the button's UIButtonSound is played with null
			// event data.
			if (InputManager.Instance.MenuGroup.IsReleased((int)QuickActions[i].InputCode))
			{
				QuickActions[i].Button.onClick.Invoke();
				

				var buttonSound = QuickActions[i].Button.GetComponent<UIButtonSound>();
				if (buttonSound)
					buttonSound.OnSubmit(null);
			}
		}
	}

	public void Destroy()
	{
		// The flag is set before Interactable so the setter forces false and skips the
		// Normal/Disabled triggers, leaving FadeOut in control.
		destroying = true; 
		Interactable = false;

		if (Audio != null)
			Audio.PlayDestroySound();

		if (animator != null)
		{
			animator.ResetTrigger(HashNormal);
			animator.SetTrigger(HashFadeOut);
			StartCoroutine(DestroyDelayed());
		}
		else
			DoDestroy();	
	}

	protected virtual void DoDestroy()
	{
		Destroy(gameObject);
	}

    private static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    /// <summary>
    /// Waits at least one frame so the FadeOut trigger takes effect. The object is removed only
    /// once the animation has driven alpha to 0.
    /// </summary>
    private IEnumerator DestroyDelayed()
	{
        yield return waitForEndOfFrame;
		while (canvasGroup != null && canvasGroup.alpha > 0)
            yield return waitForEndOfFrame;

        DoDestroy();
	}
}

[Serializable]
public class ActionData
{
	public InputManager.MenuInputCodes InputCode;
	/// <summary>
	/// Filled at runtime from ButtonTag in MilkPanel.Awake, so it is hidden in the inspector.
	/// </summary>
	[HideInInspector]
	public UnityEngine.UI.Button Button;

	public string ButtonTag = string.Empty;
}
