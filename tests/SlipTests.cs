using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Slips of the first commit that must stay mended (the others are in LevelTests J16 and MobTests' Anger tests).
public class SlipTests : EngineTest
{
    [Fact]
    public void TextFadesOutOverItsOwnFadeOutDuration()
    {
        GameObject title = new GameObject("Title", typeof(RectTransform));
        Text text = title.AddComponent<Text>();
        text.color = Color.white;
        TextAppear appear = title.AddComponent<TextAppear>();
        appear.FadeInDuration = 0.5f;
        appear.TimeUntilFadeOut = 0.5f;
        appear.FadeOutDuration = 2;
        // Shown from 0.5 s, fading out from 1 s: half way at 2 s, gone at 3 s.
        Engine.Run(2);
        Assert.InRange(text.color.a, 0.4f, 0.6f);
        Engine.Run(1.2f);
        Assert.Equal(0, text.color.a);
    }
}
