/*
 * Checks the debug helpers on their own: an FPS label and recorder, a screen-sleep setter, the
 * shop's cheat keys and the numbered event lines written to the console, each by stepping the
 * engine and reading what the helper shows or stores.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static Objects;

public class DebugTests : EngineTest
{
    [Fact]
    public void FpsDisplayShowsSmallestAndCurrentAverageAfterWarmUp()
    {
        new GameObject("FPS").AddComponent<FPSDisplay>();
        // At 32 frames per second, 99 frames still read 0 0; the hundredth frame gives 32 for both
        // numbers.
        for (int i = 0; i < 99; i++) Engine.Frame(1f / 32);
        Assert.Equal("0 0", GUI.lastLabelText);
        Engine.Frame(1f / 32);
        Assert.Equal("32 32", GUI.lastLabelText);
        // Thirty frames at 16 per second lower the smallest to 16; thirty more at 32 bring the
        // average back to 32.
        for (int i = 0; i < 30; i++) Engine.Frame(1f / 16);
        for (int i = 0; i < 30; i++) Engine.Frame(1f / 32);
        Assert.Equal("16 32", GUI.lastLabelText);
    }

    [Fact]
    public void FpsRecorderKeepsSlowFramesUntilRead()
    {
        FPSRecorder recorder = new GameObject("FPS").AddComponent<FPSRecorder>();
        foreach (float frame in new[] { 1f / 64, 1f / 32, 1f / 64, 1f / 16 }) Engine.Frame(frame);
        var recorded = recorder.GetRecordedFPS();
        // Of frames at 64, 32, 64 and 16 per second, only the second and fourth are kept, and
        // reading them clears the list.
        Assert.Equal(new[] { "2:32", "4:16" }, recorded.ConvertAll(f => f.FrameIdx + ":" + f.FPS));
        Assert.Empty(recorder.GetRecordedFPS());
    }

    [Fact]
    public void NeverSleepKeepsTheScreenOn()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        new GameObject("NeverSleep").AddComponent<NeverSleep>();
        Engine.Frame();
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
    }

    [Fact]
    public void ShopCheatKeysChangeResourcesAndForgetUpgrades()
    {
        PlayerPrefs.SetInt("Bought Reinforced glass 1", 1);
        PlayerPrefs.SetString("Equipped consumable", "Firestorm");
        PlayerPrefs.SetInt("Resources", 1000);
        GameObject canvas = Shop();
        Engine.Frame();
        Assert.Equal("200", Text(canvas, "Shop/Reinforced glass/Price"));
        // A takes 100. S and D, pressed together, leave 1000 and forget the bought upgrade, so its
        // price drops from 200 to 100, while the equipped consumable stays.
        Engine.Press(KeyCode.A);
        Engine.Frame();
        Assert.Equal("900", Text(canvas, "Resources"));
        Engine.Press(KeyCode.S);
        Engine.Press(KeyCode.D);
        Engine.Frame();
        Assert.Equal("1000", Text(canvas, "Resources"));
        Assert.Equal(0, PlayerPrefs.GetInt("Bought Reinforced glass 1"));
        Assert.Equal("100", Text(canvas, "Shop/Reinforced glass/Price"));
        Assert.Equal("Firestorm", PlayerPrefs.GetString("Equipped consumable"));
    }

    [Fact]
    public void EveryRecordedEventIsOneNumberedLine()
    {
        Engine.StartScene("Shop");
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Record.Event("shop", "buy", "attempt", "Stopwatch");
            Record.Event("show menu");
        }
        finally { Console.SetOut(console); }
        // A line holds the running number, the scene and six event fields, with missing fields
        // left empty; the first number is read from the output, and the second must follow it.
        string[] lines = output.ToString().TrimEnd().Split('\n');
        Assert.Equal(2, lines.Length);
        int first = int.Parse(lines[0].Split(';')[0]);
        Assert.Equal(first + ";Shop;shop;buy;attempt;Stopwatch;;", lines[0].TrimEnd('\r'));
        Assert.Equal(first + 1 + ";Shop;show menu;;;;;", lines[1].TrimEnd('\r'));
    }
}
