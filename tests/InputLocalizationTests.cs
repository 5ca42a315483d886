/*
 * Checks the input layer's menu group, the localization's sprite aliases and the seeded random
 * generator, each run frame by frame without loading a scene. The menu tests reset the engine, the
 * dummy pad manager and the input indices first, so no press carries over from an earlier test.
 * Frame keeps the game's own order: engine step, then pad status, then the input groups. A key
 * pressed inside try is released in finally, so a failed assertion does not leave it held for the
 * next test.
 */
using Lorrevia.Input;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;

public class InputLocalizationTests
{
    // One frame as the game runs it: the engine takes the frame edge, then BaseGameInit.Update
    // reads the pads and the input groups.
    private static void Frame()
    {
        Engine.Step();
        Gamepad.UpdateStatus();
        InputManager.Instance.Update();
    }

    [Fact]
    public void MenuSubmitFollowsAPressedKey()
    {
        Engine.Reset();
        DummyGamepadManager.Init();
        InputManager.ClearIndices();
        InputGroup menu = InputManager.Instance.MenuGroup;
        int submit = (int)InputManager.MenuInputCodes.Submit;
        Input.Press(KeyCode.Return);
        try
        {
            Frame();
            // Pressed holds only on the frame the key goes down. On the next frame it is false
            // while the button value stays true.
            Assert.True(menu.IsPressed(submit));
            Frame();
            Assert.False(menu.IsPressed(submit));
            Assert.True(menu.GetButtonValue(submit));
        }
        finally
        {
            Input.Release(KeyCode.Return);
        }
        Frame();
        // The release is seen on the first frame after the key goes up.
        Assert.True(menu.IsReleased(submit));
    }

    [Fact]
    public void MenuRepeatsAHeldDirection()
    {
        Engine.Reset();
        DummyGamepadManager.Init();
        InputManager.ClearIndices();
        int repeats = 0;
        Input.Press(KeyCode.DownArrow);
        try
        {
            // At once, after 0.4 s, then every 0.1 s: 7 times in one second.
            for (int i = 0; i < 60; i++)
            {
                Frame();
                repeats += InputManager.MenuDownRepeat() ? 1 : 0;
            }
        }
        finally
        {
            Input.Release(KeyCode.DownArrow);
        }
        Assert.Equal(7, repeats);
    }

    [Fact]
    public void TextGetsTheSpriteOfItsAlias()
    {
        Localization.SetSpriteAlias("{Interact}", "Key_Enter");
        string text = Localization.Get("Tutorial_TutorialComplete");
        Assert.Contains(Localization.GetSpriteText("Key_Enter"), text);
        Assert.DoesNotContain("{Interact}", text);
    }

    [Fact]
    public void FastRandomIsTheSameStreamForTheSameSeed()
    {
        var a = new FastRandom(42);
        Assert.Equal(13, a.Next(100));
        // Seeded from a's current seed, b is expected to go on with the same stream, so their next
        // five draws match.
        var b = new FastRandom(a.CurrentSeed);
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(a.Next(), b.Next());
        }
    }
}
