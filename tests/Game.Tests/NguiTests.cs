using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NguiTests
{
    [Fact]
    public void TappingAButtonScriptBackgroundPressesAndClicksItOnce()
    {
        EngineLoop.Reset();
        var root = new GameObject("Buy_btn");
        var background = new GameObject("Background");
        background.transform.parent = root.transform;
        background.AddComponent<BoxCollider>();
        background.AddComponent<UISlicedSprite>();
        var button = root.AddComponent<ButtonScript>();
        var clicked = new List<GameObject>();
        var presses = new List<bool>();
        button.onButtonClick += go => clicked.Add(go);
        button.onButtonPress += (go, isPressed) => presses.Add(isPressed);
        EngineLoop.RunFrames(1);

        UICamera.Tap(background);

        Assert.Equal(new[] { root }, clicked);
        Assert.Equal(new[] { true, false }, presses);
    }

    [Fact]
    public void StampAnimationShrinksThenSettlesOnItsOriginalScale()
    {
        EngineLoop.Reset();
        var go = new GameObject("Stamp");
        var stamp = go.AddComponent<StampAnimation>();
        bool finished = false;
        stamp.OnAnimationFinishedDelegate = anim => finished = true;

        stamp.Begin();
        EngineLoop.RunFrames(9);
        Assert.False(finished);
        Assert.InRange(go.transform.localScale.x, 0.95f, 2.25f);

        EngineLoop.RunSeconds(1f);
        Assert.True(finished);
        Assert.Equal(Vector3.one, go.transform.localScale);
    }
}
