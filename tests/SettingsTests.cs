/*
 * Tests for the settings, menu, loading and intro screens, driven through the test engine by
 * adding each component to hand-built objects and stepping frames or simulated seconds. Most tests
 * follow the same order: set PlayerPrefs first, build the hierarchy the component looks up by
 * name, call Engine.Frame or Engine.Run, then check prefs, component state or the active scene.
 * The engine's scene list, prefs and screen size are shared within a test, so the order of those
 * steps matters.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using static Objects;

public class SettingsTests : EngineTest
{
    /// <summary>
    /// Registers the scenes that these screens load, with empty setups, so ActiveScene can report
    /// them by name.
    /// </summary>
    public SettingsTests()
    {
        foreach (string scene in new[] { "SceneSelection", "MainMenu", "Level3" }) Engine.RegisterScene(scene, () => { });
    }

    [Fact]
    public void VolumesReachTheMixer()
    {
        // The project's mixer asset (an untyped Resources.Load finds a placeholder only once it exists).
        AudioMixer mixer = Resources.Load<AudioMixer>("Audio/MasterMixer");
        // Prefs are written before the components exist, so their first frame reads these values
        // rather than the defaults.
        PlayerPrefs.SetFloat("MusicVolume", -10);
        PlayerPrefs.SetFloat("SoundEffectsVolume", -20);
        // SetVolumes is internal to the game's assembly.
        new GameObject("Volumes").AddComponent(typeof(StartMenu).Assembly.GetType("SetVolumes"));
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<StartMenu>();
        // The slider range of -80 to 0 brackets the values used below, so -5 is accepted as set
        // and not clamped.
        GameObject sliderObj = Child(canvas, "Sound effects");
        Slider slider = sliderObj.AddComponent<Slider>();
        slider.minValue = -80;
        slider.maxValue = 0;
        SoundEffectsVolume effects = sliderObj.AddComponent<SoundEffectsVolume>();
        // GetFloat returns false for a parameter the mixer does not expose, so the Assert.True
        // also proves the mixer has that parameter.
        float Mixer(string name) { Assert.True(mixer.GetFloat(name, out float value)); return value; }
        // On this first frame the saved prefs are copied into the mixer, which the two asserts
        // below check.
        Engine.Frame();
        Assert.Equal(-10, Mixer("MusicVolume"));
        Assert.Equal(-20, Mixer("SoundEffectsVolume"));

        // The value changes between OnBeginDrag and OnEndDrag, so the asserts show that ending the
        // drag saves -5 to the pref and to the mixer.
        effects.OnBeginDrag(null);
        slider.value = -5;
        effects.OnEndDrag(null);
        Assert.Equal(-5, PlayerPrefs.GetFloat("SoundEffectsVolume"));
        Assert.Equal(-5, Mixer("SoundEffectsVolume"));
    }

    // The level's cameras under the GUIOrienter, each with its left- and right-handed pieces.
    static GameObject Cameras()
    {
        // The camera and piece names must match the paths used by Shown and Transform.Find in the
        // test.
        GameObject root = new GameObject("Cameras");
        GameObject canvas = Child(Camera(root, "Main camera", "MainCamera"), "Canvas");
        GameObject menu = Camera(root, "Play menu camera", "MenuCamera");
        GameObject cylinder = Child(Camera(root, "Minimap camera", "Minimap"), "Minimap cylinder canvas");
        // Builds one piece of each pair for each side, so the test can check which side is shown.
        foreach (string side in new[] { "Left", "Right" })
        {
            Child(canvas, "Cylinder" + side);
            Child(menu, "Canvas" + side);
            Child(cylinder, "Image" + side);
        }
        Child(canvas, "Revival scroll message");
        root.AddComponent<GUIOrienter>();
        root.AddComponent<SetupCameras>();
        return root;
    }

    /// <summary>
    /// Adds a child under root with the given tag and a Camera component, whose rect the tests read
    /// back.
    /// </summary>
    static GameObject Camera(GameObject root, string name, string tag)
    {
        GameObject camera = Child(root, name);
        camera.tag = tag;
        camera.AddComponent<Camera>();
        return camera;
    }

    /// <summary>
    /// Reads the rect as x, y, width and height, each compared to 3 decimal places, so 0.2222
    /// matches 240/1080.
    /// </summary>
    static void AssertRect(Transform camera, params float[] expected)
    {
        Rect r = camera.GetComponent<Camera>().rect;
        float[] actual = { r.x, r.y, r.width, r.height };
        for (int i = 0; i < 4; i++) Assert.Equal(expected[i], actual[i], 3);
    }

    [Fact]
    public void CamerasAndPiecesFollowHandednessAndFitTheScreen()
    {
        Screen.SetResolution(1920, 1080, true);
        GameObject root = Cameras();
        Engine.Frame();
        // At 1920 x 1080 the main view is square on the right: 0.5625 * 1920 = 1080 pixels wide
        // and the full height. The 840 pixels left over give the minimap, 0.4375 * 1920 = 840 wide
        // by 0.7778 * 1080 = 840 high, and the menu, 840 x 240.
        AssertRect(root.transform.Find("Main camera"), 0.4375f, 0, 0.5625f, 1);
        AssertRect(root.transform.Find("Minimap camera"), 0, 0.2222f, 0.4375f, 0.7778f);
        AssertRect(root.transform.Find("Play menu camera"), 0, 0, 0.4375f, 0.2222f);
        // Right-handed by default: only the right piece of each pair is shown, and the revival
        // message starts hidden.
        Assert.True(Shown(root, "Main camera/Canvas/CylinderRight"));
        Assert.False(Shown(root, "Play menu camera/CanvasLeft"));
        Assert.False(Shown(root, "Main camera/Canvas/Revival scroll message"));

        // Left-handed on a wider screen: black bars of 0.1 on both sides.
        Engine.Reset();
        // Handedness is set before the new hierarchy is built, so its first frame lays it out
        // left-handed.
        PlayerPrefs.SetString("Handedness", "Left");
        Screen.SetResolution(2400, 1080, true);
        root = Cameras();
        Engine.Frame();
        // At 2400 wide, 1920 pixels are used and 240 pixels (0.1) are left on each side. The main
        // view, 0.45 * 2400 = 1080, moves to the left, and the minimap and menu move to the right
        // at 0.35 * 2400 = 840 wide.
        AssertRect(root.transform.Find("Main camera"), 0.1f, 0, 0.45f, 1);
        AssertRect(root.transform.Find("Minimap camera"), 0.55f, 0.2222f, 0.35f, 0.7778f);
        AssertRect(root.transform.Find("Play menu camera"), 0.55f, 0, 0.35f, 0.2222f);
        Assert.True(Shown(root, "Minimap camera/Minimap cylinder canvas/ImageLeft"));
        Assert.False(Shown(root, "Minimap camera/Minimap cylinder canvas/ImageRight"));
    }

    [Fact]
    public void SingleCameraAndCanvasFitATallScreen()
    {
        Screen.SetResolution(960, 1080, true);
        GameObject camera = new GameObject("Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<SetupSingleCamera>();
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<SetupCanvas>();
        // No frame runs before these asserts, so the camera and canvas are already set up once the
        // components are added. At 960 x 1080 the camera uses the full width and 0.5 * 1080 = 540
        // rows, centred by the 0.25 offset, giving 960 x 540.
        AssertRect(camera.transform, 0, 0.25f, 1, 0.5f);
        Assert.Equal(0.5f, canvas.GetComponent<Canvas>().scaleFactor);
    }

    static string Row(GameObject hearts, string row)
    {
        // Encodes each child's activeSelf in child order as "1" or "0", so "100" means only the
        // first child is active.
        return string.Concat(hearts.transform.Find(row).Cast<Transform>().Select(c => c.gameObject.activeSelf ? "1" : "0"));
    }

    [Fact]
    public void MainMenuHeartsShowSavedHealthAndShields()
    {
        // Health 3 with three slots reads as one full, one half and one empty heart. Shield 1
        // lights the third shielded slot.
        PlayerPrefs.SetInt("PlayerHealth", 3);
        PlayerPrefs.SetInt("Shield 1", 1);
        GameObject hearts = new GameObject("Hearts");
        string[] rows = { "FullHearts", "HalfHearts", "EmptyHearts", "ShieldedHearts" };
        foreach (string row in rows)
        {
            GameObject parent = Child(hearts, row);
            for (int i = 0; i < 3; i++) Child(parent, row + i);
        }
        hearts.AddComponent<PlayerHealthMainMenu>();
        Engine.Frame();
        Assert.Equal(new[] { "100", "010", "001", "001" }, rows.Select(r => Row(hearts, r)));

        // The second frame reads the prefs again: health 6 fills all three hearts, and Shield 3
        // lights the first shielded slot, giving "101".
        PlayerPrefs.SetInt("PlayerHealth", 6);
        PlayerPrefs.SetInt("Shield 3", 1);
        Engine.Frame();
        Assert.Equal(new[] { "111", "000", "000", "101" }, rows.Select(r => Row(hearts, r)));

        // A shield lost with the same health still shows.
        PlayerPrefs.SetInt("Shield 1", 0);
        Engine.Frame();
        Assert.Equal("100", Row(hearts, "ShieldedHearts"));
    }

    [Fact]
    public void StartScreensSetPrefsAndLoadTheNextScene()
    {
        // UpdateGender is moved into Gender and then cleared, alongside the Start and
        // phase1Duration prefs checked below.
        PlayerPrefs.SetString("UpdateGender", "Female");
        new GameObject("Primary").AddComponent<PrimaryScene>();
        Engine.Frame();
        Assert.Equal("SceneSelection", ActiveScene());
        Assert.Equal("Female", PlayerPrefs.GetString("Gender"));
        Assert.Equal("", PlayerPrefs.GetString("UpdateGender"));
        Assert.Equal(1, PlayerPrefs.GetInt("Start"));
        Assert.Equal(90, PlayerPrefs.GetInt("phase1Duration"));

        new GameObject("Choose").AddComponent<ChooseStartScene>();
        Engine.Frame();
        Assert.Equal("MainMenu", ActiveScene());
    }

    [Fact]
    public void EndScreensSetPrefsAndReturnToSceneSelection()
    {
        // The start scene is set so that the change to SceneSelection after Continue can be seen.
        Engine.StartScene("EndSequence");
        PlayerPrefs.SetFloat("StartMenuMusicTime", 12);
        new GameObject("Finished").AddComponent<FinishedGame>();
        Engine.Frame();
        Assert.Equal(1, PlayerPrefs.GetInt("FinishedCampaign"));
        // FinishedGame sets the campaign flag and resets the saved start-menu music time from 12
        // to 0.
        Assert.Equal(0, PlayerPrefs.GetFloat("StartMenuMusicTime"));
        new GameObject("Continue").AddComponent<EndSequenceContinue>().Continue();
        Engine.Frame();
        Assert.Equal("End", PlayerPrefs.GetString("Level"));
        Assert.Equal("SceneSelection", ActiveScene());

        Engine.StartScene("Demo");
        new GameObject("Demo end").AddComponent<DemoEnd>().End();
        Engine.Frame();
        Assert.Equal("End", PlayerPrefs.GetString("Demo"));
        Assert.Equal("SceneSelection", ActiveScene());
    }

    [Fact]
    public void LoadingLevelLightsWonLevelsAndLoadsAfterTheLamp()
    {
        // With CurrentLevel 3, the first two of the 30 Healed images are enabled and the rest are
        // disabled, as the Take(4) assert checks.
        PlayerPrefs.SetInt("CurrentLevel", 3);
        PlayerPrefs.SetString("Loading screen scene", "Level3");
        Engine.StartScene("Loading");
        GameObject screen = new GameObject("Loading", typeof(RectTransform));
        GameObject healed = Child(screen, "Healed", true);
        for (int i = 0; i < 30; i++) Child(healed, "Healed" + i, true).AddComponent<Image>();
        GameObject points = Child(screen, "Points", true);
        // Points sit at x = 0, 100, ..., 400. The lamp is expected near Point3 (x 300) for level 3
        // after moving for 1 second.
        for (int i = 0; i < 5; i++) Child(points, "Point" + i, true).transform.position = new Vector3(100 * i, 0, 0);
        GameObject lamp = Child(screen, "Lamp", true);
        LoadingLevel loading = screen.AddComponent<LoadingLevel>();
        loading.lampMoveTime = 1;
        loading.lampWaitTime = 1;
        Engine.Frame();
        Assert.Equal(new[] { true, true, false, false }, healed.GetComponentsInChildren<Image>().Take(4).Select(im => im.enabled));

        // After 1.5 s the lamp has arrived but its 1 s wait has not ended, so the scene is still
        // Loading. After 2.5 s in all, Level3, the scene named by the pref, is loaded.
        Engine.Run(1.5f);
        Assert.Equal("Loading", ActiveScene());
        Assert.InRange(lamp.transform.position.x, 299f, 304f);
        Engine.Run(1f);
        Assert.Equal("Level3", ActiveScene());
    }

    [Theory]
    [InlineData(typeof(LoadingEndless))]
    [InlineData(typeof(LoadingTutorial))]
    public void LoadingScreenWaitsItsMinimumTime(Type screen)
    {
        PlayerPrefs.SetString("Loading screen scene", "Level3");
        Engine.StartScene("Loading");
        new GameObject("Loading").AddComponent(screen);
        // Between 0.9 s and 1.1 s the screen moves from Loading to the pref's scene, which
        // brackets its minimum wait.
        Engine.Run(0.9f);
        Assert.Equal("Loading", ActiveScene());
        Engine.Run(0.2f);
        Assert.Equal("Level3", ActiveScene());
    }

    /// <summary>
    /// Builds the panels, the Black and White objects, and an AudioSource that the script finds.
    /// Every duration is set to 1 s, so the intro's timeline is short.
    /// </summary>
    static IntroOutroScript IntroOutro(string scene, bool isIntro)
    {
        Engine.StartScene(scene);
        foreach (string panel in new[] { "Panel1", "Panel2" }) new GameObject(panel).AddComponent<CanvasGroup>();
        new GameObject("Black");
        new GameObject("White").AddComponent<Image>();
        GameObject obj = new GameObject(scene);
        obj.AddComponent<AudioSource>();
        IntroOutroScript script = obj.AddComponent<IntroOutroScript>();
        script.IsIntro = isIntro;
        script.Panel1Duration = script.Panel2Duration = script.Panel2FadeoutDuration = script.EndDuration = 1;
        return script;
    }

    [Fact]
    public void IntroShowsItsPanelsAndOutroSkips()
    {
        IntroOutro("Intro", true);
        Engine.Frame();
        // For the intro, White is destroyed on the first frame. After 1.2 s, Panel1 has faded out,
        // Panel2 is fully shown and Black is gone.
        Assert.Null(GameObject.Find("White"));
        Engine.Run(1.2f);
        Assert.Equal(0f, GameObject.Find("Panel1").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(1f, GameObject.Find("Panel2").GetComponent<CanvasGroup>().alpha);
        Assert.Null(GameObject.Find("Black"));
        Engine.Run(5f);
        Assert.Equal(1, PlayerPrefs.GetInt("Intro"));
        Assert.Equal("SceneSelection", ActiveScene());

        IntroOutroScript outro = IntroOutro("Outro", false);
        Engine.Frame();
        // Skip ends the outro on the next frame, setting the Outro pref and loading SceneSelection
        // without waiting for the panels.
        outro.Skip();
        Engine.Frame();
        Assert.Equal(1, PlayerPrefs.GetInt("Outro"));
        Assert.Equal("SceneSelection", ActiveScene());
    }
}
