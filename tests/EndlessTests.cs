/*
 * Drives endless runs through the static Engine world. StartEndless builds the level and the UI
 * objects the endless components use, then each test steps time with Engine.Frame or Engine.Run
 * and asserts on PlayerPrefs, scene objects and UI text. The static drops field is set by
 * StartEndless and read by BoostDrop and Drops, so those helpers need StartEndless to have run
 * first in the same test. A second StartEndless call in one test is expected to bring back the run
 * saved by the first, so the prefs written during the first run carry over between the two calls.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The example level made endless as an endless scene holds it: MainScript.endless, no placed mobs, the
// Endless saver, the score and highscore screens (closed by EndlessScorePanel) and the blank screen.
public class EndlessTests : EngineTest
{
    /// <summary>
    /// Set by each StartEndless call and read by BoostDrop and Drops; before StartEndless runs in a
    /// test, it still holds an earlier instance or null.
    /// </summary>
    static SpawnDrops drops;

    /// <summary>
    /// Prefs are set before Level.Start so the level starts with 6 health. The placed mobs are
    /// removed after it, and endless, Endless and the UI are added before any frame runs, because
    /// the callers step the first frame themselves.
    /// </summary>
    static void StartEndless()
    {
        Level.Register();
        PlayerPrefs.SetInt("PlayerHealth", 6);
        PlayerPrefs.SetString("Gender", "Male");
        Level.Start();
        // DestroyImmediate removes the placed mobs at once, so GetAllMobs never sees them; the
        // restore test relies on this when it expects a single mob.
        foreach (string mob in new[] { "SocialAnxiety", "Depression", "Anger" }) Object.DestroyImmediate(GameObject.Find(mob));
        GameObject main = GameObject.Find("Main");
        main.GetComponent<MainScript>().endless = true;
        // A picked boost lasts 10 s; the restore test's count of 8 s left is built on this value.
        main.AddComponent<Endless>().expireDuration = 10;
        drops = Object.FindObjectOfType<SpawnDrops>();
        // With Anger's boost and consumable rates at zero, a killed Anger adds no such random
        // drops, so drop lists stay fixed.
        drops.AngerBoostDropRate = drops.AngerConsumableDropRate = 0;
        // The score and the two screens hang under Canvas because Text and Shown look them up by
        // path there; the Blank screen has no parent and is found with GameObject.Find.
        GameObject canvas = GameObject.Find("Main camera").transform.Find("Canvas").gameObject;
        UiText(canvas, "Score").AddComponent<EndlessScore>();
        // A second EndlessScore feeds the score screen's own text, separate from the live score at
        // the top.
        UiText(Ui(canvas, "Score screen"), "Score").AddComponent<EndlessScore>();
        GameObject highscore = Ui(canvas, "Highscore screen");
        UiText(highscore, "Best").AddComponent<EndlessHighscore>();
        // EndlessScorePanel sits on the highscore screen, where a test later finds it to call
        // CloseEndless.
        highscore.AddComponent<EndlessScorePanel>();
        Ui(null, "Blank screen");
    }

    static GameObject Ui(GameObject parent, string name)
    {
        // A RectTransform lets the object sit in a canvas; SetParent with false keeps its local
        // values instead of its world position.
        GameObject ui = new GameObject(name, typeof(RectTransform));
        if (parent != null) ui.transform.SetParent(parent.transform, false);
        return ui;
    }

    static GameObject UiText(GameObject parent, string name)
    {
        GameObject ui = Ui(parent, name);
        ui.AddComponent<Text>();
        return ui;
    }

    /// <summary>
    /// Transform.Find returns null for a missing path, so the call throws and the assertion also
    /// proves the object exists.
    /// </summary>
    static string Text(string path) { return GameObject.Find("Main camera").transform.Find("Canvas/" + path).GetComponent<Text>().text; }
    /// <summary>
    /// activeSelf reads the object's own flag, regardless of whether its parents are active.
    /// </summary>
    static bool Shown(string name) { return GameObject.Find("Main camera").transform.Find("Canvas/" + name).gameObject.activeSelf; }

    static GameObject Spawn(string kind, float x, float y)
    {
        return PathologicalGames.PoolManager.Pools["Main"].Spawn(kind, new Vector3(x, y, 0), Quaternion.identity).gameObject;
    }

    static GameObject BoostDrop(string boost, Vector3 at)
    {
        // Initialize names the boost, so a test decides which boost the drop carries instead of
        // leaving it to chance.
        GameObject drop = drops.InstantiateBoostDrop(at);
        drop.GetComponent<BoostDrop>().Initialize(boost);
        return drop;
    }

    /// <summary>
    /// Builds one comparable string from each drop's tag and position, such as "Boost(600.0, 600.0,
    /// 0.0)". The entries are sorted, so the order GetAllDrops returns does not matter.
    /// </summary>
    static string Drops() { return string.Join(" ", drops.GetAllDrops().Select(d => d.tag + d.transform.position).OrderBy(s => s)); }

    [Fact]
    public void RunIsSavedAndRestoredWithTheTimeLeftOnItsBoost()
    {
        StartEndless();
        Engine.Frame();
        Spawn("SocialAnxiety", 2700, 1620);
        GameObject depression = Spawn("Depression", 600, 2700);
        // Zeroing the Depression rates keeps its death from adding drops. Of the five drops
        // placed, the More ammo one at the player is picked up, which leaves the four counted
        // below.
        drops.DepressionHealthDropRate = drops.DepressionResourceDropRate = drops.DepressionBoostDropRate = drops.DepressionConsumableDropRate = 0;
        BoostDrop("Slower anger", new Vector3(600, 600, 0));
        drops.InstantiateFirestormDrop(new Vector3(900, 600, 0));
        drops.InstantiateStopwatchDrop(new Vector3(600, 900, 0));
        drops.InstantiateHealthDrop(new Vector3(900, 900, 0));
        BoostDrop("More ammo", Globals.GetPlayerObject().transform.position);
        Engine.Frame();
        // The restored mob must keep the health left after this hit, which the restore check
        // expects to be 1.
        GetAllMobs.Get().Single(m => m.tag == "SocialAnxiety").GetComponent<MobHealth>().Hit(1);
        Assert.Equal(1, PlayerPrefs.GetInt("More ammo"));
        Engine.Run(1.5f);
        // The corpse still exists at the save, but the restored world is expected to hold only the
        // SocialAnxiety, so dead mobs do not come back.
        depression.GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(0.5f); // the 61st frame saves, 8 s of the boost left, the depression's corpse still there
        string saved = Drops();
        Assert.Equal(4, drops.GetAllDrops().Count);

        // PlayerPrefs are not cleared here and Engine is not reset, so this start must rebuild the
        // mob, drops and boost from the saved run.
        StartEndless();
        Engine.Frame();
        Engine.Frame();
        GameObject mob = GetAllMobs.Get().Single();
        Assert.Equal("SocialAnxiety(2700.0, 1620.0, 0.0)1", mob.tag + mob.transform.position + mob.GetComponent<MobHealth>().GetHealth());
        Assert.Equal(saved, Drops());
        Assert.Equal("Slower anger", drops.GetAllDrops().Single(d => d.tag == "Boost").GetComponent<BoostDrop>().GetChosenBoost().InternalName);
        // 8 s were left at the save. After two frames and 7.5 s the boost still holds; 0.6 s more
        // passes the 8 s mark, which clears the boost and sets BoostIdx back to 0.
        Engine.Run(7.5f);
        Assert.Equal(1, PlayerPrefs.GetInt("More ammo"));
        Engine.Run(0.6f);
        Assert.Equal(0, PlayerPrefs.GetInt("More ammo"));
        Assert.Equal(0, PlayerPrefs.GetInt("BoostIdx"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NewBoostReplacesTheActiveOneWhoseDescriptionShowsUntilItExpires()
    {
        StartEndless();
        GameObject description = Ui(null, "BoostDescriptionEndless");
        UiText(description, "Text");
        EndlessBoostClicked icon = new GameObject("Boost icon").AddComponent<EndlessBoostClicked>();
        Engine.Frame();
        // The description stays hidden before any boost is held.
        Assert.False(description.activeSelf);
        Vector3 player = Globals.GetPlayerObject().transform.position;
        BoostDrop("Deflect", player);
        Engine.Run(1);
        // Picking Boom 1 s after Deflect clears Deflect's pref, so only one boost is active at a
        // time.
        BoostDrop("Boom", player);
        Engine.Frame();
        Assert.Equal(0, PlayerPrefs.GetInt("Deflect"));
        Assert.Equal(1, PlayerPrefs.GetInt("Boom"));

        // A null event is enough here. Each call toggles the description, showing the active
        // boost's DescriptionEndless text.
        icon.OnPointerDown(null);
        Assert.True(description.activeSelf);
        Assert.Equal(new Boosts().GetBoosts().Single(b => b.InternalName == "Boom").DescriptionEndless, description.GetComponentInChildren<Text>().text);
        icon.OnPointerDown(null);
        Assert.False(description.activeSelf);
        icon.OnPointerDown(null);
        // The description is opened again, then 10 s passes, past Boom's expireDuration. The
        // expiring boost is expected to hide the description, and a later tap no longer opens it.
        Engine.Run(10);
        Assert.Equal(0, PlayerPrefs.GetInt("Boom"));
        Assert.False(description.activeSelf);
        icon.OnPointerDown(null);
        Assert.False(description.activeSelf);
    }

    [Fact]
    public void KillsScoreAndANewBestShowsTheHighscoreScreenWhichClosesTheRun()
    {
        // Seeded before the start, so the live score reads 40 at once. The best is equal to it, so
        // a single kill makes a new best.
        PlayerPrefs.SetInt("CurrentScore", 40);
        PlayerPrefs.SetInt("BestScore", 40);
        StartEndless();
        Engine.Frame();
        Assert.Equal("SCORE: 40", Text("Score"));
        Assert.False(Shown("Highscore screen"));
        GameObject anger = Spawn("Anger", 2800, 2800);
        Engine.Frame();
        anger.GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(0.2f);
        // Killing one Anger adds 1 to the score (40 to 41).
        Assert.Equal("SCORE: 41", Text("Score"));

        // Hit(6) takes all 6 health that StartEndless gives; the 5 s that follows covers the death
        // before a screen is shown.
        Globals.GetPlayerObject().GetComponent<PlayerHealth>().Hit(6);
        Engine.Run(5);
        Assert.True(Shown("Highscore screen"));
        Assert.False(Shown("Score screen"));
        Assert.Equal("41", Text("Highscore screen/Best"));
        // A timeScale near zero means the run is paused behind the highscore screen.
        Assert.True(Time.timeScale < 0.01f);

        // CloseEndless shows the Blank screen and restores timeScale 1 at once. The scene switch,
        // with Level set to "Quit", comes only after the next frame.
        Object.FindObjectOfType<EndlessScorePanel>().CloseEndless();
        Assert.True(GameObject.Find("Blank screen") != null);
        Assert.Equal(1, Time.timeScale);
        Engine.Frame();
        Assert.Equal("Quit", PlayerPrefs.GetString("Level"));
        Assert.Equal("SceneSelection", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RunBelowTheBestShowsTheScoreScreenAndKeepsTheBest()
    {
        // 40 stays below the best of 100, so the plain score screen shows and BestScore is left
        // alone.
        PlayerPrefs.SetInt("CurrentScore", 40);
        PlayerPrefs.SetInt("BestScore", 100);
        StartEndless();
        Engine.Frame();
        Globals.GetPlayerObject().GetComponent<PlayerHealth>().Hit(6);
        Engine.Run(5);
        Assert.True(Shown("Score screen"));
        Assert.False(Shown("Highscore screen"));
        Assert.Equal("SCORE: 40", Text("Score screen/Score"));
        Assert.Equal(100, PlayerPrefs.GetInt("BestScore"));
    }

    [Fact]
    public void SavedOptionsShapeTheWaves()
    {
        // Order matters: Take(2) picks the phase-1 health bounds and Skip(6).Take(2) picks the two
        // wave delays.
        string[] names = { "minTotalHealthPhase1", "maxTotalHealthPhase1", "minTotalHealthPhase2", "maxTotalHealthPhase2",
            "minTotalHealthPhase3", "maxTotalHealthPhase3", "minDelayBetweenWaves", "maxDelayBetweenWaves", "phase1Duration", "phase2Duration" };
        // Every pref is seeded with 20 so EndlessOptions fills each field with it on the first
        // frame.
        foreach (string name in names) PlayerPrefs.SetInt(name, 20);
        GameObject options = new GameObject("Options");
        foreach (string name in names) Ui(options, name).AddComponent<InputField>();
        EndlessOptions endlessOptions = options.AddComponent<EndlessOptions>();
        Engine.Frame();
        Assert.Equal("20", options.transform.Find("maxDelayBetweenWaves").GetComponent<InputField>().text);
        // Phase 1 min and max health become 4, and the delays become 1, so the first wave is due
        // after 1 s with a total health of exactly 4.
        foreach (string name in names.Take(2)) options.transform.Find(name).GetComponent<InputField>().text = "4";
        foreach (string name in names.Skip(6).Take(2)) options.transform.Find(name).GetComponent<InputField>().text = "1";
        endlessOptions.SaveOptions();
        Assert.Equal(4, PlayerPrefs.GetInt("minTotalHealthPhase1"));
        Assert.Equal(1, PlayerPrefs.GetInt("maxDelayBetweenWaves"));

        StartEndless();
        GameObject waves = new GameObject("MobWaves");
        foreach (Vector3 at in new[] { new Vector3(300, 300, 0), new Vector3(300, 2900, 0), new Vector3(2900, 300, 0) })
            Ui(waves, "Spawn").transform.position = at;
        waves.AddComponent<MobWaves>();
        Engine.Frame();
        // No spawner exists after the first frame, before the 1 s delay has passed.
        Assert.Empty(Object.FindObjectsOfType<MobSpawner>());
        Engine.Run(1.1f); // the first wave, 1 s in: mobs of 4 health in all (Social Anxiety 3, Depression 2, Anger 1)
        MobSpawner[] spawners = Object.FindObjectsOfType<MobSpawner>();
        Assert.NotEmpty(spawners);
        // Mob health is weighted as in the comment above, with Paranoia and Terror at 9. A total
        // of 4 therefore leaves no room for either of those.
        Assert.Equal(4, spawners.Sum(s => 3 * s.NrSocialAnxieties + 2 * s.NrDepressions + s.NrAngers + 9 * (s.NrParanoias + s.NrTerrors)));
    }

    [Fact]
    public void ExpiredBoostDropLeavesTheBoostListEvenWhilePaused()
    {
        // Three boosts fill slots Boost1 to Boost3, and BoostIdx holds the count of filled slots.
        string[] boosts = { "Boom", "Deflect", "Calm" };
        for (int i = 0; i < 3; i++)
        {
            PlayerPrefs.SetString("Boost" + (i + 1), boosts[i]);
            PlayerPrefs.SetInt(boosts[i], 1);
        }
        PlayerPrefs.SetInt("BoostIdx", 3);
        BoostDropExpiration expiration = new GameObject("Boost").AddComponent<BoostDropExpiration>();
        expiration.SetBoostName("Deflect");
        // At this scale, 30 s of Engine.Run is well under a second of game time. The expiry at
        // about 30 s is therefore expected to count run time, not scaled time.
        Time.timeScale = 0.0001f;
        Engine.Run(29.9f);
        Assert.Equal(1, PlayerPrefs.GetInt("Deflect"));
        Engine.Run(0.2f);
        Assert.Equal(0, PlayerPrefs.GetInt("Deflect"));
        // Deflect leaves the middle slot, Calm moves down into it, and the last slot is blanked as
        // BoostIdx drops from 3 to 2.
        Assert.Equal(new[] { "Boom", "Calm", "" }, new[] { 1, 2, 3 }.Select(i => PlayerPrefs.GetString("Boost" + i)));
        Assert.Equal(2, PlayerPrefs.GetInt("BoostIdx"));
        // The Unity == operator reports a destroyed object as null, so this checks that the
        // expiring object destroyed itself.
        Assert.True(expiration == null);
    }
}
