/*
 * Circular gauge whose child images and label are found by name suffix and show progress through
 * fillAmount. The value setter records a target and either snaps to it or starts a coroutine that
 * eases the visible fill toward it. Reverse flips the fill direction, and a filled background
 * shows the complement of the foreground.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lorrevia.Utils;
using System.Collections;

/// <summary>
/// A simple circular progress gauge that uses Image.fillAmount for the visualisation.
/// </summary>
public class HudRoundProgress : MonoBehaviour
{
	UnityEngine.UI.Image progressBg;
	UnityEngine.UI.Image progressFg;
	UnityEngine.UI.Image icon;
	TextMeshProUGUI label;
	CanvasGroup canvasGroup;

	Coroutine smoothDampCoroutine;
	/// <summary>
	/// Target in unreversed terms; the visible fill converges to it.
	/// </summary>
	float targetValue;
	float targetValueVel;
	bool reverse;

	public bool SmoothWhenHigherValue = true;

	public UnityEngine.UI.Image Background { get { return progressBg; } }
	public UnityEngine.UI.Image Foreground { get { return progressFg; } }
	public UnityEngine.UI.Image Icon { get { return icon; } }
	void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();

		progressBg = SceneUtils.GetComponentInChildWithSuffix<UnityEngine.UI.Image>(gameObject, "ProgressBg", false);
		progressFg = SceneUtils.GetComponentInChildWithSuffix<UnityEngine.UI.Image>(gameObject, "ProgressFg", false);
		if(progressFg != null)
		{
			progressFg.type = UnityEngine.UI.Image.Type.Filled;
		}

		icon = SceneUtils.GetComponentInChildWithSuffix<UnityEngine.UI.Image>(gameObject, "Icon", false);
		label = SceneUtils.GetComponentInChildWithSuffix<TextMeshProUGUI>(gameObject, "Label", false);
	}

	public TextMeshProUGUI Label { get { return label; } }

	public bool ShowProgress
	{
		get { return progressFg.color.a > 0f; }
		set
		{
			var visibility = ShowProgress;
			var color = progressFg.color;
			color.a = value ? 1 : 0;
			progressFg.color = color;

			if(progressBg != null)
			{
				color = progressBg.color;
				color.a = value ? 1 : 0;
				progressBg.color = color;
			}
		}
	}

	public float value
	{
		get { return targetValue; }
		set
		{
			// With SmoothWhenHigherValue true, lower values snap and higher ones animate (0.3 to
			// 0.7 eases in); false swaps that.
			SetProgress(value, SmoothWhenHigherValue ? value < targetValue : value > targetValue);
		}
	}

	float visibleValue
	{
		get
		{
			// Undoes the reversal so the fill can be compared with targetValue.
			var value = progressFg.fillAmount;
			if(reverse)
			{
				value = 1f - value;
			}
			return value;
		}
	}

	public bool Reverse
	{
		get { return reverse; }
		set
		{
			if(reverse != value)
			{
				reverse = value;
				progressFg.fillClockwise = !value;
				if(progressBg != null)
				{
					progressBg.fillClockwise = value;
				}
				// Reapplies the target at once in the new direction, without easing.
				setValue(targetValue);
			}
		}
	}



	public void SetProgress(float progress, bool force = false)
	{
		targetValue = progress;
		// Coroutines cannot start on an inactive GameObject, so an inactive gauge snaps instead;
		// gaps under 0.001 snap as well.
		if(force || !gameObject.activeSelf)
		{
			setValue(targetValue);
		}
		else if(Mathf.Abs(visibleValue - targetValue) > 0.001f)
		{
			if(smoothDampCoroutine != null)
			{
				// Only one easing coroutine runs at a time, so a new target restarts it from the
				// current fill.
				StopCoroutine(smoothDampCoroutine);
			}

			smoothDampCoroutine = StartCoroutine(SmoothDamp());
		}
		else
		{
			setValue(targetValue);
		}
	}

	void setValue(float progress)
	{
		progress = Mathf.Clamp01(progress);

		if(reverse)
		{
			progress = 1f - progress;
		}
		if(progressBg != null && progressBg.type == Image.Type.Filled)
		{
			// The background fills the remainder: progress 0.7 reversed gives a foreground of 0.3
			// and a background of 0.7.
			progressBg.fillAmount = 1f - progress;
		}
		progressFg.fillAmount = progress;
	}

	void OnDisable()
	{
		// Drops the handle so a later OnEnable starts a fresh easing run.
		smoothDampCoroutine = null;
		// we do not animate the disappair/appear
		if(canvasGroup != null)
		{
			canvasGroup.alpha = 0f;
		}
	}

	void OnEnable()
	{
		if(progressFg != null && Mathf.Abs(visibleValue - targetValue) > 0.001f)
		{
			smoothDampCoroutine = StartCoroutine(SmoothDamp());
		}

		// we do not animate the disappair/appear
		if(canvasGroup != null)
		{
			canvasGroup.alpha = 1f;
		}
	}

	IEnumerator SmoothDamp()
	{
		while(Mathf.Abs(visibleValue - targetValue) > 0.00001f)
		{
			// Eases with a 0.25 s smooth time, one step per frame; the velocity field carries over
			// between runs.
			setValue(Mathf.SmoothDamp(visibleValue, targetValue, ref targetValueVel, 0.25f));
			yield return null;
		}

		// Lands exactly on the target once within 0.00001.
		setValue(targetValue);
		smoothDampCoroutine = null;
	}

	public Color BackgroundColor
	{
		// Black is returned when the image is missing, and the setters then do nothing.
		get { return progressBg == null ? Color.black : progressBg.color; }
		set
		{
			if(progressBg == null)
			{
				return;
			}

			progressBg.color = value;
		}
	}

	public Color ForegroundColor
	{
		get { return progressFg == null ? Color.black : progressFg.color; }
		set
		{
			if(progressFg == null)
			{
				return;
			}

			progressFg.color = value;
		}
	}
}
