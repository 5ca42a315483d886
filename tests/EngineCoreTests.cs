using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EngineCoreTests
{
    [Fact]
    public void IntroFadesTheSlideCanvasThenLoadsTheNextScene()
    {
        Engine.Reset();
        Engine.RegisterScene("CoreTestMenu", () => new GameObject("Menu"));
        var slideScene = new GameObject("SlideScene");
        var canvas = new GameObject("Canvas").AddComponent<CanvasGroup>();
        canvas.transform.SetParent(slideScene.transform, false);
        slideScene.SetActive(false);

        var intro = new GameObject("Intro");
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
        Assert.InRange(canvas.alpha, 0.4f, 0.6f);
        Engine.Run(0.5f, 0.05f);
        Assert.Equal(1f, canvas.alpha, 3);

        // After the slide's Duration it fades out, hides the slide and loads the next scene.
        Engine.Run(1.7f, 0.05f);
        Assert.Equal(0f, canvas.alpha, 3);
        Assert.False(slideScene.activeSelf);
        Assert.Equal("CoreTestMenu", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Menu"));
        Assert.True(intro == null);
    }

    [Fact]
    public void PrefabFromResourcesIsCopiedWithReferencesIntoTheCopy()
    {
        Engine.Reset();
        var root = Path.Combine(Path.GetTempPath(), "core-resources-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "UI"));
        File.WriteAllText(Path.Combine(root, "UI", "Intro.json"), @"{
            ""type"": ""GameObject"",
            ""components"": [
                { ""type"": ""IntroScript"", ""fields"": { ""FadeTime"": 0.5, ""Slides"": [ { ""$ref"": ""Slide"" } ] } },
                { ""type"": ""CanvasGroupFadeHandler"" },
                { ""type"": ""IntroLoadScript"", ""fields"": { ""SceneName"": ""Menu"", ""AudioSnapshot"": { ""$asset"": ""Audio/Intro"" } } }
            ],
            ""children"": [
                { ""name"": ""Slide"", ""components"": [ { ""type"": ""IntroSlideScript"", ""fields"": { ""Duration"": 2, ""Scene"": { ""$ref"": ""Show"" } } } ] },
                { ""name"": ""Show"", ""active"": false, ""children"": [ { ""name"": ""Canvas"", ""components"": [ { ""type"": ""UnityEngine.CanvasGroup"" } ] } ] }
            ]
        }");
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", root);
        try
        {
            var prefab = Resources.Load<GameObject>("ui/intro");
            Assert.Same(prefab, Resources.Load<GameObject>("UI/Intro"));
            var copy = UnityEngine.Object.Instantiate(prefab);
            var script = copy.GetComponent<IntroScript>();
            var show = copy.transform.Find("Show").gameObject;
            Assert.Same(copy.transform.Find("Slide").GetComponent<IntroSlideScript>(), script.Slides[0]);
            Assert.Same(show, script.Slides[0].Scene);
            Assert.Equal(2f, script.Slides[0].Duration);
            Assert.NotNull(copy.GetComponent<IntroLoadScript>().AudioSnapshot);

            // Only the copy runs: its slide shows, fading in; the prefab stays at rest.
            Engine.Run(0.25f, 0.05f);
            Assert.True(show.activeSelf);
            Assert.InRange(show.GetComponentInChildren<CanvasGroup>().alpha, 0.3f, 0.7f);
            Assert.False(prefab.transform.Find("Show").gameObject.activeSelf);
            Assert.Equal(1f, prefab.GetComponentInChildren<CanvasGroup>(true).alpha);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
            Directory.Delete(root, true);
        }
    }
}
