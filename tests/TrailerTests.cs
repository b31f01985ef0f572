/*
 * Tests for the trailer autopilots on the example level. Each test removes some mobs, adds the
 * masks, mobs, prefabs or cameras a trailer scene holds, runs simulated seconds and checks mob
 * deaths, mask alphas, pointer placement or camera rects. Mask and Alpha work as a pair: the
 * trailer shows the disabled sprite renderers and fades them, and Alpha reads the result back.
 * AllMobsDead is the shared end condition.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The trailer autopilots on the example level, with the masks, mobs and pointers a trailer scene holds.
public class TrailerTests : EngineTest
{
    /// <summary>
    /// Health and gender prefs are set between registering and starting the level. Each name passed
    /// in is found and destroyed at once, so later frames never see that mob.
    /// </summary>
    static Player StartLevel(params string[] removedMobs)
    {
        Level.Register();
        PlayerPrefs.SetInt("PlayerHealth", 6);
        PlayerPrefs.SetString("Gender", "Male");
        Level.Start();
        foreach (string mob in removedMobs) Object.DestroyImmediate(GameObject.Find(mob));
        return GameObject.Find("Player").GetComponent<Player>();
    }

    /// <summary>
    /// Each mask has two children, each with a SpriteRenderer that starts disabled and an Image,
    /// which the trailers fade.
    /// </summary>
    static GameObject Mask(string name)
    {
        GameObject mask = new GameObject(name);
        for (int i = 0; i < 2; i++)
        {
            GameObject part = new GameObject(name + i);
            part.transform.SetParent(mask.transform, false);
            part.AddComponent<SpriteRenderer>().enabled = false;
            part.AddComponent<Image>();
        }
        return mask;
    }

    /// <summary>
    /// Returns the highest alpha among enabled renderers, or -1 when both are still disabled. A
    /// value of 1 therefore shows the trailer has enabled the mask at full opacity.
    /// </summary>
    static float Alpha(GameObject mask) { return mask.GetComponentsInChildren<SpriteRenderer>().Max(r => r.enabled ? r.color.a : -1); }

    static GameObject Depression1(float x, float y)
    {
        GameObject prefab = PathologicalGames.PoolManager.Pools["Main"].prefabPools["Depression"].prefab.gameObject;
        // The clone is renamed so it matches the "Depression1" expected in the sorted mob names.
        GameObject mob = (GameObject)Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity);
        mob.name = "Depression1";
        return mob;
    }

    /// <summary>
    /// All over an empty sequence returns true, so this also holds when no MobExpiration exists.
    /// </summary>
    static bool AllMobsDead() { return Object.FindObjectsOfType<MobExpiration>().All(m => !m.GetComponent<MobHealth>().alive); }

    [Fact]
    public void AutopilotCollectsAmmoAndKillsEveryMobByItself()
    {
        Player player = StartLevel("Anger"); // an anger's frenzy may empty the lamp that the autopilot attacks with
        new GameObject("Trailer").AddComponent<Trailer2c>();
        Engine.Frame();
        // The player starts with no ammo, so every kill needs ammo the autopilot picks up on the
        // map.
        Assert.Equal(0, player.GetAmmo());
        Engine.Run(15);
        // Anger is removed, so the two remaining mobs are SocialAnxiety and Depression.
        Assert.Equal(2, Object.FindObjectsOfType<MobExpiration>().Length);
        Assert.True(AllMobsDead()); // 3 health in all, from ammo picked up on the map
        Vector3 at = player.transform.position; // the attack spot in the region of the last mob, the depression
        Assert.True(at.x > 1080 && at.x < 2160 && at.y > 2160, at.ToString());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AutopilotWaitsWhileNoMobLeavesItAFreeSpot()
    {
        StartLevel("Depression", "Anger");
        BoxCollider2D clickArea = GameObject.Find("SocialAnxiety").transform.Find("ClickArea").GetComponent<BoxCollider2D>();
        Vector2 size = clickArea.size;
        // With the enlarged area, no spot is free for 10 s: the autopilot must wait without
        // throwing or killing every mob. Once the size is restored, it finishes within the next 10
        // s.
        clickArea.size = new Vector2(7000, 7000); // over every spot of the map
        new GameObject("Trailer").AddComponent<Trailer2c>();
        Engine.Frame();
        Engine.Run(10);
        Assert.Empty(Engine.Exceptions);
        Assert.False(AllMobsDead());
        clickArea.size = size;
        Engine.Run(10);
        Assert.True(AllMobsDead());
    }

    [Fact]
    public void FirstTrailerRevealsTheMapGoalByGoalThenStartsTheSpawners()
    {
        Player player = StartLevel("SocialAnxiety", "Depression", "Anger");
        player.transform.position = new Vector3(546, 1877, 0);
        GameObject[] masks = { Mask("Mask0"), Mask("Mask1"), Mask("Mask2") };
        Depression1(1700, 1900);
        SpawnItems ammo = Object.FindObjectOfType<SpawnItems>();
        // Item spawning is turned off, so only the ammo placed here exists until the trailer turns
        // spawning back on.
        ammo.active = false;
        Object.Instantiate(Resources.Load("Prefabs/Miscellaneous/Ammo"), new Vector3(2000, 1500, 0), Quaternion.identity);
        GameObject spawner = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Mobs/MobSpawner"), new Vector3(600, 600, 0), Quaternion.identity);
        spawner.GetComponent<MobSpawner>().NrAngers = 1;
        // The spawner starts stopped with a single anger. It is expected to be destroyed, leaving
        // only its dead "Anger(Clone)" among the mobs.
        spawner.GetComponent<MobSpawner>().stopped = true;
        new GameObject("Trailer").AddComponent<Trailer>();
        Engine.Frame();
        Assert.Equal(new[] { 1f, 1f, 1f }, masks.Select(Alpha));

        Engine.Run(13); // mask 0 fades at once, mask 2 after the four teleports
        Assert.True(Alpha(masks[0]) < 0.05f && Alpha(masks[2]) < 0.05f);
        Assert.Equal(1f, Alpha(masks[1]));
        Assert.False(ammo.active);

        Engine.Run(28); // Depression1 dies on the ammo lying there: mask 1 fades, ammo spawns, the spawner's anger dies too
        Assert.True(Alpha(masks[1]) < 0.05f);
        Assert.True(ammo.active);
        Assert.True(spawner == null);
        Assert.Equal(new[] { "Anger(Clone)", "Depression1" }, Object.FindObjectsOfType<MobExpiration>().Select(m => m.name).OrderBy(n => n));
        Assert.True(AllMobsDead());
    }

    [Fact]
    public void SecondTrailerPointsAtEachTapAndUncoversTheMainView()
    {
        Player player = StartLevel("Depression", "Anger");
        player.transform.position = new Vector3(546, 1877, 0);
        GameObject intro = new GameObject("IntroCanvas", typeof(RectTransform));
        ((RectTransform)intro.transform).sizeDelta = new Vector2(1600, 1000);
        intro.AddComponent<Canvas>();
        foreach (string thumb in new[] { "ThumbRight", "ThumbLeft" })
        {
            // The thumb prefabs get a RectTransform and are registered under the resource path, so
            // the trailer can load them and place them in the canvas.
            GameObject prefab = Engine.Prefab(thumb);
            prefab.AddComponent<RectTransform>();
            Engine.AddResource("Prefabs/Miscellaneous/" + thumb, prefab);
        }
        GameObject cover = Mask("MaskMainCamera");
        Mask("Mask1");
        Mask("Mask2");
        Depression1(1700, 1500);
        new GameObject("Trailer").AddComponent<Trailer2>();
        Engine.Frame();
        Engine.Run(9);
        Assert.All(cover.GetComponentsInChildren<Image>(), i => Assert.True(i.color.a < 0.01f));
        RectTransform[] thumbs = intro.GetComponentsInChildren<RectTransform>().Where(t => t.name == "ThumbRight(Clone)").ToArray();
        Assert.Equal(4, thumbs.Length);
        // The fourth ThumbRight clone sits at the main camera's screen point for the tap at (866,
        // 1603), and the player has moved to that tap.
        Vector3 tap = GameObject.Find("Main camera").GetComponent<Camera>().WorldToScreenPoint(new Vector3(866, 1603, 0));
        Assert.Equal(new Vector2(tap.x, tap.y), thumbs[3].anchoredPosition);
        Assert.Equal(new Vector3(866, 1603, 0), player.transform.position);

        Engine.Run(20);
        Assert.Single(intro.GetComponentsInChildren<RectTransform>(), t => t.name == "ThumbLeft(Clone)");
        Assert.True(AllMobsDead());
    }

    /// <summary>
    /// Formats the rect to at most 4 decimals, so a computed value such as 0.46875 compares as
    /// "0.4688".
    /// </summary>
    static string Rect(string camera) { Rect r = GameObject.FindGameObjectWithTag(camera).GetComponent<Camera>().rect; return $"{r.x:0.####} {r.y:0.####} {r.width:0.####} {r.height:0.####}"; }

    [Fact]
    public void TrailerCamerasFitThe16By9PictureAndFollowItsScale()
    {
        StartLevel();
        GameObject menu = new GameObject("Menu camera");
        menu.tag = "MenuCamera";
        menu.AddComponent<Camera>();
        GameObject image = new GameObject("TrailerImage");
        image.transform.localScale = new Vector3(1.81f, 1.81f, 1);
        // No frame runs before these asserts, so the rects are already set once the component is
        // added. At scale 1.81 the picture is 1600 x 900 with 50 pixels (0.05) above and below.
        // The square main view is 900 pixels (0.5625 x 0.9), the minimap is 700 x 700 and the menu
        // is 700 x 200.
        GameObject.Find("Main").AddComponent<SetupCamerasTrailer>();
        // 1600 x 1000 holds a 1600 x 900 picture: minimap over the menus on the left, main view on the right.
        Assert.Equal("0.4375 0.05 0.5625 0.9", Rect("MainCamera"));
        Assert.Equal("0 0.25 0.4375 0.7", Rect("Minimap"));
        Assert.Equal("0 0.05 0.4375 0.2", Rect("MenuCamera"));

        // Halving the scale gives an 800 x 450 picture centred at an offset of (400, 275). The
        // main view starts at 400 + 0.4375 * 800 = 750, which is 0.4688, and is 450 / 1600 =
        // 0.2813 wide.
        image.transform.localScale = new Vector3(0.905f, 0.905f, 1);
        Engine.Frame();
        Assert.Equal("0.4688 0.275 0.2813 0.45", Rect("MainCamera"));

        PlayerPrefs.SetString("Handedness", "Left");
        image.transform.localScale = new Vector3(1.81f, 1.81f, 1);
        // A second setup reads the Left handedness pref when it is added, swapping sides: the main
        // view on the left, and the minimap and menu from x 0.5625.
        new GameObject("Setup").AddComponent<SetupCamerasTrailer>();
        Assert.Equal("0 0.05 0.5625 0.9", Rect("MainCamera"));
        Assert.Equal("0.5625 0.25 0.4375 0.7", Rect("Minimap"));
        Assert.Equal("0.5625 0.05 0.4375 0.2", Rect("MenuCamera"));
    }
}
