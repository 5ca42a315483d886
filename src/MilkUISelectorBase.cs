using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Base for a left/right picker over a list of options. Subclasses only decide how an option is
/// shown, through RefreshValue.
/// </summary>
public abstract class MilkUISelectorBase<T> : Selectable, IPointerClickHandler, IMoveHandler {

	[SerializeField]
	[Header ("Selector Properties")]
	/// <summary>
	/// The options that will be cycled through.
	/// </summary>
	private List<T> options = new List<T> ();

	[Space]
	public MilkUISelectorEvent onValueChanged;

	/// <summary>
	/// The center transform of the selector. If clicked on the left half of the selector, it will select the previous option. If clicked on the right, select the next option.
	/// </summary>
	public RectTransform centerTransform;

	/// <summary>
	/// The current value or "selected index".
	/// </summary>
	private int value;

	/// <summary>
	/// Refreshs the current value with the new value.
	/// </summary>
	/// <param name="data">Data.</param>
	protected abstract void RefreshValue (T data);

	/// <summary>
	/// The options that will be cycled through.
	/// </summary>
	/// <value>The options.</value>
	public List<T> Options { 
		get { 
			return options; 
		} set { 
			options = value; 
			Refresh ();
		}
	}

	protected override void Awake () {
		base.Awake ();
		Refresh ();
	}

	/// <summary>
	/// Gets or sets the value. This is the index of the selected option.
	/// </summary>
	/// <value>The value.</value>
	public int Value { 
		get { 
			return value; 
		} set {
			// Setting the same index, or any index while the list is empty, does nothing and
			// raises no event.
			if (value == this.value || options.Count == 0) return;

			// Out-of-range indices wrap instead of clamping: one past the end becomes 0, and -1
			// becomes the last index. So with 3 options, 3 gives 0 and -1 gives 2. Any other
			// out-of-range value wraps the same way, not by modulo.
			if (value > Options.Count - 1) {
				this.value = 0;
			} else if (value < 0) {
				this.value = Options.Count - 1;
			} else { 
				this.value = value;
			}

			Refresh ();

			// This fires only after the preview has been refreshed, so listeners see the new
			// option already shown.
			onValueChanged.Invoke(this.value);
		}
	}

	#region Events

	/// <summary>
	/// Left and right cycle the options. Up and down fall through to normal Selectable navigation,
	/// so focus can still leave the picker.
	/// </summary>
	public override void OnMove (AxisEventData data) {
		switch (data.moveDir) {
			case MoveDirection.Left:
				SelectLeft ();
				break;
			case MoveDirection.Right:
				SelectRight ();
				break;
			default:
				base.OnMove (data);
				break;
		}
	}

	public void OnPointerClick (PointerEventData data) {
		// This compares the picker centre, projected through the panel camera, with the mouse x. A
		// click right of the centre moves forward, anything else moves back. It needs a
		// PanelManager instance with a camera.
		if (PanelManager.Instance.UICamera.WorldToScreenPoint (centerTransform.position).x < Input.mousePosition.x)
			SelectRight ();
		else
			SelectLeft ();
	}

	#endregion

	/// <summary>
	/// Recalculates the screen size of a RectTransform.
	/// </summary>
	/// <returns>The transform to screen space.</returns>
	/// <param name="transform">Transform.</param>
	public Rect RectTransformToScreenSpace(RectTransform transform) {
		Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		float x = transform.position.x + transform.anchoredPosition.x;
		// The y value is flipped from the bottom-left origin to a top-left one.
		float y = Screen.height - transform.position.y - transform.anchoredPosition.y;
		return new Rect(x, y, size.x, size.y);
	}

	/// <summary>
	/// Selects the next option. If it reaches the end of the list, continue from the beginning.
	/// </summary>
	private void SelectRight () {
		if (!IsActive () || !IsInteractable ())
			return;

		// This goes through the Value setter, so wrapping and the change event apply.
		Value++;
	}

	/// <summary>
	/// Selects the previous option. If it reaches the end of the list, continue from the end.
	/// </summary>
	private void SelectLeft () {
		if (!IsActive () || !IsInteractable ())
			return;

		Value--;
	}

	/// <summary>
	/// Forces a refresh with the current value.
	/// </summary>
	public void Refresh () {
		if (Options.Count == 0) return;

		// The index is clamped because Options can be replaced with a shorter list while the
		// stored index still points past its end.
		int value = Mathf.Clamp (Value, 0, Options.Count - 1);
		T data = Options [value];
		RefreshValue (data);
	}
}
