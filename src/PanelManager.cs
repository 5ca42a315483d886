/*
 * Keeps a stack of UI panels under a canvas, loading their prefabs from Resources by path and
 * instantiating them. Pushing makes the previous top panel non-interactable and reports the new
 * top through OnPanelChange. Pop and RemoveFromStack destroy panels and re-enable this component,
 * so Update makes the new top interactable on the next frame and then disables itself. Awake must
 * run before anything else: it sets the static instance, finds the child canvas and camera, and
 * builds the WorldUI container. The dialog helpers instantiate message-box and text-input prefabs,
 * wire up their callbacks and push them like any other panel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;

[AddComponentMenu ("UI/Lorrevia/PanelManager")]
public class PanelManager : MonoBehaviour {
	public event Action<MilkPanel> OnPanelChange;

	Canvas canvas;
	Camera UICam;

	public Canvas Canvas => canvas;
	public Camera UICamera => UICam;
	/// <summary>
	/// Awake sets this to the most recent PanelManager. OnDestroy clears it only if it still points
	/// to this one, so destroying an older instance leaves a newer one in place.
	/// </summary>
	public static PanelManager Instance => sInstance;

	public const string DefaultDialog = "UI/Menu/Dialog";
	public const string DefaultInputDialog = "UI/Menu/DialogInput";
	public const string DefaultTextInputDialog = "UI/Menu/DialogTextInput";

	static PanelManager sInstance;

	const float DefaultFadeTime = 1f;

	List<MilkPanel> panelStack;
	public List<MilkPanel> PanelStack => panelStack;
	public int PanelCount { get { return panelStack.Count; } }
	/// <summary>
	/// The top of the stack is the last list element, or null when the stack is empty.
	/// </summary>
	public MilkPanel CurrentPanel {
		get {
			if (panelStack.Count == 0)
				return null;

			return panelStack [panelStack.Count - 1];
		}
	}

	public string StartPanel;

	#region Initialization

	/// <summary>
	/// This runs after Awake has created the stack and found the canvas, so the push can rely on
	/// both. A null or empty name pushes nothing.
	/// </summary>
	void Start () {
		if (StartPanel != null && StartPanel.Length > 0) {
			Push (StartPanel);
		}
	}

	void Awake () {
		sInstance = this;

		panelStack = new List<MilkPanel> (5);

		canvas = GetComponentInChildren<Canvas> ();
		UICam = SceneUtils.GetComponentInChildren<Camera> (gameObject, false);
		// This must follow the canvas lookup above, because setWorldUI parents its container to
		// the canvas.
		setWorldUI ();
	}

	void OnDestroy () {
		if (sInstance == this)
			sInstance = null;
	}

	/// <summary>
	/// Destroys all current panels and replaces them with a single new panel.
	/// </summary>
	/// <param name="panel">Panel.</param>
	public GameObject Switch (string panelPrefabName, bool clearStack = true) {
		// Find panel prefab based on name
		var panel = Resources.Load<GameObject> (panelPrefabName);
		if (panel == null) {
			Debug.LogWarning ("Panel not found: " + panelPrefabName);
			return null;
		}

		// The instance is parented here at first; Push(MilkPanel) later moves it under the panel
		// transform or the canvas.
		panel = Instantiate (panel, transform);
		panel.name = panelPrefabName;

		Switch (panel, clearStack);
		return panel;
	}

	public GameObject Switch (GameObject panel, bool clearStack = true) {
		PrepareSwitch (clearStack);

		return Push (panel);
	}

	/// <summary>
	/// With clearStack, every panel is destroyed from the top down. Otherwise only the top is
	/// removed, so a stack [A, B] becomes [A] before the new panel is pushed. No OnPanelChange is
	/// raised here; the Push that follows raises it.
	/// </summary>
	void PrepareSwitch (bool clearStack) {
		// Destroy panel at top of the stack
		if (clearStack) {
			for (int i = panelStack.Count - 1; i >= 0; i--) {
				Destroy (panelStack [i].gameObject);
				panelStack.RemoveAt (i);
			}
		} else if (panelStack.Count > 0) {
			Destroy (panelStack [panelStack.Count - 1].gameObject);
			panelStack.RemoveAt (panelStack.Count - 1);
		}
	}

	/// <summary>
	/// The created panel is never added to the stack, so it takes no part in the interactivity
	/// switching or OnPanelChange.
	/// </summary>
	public GameObject CreatePanel (string panelPrefabName) {
		// Find panel prefab based on name
		GameObject panel = Resources.Load<GameObject> (panelPrefabName);
		if (panel == null) {
			Debug.LogWarning ("Panel not found: " + panelPrefabName);
			return null;
		}

		panel = Instantiate (panel, canvas.transform);
		panel.name = panelPrefabName;
		panel.SetActive (true);

		panel.transform.Reset ();
		panel.layer = gameObject.layer;

		return panel;
	}

	/// <summary>
	/// Loads a new panel on top of the panel stack.
	/// </summary>
	/// <param name="panel">Panel.</param>
	public GameObject Push (string panelPrefabName) {
		// Find panel prefab based on name
		GameObject panel = Resources.Load<GameObject> (panelPrefabName);
		if (panel == null) {
			Debug.LogWarning ("Panel not found: " + panelPrefabName);
			return null;
		}

		// If PanelTransform has been set, it overrides the canvas as the parent for pushed panels.
		Transform parent = panelTransform != null ? panelTransform : canvas.transform;
		panel = Instantiate (panel, parent);
		panel.name = panelPrefabName;

		var mPanel = panel.GetComponent<MilkPanel> ();
		if (mPanel == null) {
			Debug.LogWarning ("Trying to push a panel without MilkPanel: " + panelPrefabName);
			return null;
		}
		Push (mPanel);

		return panel;
	}

	/// <summary>
	/// Loads a new panel on top of the panel stack.
	/// </summary>
	/// <param name="panel">Panel.</param>
	public GameObject Push (GameObject panelGO) {
		if (panelGO == null)
			return null;

		var panel = panelGO.GetComponent<MilkPanel> ();
		if (panel == null) {
			Debug.LogWarning ("Trying to load a panel without the MilkPanel script: " + panelGO.name);
			return null;
		}
		Push (panel);
		return panelGO;
	}

	public Transform PanelTransform {
		get {
			return panelTransform;
		}
		set {
			panelTransform = value;
		}
	}

	/// <summary>
	/// Steps: lock the old top, reparent without keeping world position, reset the transform, copy
	/// this object's layer, activate, add to the stack, unlock, and notify listeners.
	/// </summary>
	void Push (MilkPanel panel) {
		if (panel == null)
			return;

		if (panelStack.Count > 0) {
			// Disable last panel
			panelStack [panelStack.Count - 1].Interactable = false;
		}

		Transform parent = panelTransform != null ? panelTransform : canvas.transform;

		// Reset transform
		panel.gameObject.transform.SetParent (parent, false);

		panel.gameObject.transform.Reset ();
		panel.gameObject.layer = gameObject.layer;
		panel.gameObject.SetActive (true);

		panelStack.Add (panel);

		// Only the top panel is interactable. Lower panels regain interactivity through Update
		// once they become the top again.
		panel.Interactable = true;

		if (OnPanelChange != null)
			OnPanelChange (panel);
	}

	/// <summary>
	/// Destroys the panel at the top of the panel stack.
	/// </summary>
	public void Pop () {
		// An empty stack is ignored. Otherwise listeners receive the new top, or null if the stack
		// is now empty.
		if (panelStack.Count <= 0)
			return;

		MilkPanel panel = panelStack [panelStack.Count - 1];
		panelStack.RemoveAt (panelStack.Count - 1);
		panel.Destroy ();

		if (OnPanelChange != null) {
			if (panelStack.Count <= 0) {
				OnPanelChange (null);
			} else {
				OnPanelChange (panelStack [panelStack.Count - 1]);
			}
		}

		// Re-enabling lets Update run once on the next frame to restore interactivity to the new
		// top.
		enabled = true;
	}

	public void RemoveFromStack (MilkPanel panel) {
		int index = panelStack.IndexOf (panel);
		if (index < 0) {
			return;
		}

		MilkPanel removed = panelStack [index];
		panelStack.RemoveAt (index);
		removed.Destroy ();

		// Only removing the top panel changes the current panel. For a stack [A, B, C], removing C
		// (index 2) leaves a count of 2, so listeners get B. Removing B (index 1) leaves C on top
		// and raises nothing.
		if (index >= panelStack.Count) {
			// that was the active panel.
			if (OnPanelChange != null) {
				if (panelStack.Count <= 0) {
					OnPanelChange (null);
				} else {
					OnPanelChange (panelStack [panelStack.Count - 1]);
				}
			}

			enabled = true;
		}
	}
	#endregion

	/// <summary>
	/// Runs only while enabled. It turns itself off after one frame, so it acts once after each Pop
	/// or top removal.
	/// </summary>
	public void Update () {
		if (panelStack.Count > 0) {
			// Enable last panel
			panelStack [panelStack.Count - 1].Interactable = true;
		}

		enabled = false;
	}

	#region World Space

	RectTransform worldUI;
	/// <summary>
	/// WorldUI is created as the canvas's first child, so later siblings such as pushed panels draw
	/// over it. Zero anchors and zero size pin it to the canvas's lower-left corner.
	/// </summary>
	void setWorldUI () {
		var go = new GameObject ("WorldUI");
		worldUI = go.AddComponent<RectTransform> ();
		worldUI.SetParent (canvas.transform);
		worldUI.SetAsFirstSibling ();
		worldUI.sizeDelta = Vector2.zero;
		worldUI.anchorMin = Vector2.zero;
		worldUI.anchorMax = Vector2.zero;
		worldUI.localScale = Vector3.one;
	}

	Transform panelTransform;

	/// <summary>
	/// This needs Awake to have built WorldUI first. Local scale is reset to one after reparenting.
	/// </summary>
	public void AddToWorldUI (Transform _transform) {
		_transform.SetParent (worldUI);
		_transform.localScale = Vector3.one;
	}

	#endregion

	#region Dialog

	/// <summary>
	/// This one-button dialog uses the localized OK text and has no callback.
	/// </summary>
	public void ShowMessageBox (string title, string text) {
		string okButtonText = Localization.Get ("DialogOK");

		ShowDialog (DefaultDialog, title, text, okButtonText, false, null);
	}

	public void ShowMessageBox (string title, string text, Action<bool> callback) {
		ShowMessageBox (DefaultDialog, title, text, callback);
	}

	public void ShowMessageBox (string DialogPath, string title, string text, Action<bool> callback) {
		string okButtonText = Localization.Get ("DialogOK");
		
		ShowDialog (DialogPath, title, text, okButtonText, false, callback);
	}

	public static string DefaultYesText {
		get { return Localization.Get ("DialogYes"); }
	}
	public static string DefaultNoText {
		get { return Localization.Get ("DialogNo"); }
	}

	public void ShowDialog (string dialogPrefabName, string title, string text, bool delayInteraction, Action<bool> dialogCallback) {

		string yesButtonText = DefaultYesText;
		string noButtonText = DefaultNoText;

		ShowDialog (dialogPrefabName, title, text, yesButtonText, noButtonText, delayInteraction, dialogCallback);
	}

	public void ShowDialog (string title, string text, bool delayInteraction, Action<bool> dialogCallback) {

		string yesButtonText = DefaultYesText;
		string noButtonText = DefaultNoText;

		ShowDialog (DefaultDialog, title, text, yesButtonText, noButtonText, delayInteraction, dialogCallback);
	}

	/// <summary>
	/// The wrapper lets dialogCallback be null. If the prefab has no UIMessageBoxContainer, nothing
	/// is pushed and null is returned.
	/// </summary>
	public UIMessageBoxContainer ShowDialog (string dialogPrefabName, string titleText, string bodyText, string yesText, string noText, bool delayInteraction, Action<bool> dialogCallback) {
		var mbc = GetDialog (dialogPrefabName);
		if (mbc != null) {
			mbc.callback = (callback) => {
				if (dialogCallback != null) {
					dialogCallback (callback);
				}
			};

			mbc.SetValues (titleText, bodyText, yesText, noText, delayInteraction);

			Push (mbc.gameObject);
		}
		return mbc;
	}

	/// <summary>
	/// This is the single-button form: SetValues receives one OK label instead of yes/no labels.
	/// </summary>
	public void ShowDialog (string dialogPrefabName, string titleText, string bodyText, string okText, bool delayInteraction, Action<bool> dialogCallback) {
		var mbc = GetDialog (dialogPrefabName);
		if (mbc != null) {
			mbc.callback = (callback) => {
				if (dialogCallback != null) {
					dialogCallback (callback);
				}
			};

			mbc.SetValues (titleText, bodyText, okText, delayInteraction);

			Push (mbc.gameObject);
		}
	}

	/// <summary>
	/// The instance is created without a parent; Push reparents it. The result is null if the
	/// prefab has no UIMessageBoxContainer.
	/// </summary>
	public UIMessageBoxContainer GetDialog (string dialogPrefabName) {
		var prefab = Resources.Load<GameObject> (dialogPrefabName);
		var instance = GameObject.Instantiate (prefab);
		instance.name = dialogPrefabName;
		var dialog = instance.GetComponent<UIMessageBoxContainer> ();
		return dialog;
	}

	#endregion

	#region Text Input

	/// <summary>
	/// The callback receives the confirm result and the entered text, always paired with
	/// PlayerIndex.One. Button labels come from the localized OK and Cancel strings.
	/// </summary>
	public void ShowTextInput (string title, string text, string defaultText,
		Lorrevia.Game.PlatformInterface.TextInputResult dialogCallback) {
		var mbc = GetTextInputDialog (DefaultTextInputDialog);
		if (mbc != null) {
			mbc.callback = (callback, callbackText) => {
				if (dialogCallback != null) {
					dialogCallback (callback, PlayerIndex.One, callbackText);
				}
			};

			mbc.SetValues (title, text, Localization.Get ("DialogOK"), Localization.Get ("DialogCancel"), defaultText);

			Push (mbc.gameObject);
		}
	}

	UITextInputContainer GetTextInputDialog (string dialogPrefabName) {
		var prefab = Resources.Load<GameObject> (dialogPrefabName);
		var instance = GameObject.Instantiate (prefab);
		instance.name = dialogPrefabName;

		var dialog = instance.GetComponent<UITextInputContainer> ();
		return dialog;
	}

	#endregion
}
