/*
 * Drives an intro object through one slide on a stepped clock: the slide fades in, holds, fades
 * out, and then the registered scene loads in place of the intro.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EngineCoreTests
{
    [Fact]
    public void IntroFadesTheSlideCanvasThenLoadsTheNextScene()
    {
        // Reset empties the shared world so objects from earlier tests do not leak in; the
        // registered builder creates the Menu object when the scene loads.
        Engine.Reset();
        Engine.RegisterScene("CoreTestMenu", () => new GameObject("Menu"));
        var slideScene = new GameObject("SlideScene");
        var canvas = new GameObject("Canvas").AddComponent<CanvasGroup>();
        canvas.transform.SetParent(slideScene.transform, false);
        slideScene.SetActive(false);

        var intro = new GameObject("Intro");
        // The intro stays inactive while its components are added and wired, so its start runs
        // only once Slides and FadeTime are set and it is activated.
        intro.SetActive(false);
        var script = intro.AddComponent<IntroScript>();
        intro.AddComponent<CanvasGroupFadeHandler>();
        intro.AddComponent<IntroLoadScript>().SceneName = "CoreTestMenu";
        var slide = new GameObject("Slide").AddComponent<IntroSlideScript>();
        slide.Scene = slideScene;
        slide.Duration = 1f;
        script.Slides = new[] { slide };
        script.FadeTime = 0.5f;
        intro.SetActive(true);

        // Start (a coroutine) shows the slide fully faded, then fades it in over FadeTime.
        Engine.Step(0.05f);
        Assert.True(slideScene.activeSelf);
        Assert.Equal(0f, canvas.alpha, 3);
        Engine.Run(0.25f, 0.05f);
        // By now 0.3 s have passed, about half of the 0.5 s FadeTime, so alpha sits near 0.5.
        Assert.InRange(canvas.alpha, 0.4f, 0.6f);
        Engine.Run(0.5f, 0.05f);
        Assert.Equal(1f, canvas.alpha, 3);

        // After the slide's Duration it fades out, hides the slide and loads the next scene.
        Engine.Run(1.7f, 0.05f);
        // About 2.5 s have passed in total, more than the 0.5 s fade in, the 1 s Duration and a
        // 0.5 s fade out together.
        Assert.Equal(0f, canvas.alpha, 3);
        Assert.False(slideScene.activeSelf);
        Assert.Equal("CoreTestMenu", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Menu"));
        // A destroyed engine object only equals null through the overloaded == operator, which is
        // why this compares with == and does not use Assert.Null.
        Assert.True(intro == null);
    }
}
