/*
 * Fades the current slide's CanvasGroup by inverting the fade value: 0 gives full alpha, 1 none.
 * The group is the first one found under each new slide's scene.
 */
using UnityEngine;

public class CanvasGroupFadeHandler : IntroFadeHandler {

    private CanvasGroup canvas;

    public override void SetFade(float value) {
        if(canvas != null) {
            canvas.alpha = 1 - value;
        }
    }

    private void Awake() {
        var intro = GetComponent<IntroScript>();
        intro.OnSlideChange += Intro_OnSlideChange;
    }

    private void Intro_OnSlideChange(IntroSlideScript slide) {
        // A slide without a Scene keeps the previous slide's group.
        if (slide.Scene != null) {
            canvas = slide.Scene.GetComponentInChildren<CanvasGroup>();
        }
    }
}
