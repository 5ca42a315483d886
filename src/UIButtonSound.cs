using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// This script attempts to solve a problem with the first frame: We get selected (we do a bit of animation usually)
/// but then we get hidden because we were hidden quickly.
/// </summary>

[RequireComponent(typeof(Selectable))]
public class UIButtonSound : MonoBehaviour, ISelectHandler, ISubmitHandler, IPointerEnterHandler, IPointerClickHandler, IDeselectHandler {

    public ButtonAudio ButtonAudio = null;
    private float creationTime;
    private RectTransform rectTransform;
    private bool wasSelected;

    private void Awake()
    {
        // Recorded with real time so that the first-frame check still works when timeScale is
        // zero, for example in a paused menu.
        creationTime = Time.realtimeSinceStartup;
        rectTransform = GetComponent<RectTransform>();
        Slider slider = GetComponent<Slider>();
        if (slider != null) {
            // Sliders and selectors play the interact sound on every value change, so keyboard and
            // controller adjustments are heard as well as clicks.
            slider.onValueChanged.AddListener(a => { ValueChanged(); });
        }
        MilkUISelector selector = GetComponent<MilkUISelector>();
        if (selector != null) {
            selector.onValueChanged.AddListener(a => { ValueChanged(); });
        }
        MilkUISelectorColor selectorColor = GetComponent<MilkUISelectorColor>();
        if (selectorColor != null)
        {
            selectorColor.onValueChanged.AddListener(a => { ValueChanged(); });
        }
    }

    /// <summary>
    /// True for about 33 ms after Awake, which is one frame at 30 fps. Select and value-change
    /// sounds are muted in that window so that focus set during panel setup stays silent.
    /// </summary>
    private bool IsFirstFrame { get { return (Time.realtimeSinceStartup - creationTime) < 1 / 30f; } }

    private float getPan()
    {
        if (ButtonAudio == null) { return 0f; }
        // Only spatialize screen space eventsystem elements
        if (ButtonAudio.Spatialize > 0f && rectTransform != null)
        {
            // Viewport x runs from 0 at the left edge to 1 at the right edge of the UI camera.
            var pan = PanelManager.Instance.UICamera.WorldToViewportPoint(rectTransform.position).x;

            // Map users to [-1, 1] from [0, 1]
            pan -= 1.0f - pan;
            return pan;
        }
        return 0f;
    }

    public void OnSelect(BaseEventData evd) {
        // wasSelected stops a second select sound when a pointer enters an item that already has
        // focus.
        if (
            !wasSelected &&
            !IsFirstFrame &&
            ButtonAudio != null &&
            MilkPanel.TimeSinceLastPanelChange > .1f // Don't play sound when switching panel
        ) {
            ButtonAudio.PlaySelectSound(getPan());
        }
        // The flag is set only when this object really holds EventSystem focus. A hover without
        // focus can therefore play the sound again on the next hover.
        if (EventSystem.current.currentSelectedGameObject == gameObject)
        {
            wasSelected = true;
        }
    }
    private void ValueChanged() {
        if (
            ButtonAudio != null &&
            MilkPanel.TimeSinceLastPanelChange > .1f && // Don't play sound when switching panel. 
                                                        // Also, prevent selector buttons from making a sound when switching panel.
            !IsFirstFrame
        ) {
            ButtonAudio.PlayInteractSound(getPan());
        }
    }
    public void OnPointerEnter(PointerEventData evd) {
        // Hovering is handled as a selection, so mouse and controller give the same sound.
        OnSelect(evd);
    }
    public void OnSubmit(BaseEventData evd) {
        if (ButtonAudio != null) {
            ButtonAudio.PlayInteractSound(getPan());
        }
    }
    public void OnPointerClick(PointerEventData evd) {
        // A click plays the same sound as submit. There is no first-frame or panel-change guard
        // here.
        OnSubmit(evd);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        wasSelected = false;
    }
}
