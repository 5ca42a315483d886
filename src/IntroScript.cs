using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the intro slides in order, each faded in and out through the fade handlers on this
/// object, then tells the IntroLoadScript to load the next scene.
/// </summary>
public class IntroScript : MonoBehaviour
{
    public IntroSlideScript[] Slides;
    public float FadeTime = 0.5f;

    public event Action<IntroSlideScript> OnSlideChange;

    private IntroFadeHandler[] fades;

    private IEnumerator Start()
    {
        fades = GetComponents<IntroFadeHandler>();
        foreach (var slide in Slides)
        {
            if (slide.Scene != null)
            {
                slide.Scene.SetActive(true);
            }
            OnSlideChange?.Invoke(slide);

            yield return Fade(1f, 0f);
            yield return new WaitForSecondsRealtime(slide.Duration);
            yield return Fade(0f, 1f);

            if (slide.Scene != null)
            {
                slide.Scene.SetActive(false);
            }
        }

        var loader = GetComponent<IntroLoadScript>();
        if (loader != null)
        {
            loader.OnIntroFinished();
        }
    }

    private IEnumerator Fade(float from, float to)
    {
        for (float t = 0f; t < FadeTime; t += Time.unscaledDeltaTime)
        {
            SetFade(Mathf.Lerp(from, to, t / FadeTime));
            yield return null;
        }
        SetFade(to);
    }

    private void SetFade(float value)
    {
        foreach (var fade in fades)
        {
            fade.SetFade(value);
        }
    }
}
