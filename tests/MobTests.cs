/*
 * Runs the level through the test engine and checks how its mobs, the Terror hive mind, the
 * Rejection boss and the mob waves behave. Each test starts with StartLevel, which writes the
 * player's starting values to PlayerPrefs and starts the level. It then spawns mobs from the
 * "Main" pool or builds scene objects, and moves time on with Engine.Run or Engine.Frame. Scene
 * builders such as TerrorScene, RejectionLevel and Waves must be passed through StartLevel's
 * addToScene callback so they exist before the first frame. Stopwatch calls
 * Globals.ExecuteStopwatch, and several tests check that it holds mobs, attacks, waves and
 * spawners for about five seconds.
 */
using System.Linq;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The mobs of the example's level (pool "Main"), the Terror hive mind, the Rejection boss and the waves.
public class MobTests : EngineTest
{
    // The example's level (no ammo pick-ups), player at (1800, 1800) in region (1, 1); addToScene adds to the scene.
    static Player StartLevel(int ammo = 3, System.Action addToScene = null)
    {
        Level.Register();
        // Health() reads the same "PlayerHealth" key, so tests see damage as a drop from the 6
        // written here.
        PlayerPrefs.SetInt("PlayerHealth", 6);
        PlayerPrefs.SetInt("PlayerAmmo", ammo);
        PlayerPrefs.SetString("Gender", "Male");
        Level.Start();
        // Switched off once the level is running, so no picked-up item changes health or ammo
        // during a test.
        Object.FindObjectOfType<SpawnItems>().active = false;
        // Runs after Level.Start, so objects it creates are in place before the first
        // Engine.Frame.
        if (addToScene != null) addToScene();
        Engine.Frame();
        // The player is looked up only after that first frame.
        return Globals.GetPlayerObject().GetComponent<Player>();
    }

    static Transform Spawn(string kind, float x, float y) { return PoolManager.Pools["Main"].Spawn(kind, new Vector3(x, y, 0), Quaternion.identity); }
    /// <summary>
    /// Gathers the instances currently out of each named pool, in the order the kinds are given; an
    /// empty array means none of those kinds is spawned.
    /// </summary>
    static Transform[] Spawned(params string[] kinds) { return kinds.SelectMany(k => PoolManager.Pools["Main"].prefabPools[k].spawned).ToArray(); }
    /// <summary>
    /// Converts the world point through the main camera and runs one frame, so the tap is handled
    /// before the caller asserts.
    /// </summary>
    static void Tap(Vector3 world) { Engine.Tap(Camera.main.WorldToScreenPoint(world)); Engine.Frame(); }
    static void Stopwatch() { Object.FindObjectOfType<Globals>().ExecuteStopwatch(); }
    static bool Alive(Component mob) { return mob.GetComponent<MobHealth>().alive; }
    static bool Alive(GameObject mob) { return mob.GetComponent<MobHealth>().alive; }
    static int Health() { return PlayerPrefs.GetInt("PlayerHealth"); }

    // The text of the last message of that kind over the main view (TapMessage, ResourceChange, ScoreChange).
    static string Shown(string prefab)
    {
        // Only active Text children are searched, and the match is on the parent's name prefix, so
        // copies with suffixed names still count; the last one in hierarchy order wins, and null
        // means none is shown.
        Text text = Camera.main.GetComponentsInChildren<Text>().LastOrDefault(t => t.transform.parent.name.StartsWith(prefab));
        return text == null ? null : text.text;
    }

    [Fact]
    public void DepressionAttachesHurtsAndBlocksTheLampUntilTheTeleport()
    {
        Player player = StartLevel();
        Transform depression = Spawn("Depression", 1500, 1800);
        // The depression starts 300 units left of the player; after 3.5 s it has reached him and
        // his health has fallen from 6 to 4.
        Engine.Run(3.5f);
        Assert.Equal(4, Health());
        // While it is attached, a lamp tap on it spends no ammo and does not kill it.
        Tap(depression.position);
        Assert.Equal(3, player.GetAmmo());
        Assert.True(Alive(depression));
        // Tapping open ground moves the player there, which is the teleport this test relies on.
        Tap(new Vector3(2000, 1250, 0));
        Assert.Equal(new Vector3(2000, 1250, 0), player.transform.position);
        // After the teleport, one tap spends one ammo (3 to 2) and kills it.
        Tap(depression.position);
        Assert.Equal(2, player.GetAmmo());
        Assert.False(Alive(depression));
        // 3.5 s after death, its MobExpiration reports expired.
        Engine.Run(3.5f);
        Assert.True(depression.GetComponent<MobExpiration>().Expired());
    }

    [Fact]
    public void StopwatchHoldsDepressionAndAngerForFiveSeconds()
    {
        // No ammo, so taps cannot disturb the mobs while their positions are compared.
        StartLevel(ammo: 0);
        Transform[] mobs = { Spawn("Depression", 1500, 1800), Spawn("Anger", 2100, 1500) };
        Engine.Run(1);
        // The stopwatch is used 1 s in and positions are recorded 0.1 s later; 4.8 s after it
        // nothing has moved, and by 5.8 s both mobs have.
        Stopwatch();
        Engine.Run(0.1f);
        Vector3[] frozen = mobs.Select(m => m.position).ToArray();
        Engine.Run(4.7f);
        Assert.Equal(frozen, mobs.Select(m => m.position));
        Engine.Run(1);
        Assert.All(mobs.Zip(frozen), m => Assert.NotEqual(m.Second, m.First.position));
        Engine.Run(3);
        // Once released, they reach the player and hurt him.
        Assert.True(Health() < 6);
    }

    [Fact]
    public void AngerTakesResourcesAndFiresTheLampInAFrenzy()
    {
        PlayerPrefs.SetInt("Resources", 20);
        Player player = StartLevel();
        Spawn("Anger", 1500, 1800);
        // Steps at most 150 frames (5 s at 30 frames a second) until the first theft, which takes
        // 5 of the 20 resources.
        for (int i = 0; i < 150 && PlayerPrefs.GetInt("Resources") == 20; i++) Engine.Frame();
        Assert.Equal(15, PlayerPrefs.GetInt("Resources"));
        // Within the next second the frenzy has spent all 3 lamp charges, while health stays at 6.
        Engine.Run(1);
        Assert.Equal(0, player.GetAmmo());
        Assert.Equal(6, Health());
    }

    [Fact]
    public void AngerTakesNoMoreThanThereIsTakesScoreInEndlessAndNothingWhenCalm()
    {
        PlayerPrefs.SetInt("Resources", 3);
        Player player = StartLevel(ammo: 0);
        // Only 3 resources are left, so an attack of 5 takes 3 and shows "-3" rather than going
        // below zero.
        player.AngerAttack(5);
        Assert.Equal(0, PlayerPrefs.GetInt("Resources"));
        Assert.Equal("-3", Shown("ResourceChange"));
        PlayerPrefs.SetInt("Resources", 10);
        // With "Calm" set, the same attack takes nothing and resources stay at 10.
        PlayerPrefs.SetInt("Calm", 1);
        Engine.Run(1.1f); // past the invulnerability after the hit
        player.AngerAttack(5);
        Assert.Equal(10, PlayerPrefs.GetInt("Resources"));
        PlayerPrefs.SetInt("Calm", 0);
        // In endless mode the attack takes score instead: the 1 point there (shown as "-1"),
        // leaving resources untouched.
        PlayerPrefs.SetInt("CurrentScore", 1);
        Object.FindObjectOfType<MainScript>().endless = true;
        Engine.Run(1.1f);
        player.AngerAttack(5);
        Assert.Equal(0, PlayerPrefs.GetInt("CurrentScore"));
        Assert.Equal("-1", Shown("ScoreChange"));
        Assert.Equal(10, PlayerPrefs.GetInt("Resources"));
    }

    static void AssertFictionalOfEachKind()
    {
        // The sorted tags must be exactly these three, so one of each kind and no more; Single
        // also throws on a duplicate.
        Transform[] fictional = Spawned("Depression", "SocialAnxiety", "Anger");
        Assert.Equal(new[] { "Anger", "Depression", "SocialAnxiety" }, fictional.Select(m => m.tag).OrderBy(t => t));
        Assert.True(fictional.Single(m => m.tag == "Depression").GetComponent<DepressionAI>().IsFictional());
        Assert.True(fictional.Single(m => m.tag == "SocialAnxiety").GetComponent<SocialAnxietyAI>().IsFictional());
        Assert.True(fictional.Single(m => m.tag == "Anger").GetComponent<AngerAI>().IsFictional());
    }

    [Fact]
    public void ParanoiaWhispersFictionalMobsThatVanishWhenItDies()
    {
        StartLevel();
        Transform paranoia = Spawn("Paranoia", 600, 600);
        // Nothing is whispered in the first 2.5 s, but by 3.5 s one of each kind is out.
        Engine.Run(2.5f);
        Assert.Empty(Spawned("Depression", "SocialAnxiety", "Anger"));
        Engine.Run(1);
        AssertFictionalOfEachKind();
        // Killing the paranoia clears its fictional mobs from the pools within 1.5 s.
        paranoia.GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(1.5f);
        Assert.Empty(Spawned("Depression", "SocialAnxiety", "Anger"));
    }

    [Fact]
    public void ParanoiaWhisperEndsOnTimeAndComesBack()
    {
        StartLevel();
        Spawn("Paranoia", 600, 600);
        // The whisper is up at 4 s, has ended by 10 s and has come back by 17 s.
        Engine.Run(4);
        AssertFictionalOfEachKind();
        Engine.Run(6);
        Assert.Empty(Spawned("Depression", "SocialAnxiety", "Anger"));
        Engine.Run(7);
        AssertFictionalOfEachKind();
    }

    [Fact]
    public void FictionalSocialAnxietyAppearsForItsTimeBeforeItShoots()
    {
        StartLevel();
        Engine.Run(3.5f);
        Transform mob = Spawn("SocialAnxiety", 2000, 1400); // as the Paranoia spawns it, in the player's region
        mob.GetComponent<SocialAnxietyAI>().MakeFictional();
        // Shortens its appearing time to 3 s before the frame loop below.
        mob.GetComponent<SocialAnxietyAI>().appearanceTime = 3;
        int frames = 0;
        // Counts frames until any Projectile exists, giving up at 180; at 30 frames a second, 90
        // frames is the 3 s of appearing.
        for (; frames < 180 && !Object.FindObjectsOfType<Projectile>().Any(); frames++) Engine.Frame();
        Assert.InRange(frames, 90, 179); // its first shot comes after the 3 s of appearing
    }

    // The hive mind (internal, as in the game) with its Inspector values, and the fog it turns on.
    static MeshRenderer TerrorScene()
    {
        MeshRenderer fog = new GameObject("Fog of war").AddComponent<MeshRenderer>();
        // The fog starts off, so any later enabled state comes from the hive mind.
        fog.enabled = false;
        // The hive mind's type is internal, so it is looked up by name in TerrorAI's assembly and
        // its public fields are set by reflection: 2 s between attacks, 1 s active.
        Component hive = new GameObject("Terror").AddComponent(typeof(TerrorAI).Assembly.GetType("TerrorHiveMind"));
        hive.GetType().GetField("timeBetweenTerrorAttacks").SetValue(hive, 2f);
        hive.GetType().GetField("activeTimeForTerrorAttack").SetValue(hive, 1f);
        return fog;
    }

    [Fact]
    public void TerrorsBringTheFogInTurnsUntilTheyDie()
    {
        MeshRenderer fog = null;
        StartLevel(addToScene: () => fog = TerrorScene());
        Transform terror = Spawn("Terror", 1500, 1900);
        Engine.Run(0.5f);
        // Five samples 1 s apart, at 1.5 s to 5.5 s: the fog is on at 2.5 s and again at 5.5 s,
        // off in between, which fits 1 s attacks 2 s apart.
        bool[] fogged = Enumerable.Range(0, 5).Select(i => { Engine.Run(1); return fog.enabled; }).ToArray();
        Assert.Equal(new[] { false, true, false, false, true }, fogged);
        // Two lamp taps are needed to kill the terror.
        Tap(terror.position);
        Tap(terror.position);
        Assert.False(Alive(terror));
        Engine.Run(0.1f);
        // Its death turns the fog off within 0.1 s, and it stays off through the next 6 s of
        // half-second samples.
        Assert.False(fog.enabled);
        Assert.DoesNotContain(true, Enumerable.Range(0, 12).Select(i => { Engine.Run(0.5f); return fog.enabled; }).ToArray());
    }

    [Fact]
    public void StopwatchPostponesTheTerror()
    {
        MeshRenderer fog = null;
        StartLevel(addToScene: () => fog = TerrorScene());
        Spawn("Terror", 600, 600);
        Engine.Run(1);
        // With the stopwatch used at 1 s, the fog is still off at 2.5 s and 6.5 s and comes on
        // only by 7.5 s.
        Stopwatch();
        Engine.Run(1.5f);
        Assert.False(fog.enabled);
        Engine.Run(4);
        Assert.False(fog.enabled);
        Engine.Run(1);
        Assert.True(fog.enabled);
    }

    static GameObject Part(GameObject parent, string name, int layer = 0)
    {
        GameObject child = new GameObject(name);
        // worldPositionStays false keeps the child at its parent's origin.
        child.transform.SetParent(parent.transform, false);
        child.layer = layer;
        return child;
    }

    // A mob of the scene made as the example's mobs are: ClickArea for taps, HitArea (layer 25) for beams and regions.
    static GameObject SceneMob(string tag, float x, float y, float size, int health)
    {
        GameObject mob = new GameObject(tag);
        mob.tag = tag;
        mob.transform.position = new Vector3(x, y, 0);
        Part(mob, "MainSprite").AddComponent<SpriteRenderer>();
        Part(mob, "Icon").AddComponent<SpriteRenderer>();
        // Both areas get the same square trigger box, so a tap and a beam cover the same extent of
        // the mob.
        foreach (GameObject area in new[] { Part(mob, "ClickArea"), Part(mob, "HitArea", 25) })
        {
            BoxCollider2D box = area.AddComponent<BoxCollider2D>();
            box.size = new Vector2(size, size);
            box.isTrigger = true;
        }
        mob.AddComponent<Animator>();
        MobHealth mobHealth = mob.AddComponent<MobHealth>();
        mobHealth.maxHealth = mobHealth.startHealth = health;
        mob.AddComponent<MobExpiration>().duration = 3;
        return mob;
    }

    // Rejection's corner of the map (region (2, 0)): the boss, attacking 3 s after its last attack for 1 s (its
    // clip sends the wave 0.5 s in), one helper, and what the end sequence looks up. The view and the player go there.
    static GameObject[] RejectionLevel(float waveSpeed)
    {
        GameObject boss = null, helper = null;
        Player player = StartLevel(addToScene: () =>
        {
            boss = SceneMob("Rejection", 2950, 510, 240, 10);
            RejectionAI rejection = boss.AddComponent<RejectionAI>();
            rejection.hitTime = 0.5f;
            rejection.attackTime = 1;
            rejection.timeBetweenAttacks = 3;
            boss.GetComponent<Animator>().AddEvent("AnimationState=2", "GenerateRejectionWave", 0.5f);
            helper = SceneMob("RejectionAux", 2400, 800, 140, 1);
            helper.AddComponent<RejectionAuxAI>();
            // Set on the pool's prefab, so every wave spawned afterwards moves at waveSpeed.
            PoolManager.Pools["Main"].prefabPools["RejectionWave"].prefab.GetComponent<MoveStraight>().speed = waveSpeed;

            GameObject canvas = Camera.main.transform.Find("Canvas").gameObject;
            Part(canvas, "CylinderLeft");
            Part(canvas, "CylinderRight");
            GameObject menuCamera = new GameObject("Menu camera");
            menuCamera.tag = "MenuCamera";
            menuCamera.AddComponent<Camera>();
            new GameObject("MusicRejection").AddComponent<AudioSource>();
            new GameObject("MusicBliss").AddComponent<AudioSource>();
            GameObject end = Engine.Prefab("EndSequencePrefab");
            foreach (string part in new[] { "MainSprite", "Sprite mask", "FinalBeamContinuous", "BigHit", "SustainedSplash", "FinalExplosion", "RevealCircle" })
                Part(end, part);
            end.AddComponent<Animator>();
            // The prefab is registered under this resource path with a 1 s camera resize time.
            end.AddComponent<EndSequence>().camerasResizeTime = 1;
            Engine.AddResource("Prefabs/Mobs/EndSequencePrefab", end);
        });
        // This screen tap brings the boss's region into the main view, so the world tap at (2300,
        // 300) lands in view and moves the player there.
        Engine.Tap(new Vector2(1480, 320));
        Engine.Frame();
        Tap(new Vector3(2300, 300, 0));
        Assert.Equal(new Vector3(2300, 300, 0), player.transform.position);
        return new[] { boss, helper };
    }

    [Fact]
    public void RejectionIsProtectedByItsHelperHurtsWithWavesAndEndsTheGame()
    {
        GameObject[] mobs = RejectionLevel(3000);
        GameObject boss = mobs[0], helper = mobs[1];
        Player player = Globals.GetPlayerObject().GetComponent<Player>();
        // While the helper lives, a tap on the boss shows "Protected" and costs no ammo.
        Tap(boss.transform.position);
        Assert.Equal("Protected", Shown("TapMessage"));
        Assert.Equal(3, player.GetAmmo());
        // Subtracting Time.time runs to 4.5 s of game time, however long setup took; by then the
        // first wave has hit and health has gone from 6 to 5.
        Engine.Run(4.5f - Time.time);
        Assert.Equal(5, Health());
        Tap(helper.transform.position);
        Assert.False(Alive(helper));
        // The boss has 10 health, yet once the helper is dead this tap ends it, and after one more
        // frame it is inactive.
        Tap(boss.transform.position);
        Engine.Frame();
        Assert.False(boss.activeSelf);
        EndSequence sequence = Object.FindObjectOfType<EndSequence>();
        Engine.Frame();
        // Waits up to 100 frames for the end sequence's Animator to be turned on.
        for (int i = 0; i < 100 && !sequence.GetComponent<Animator>().enabled; i++) Engine.Frame();
        // The end sequence's clip, which plays once its Animator is on, sends these two events.
        sequence.SendMessage("ReadyForBigHit");
        sequence.SendMessage("RevealHealedLand");
        // Continue is still hidden 8 s after the events and shows by 9 s, when the player has been
        // moved to (-2000, -2000).
        Engine.Run(8);
        Assert.False(Camera.main.transform.Find("Canvas/Continue").gameObject.activeSelf);
        Engine.Run(1);
        Assert.True(Camera.main.transform.Find("Canvas/Continue").gameObject.activeSelf);
        Assert.Equal(new Vector3(-2000, -2000, 0), player.transform.position);
    }

    [Fact]
    public void RejectionHelpersHideWhileTheBossAttacks()
    {
        GameObject[] mobs = RejectionLevel(3000);
        Player player = Globals.GetPlayerObject().GetComponent<Player>();
        // At 3.3 s the boss is inside its attack (3 s to 4 s), so a tap on the helper neither
        // kills it nor spends ammo.
        Engine.Run(3.3f - Time.time);
        Tap(mobs[1].transform.position);
        Assert.True(Alive(mobs[1]));
        Assert.Equal(3, player.GetAmmo());
        // At 4.5 s the attack is over, and the same tap spends one ammo and kills the helper.
        Engine.Run(4.5f - Time.time);
        Tap(mobs[1].transform.position);
        Assert.False(Alive(mobs[1]));
        Assert.Equal(2, player.GetAmmo());
    }

    [Fact]
    public void StopwatchHoldsRejectionsWave()
    {
        // Slow waves (300) are still on their way when the stopwatches are used.
        RejectionLevel(300);
        // At 4 s, 0.5 s after the wave left at 3.5 s, exactly one wave is out.
        Engine.Run(4 - Time.time);
        Transform wave = Spawned("RejectionWave").Single();
        Stopwatch();
        Vector3 held = wave.position;
        Engine.Run(2);
        Stopwatch(); // a second one while it is held: it moves again 5 s after this one
        // 6.8 s after the first stopwatch, and 4.8 s after the second, the wave has not moved and
        // health is still 6.
        Engine.Run(4.8f);
        Assert.Equal(held, wave.position);
        Assert.Equal(6, Health());
        // Given 9 more seconds, the released wave reaches the player and takes one health.
        Engine.Run(9);
        Assert.Equal(5, Health());
    }

    // Waves every second of one Anger each (total health 1), from one spawn point, phases of 2 s.
    static MobWaves Waves()
    {
        MobWaves waves = new GameObject("MobWaves").AddComponent<MobWaves>();
        waves.noBigMobs = true;
        waves.minTotalHealthPhase1 = waves.maxTotalHealthPhase1 = waves.minTotalHealthPhase2 = waves.maxTotalHealthPhase2 = 1;
        waves.minTotalHealthPhase3 = waves.maxTotalHealthPhase3 = 1;
        waves.minDelayBetweenWaves = waves.maxDelayBetweenWaves = 1;
        waves.phase1Duration = waves.phase2Duration = 2;
        // Placed in world space; in the next test the spawner appears at exactly this point.
        Part(waves.gameObject, "Spawn point").transform.position = new Vector3(600, 600, 0);
        return waves;
    }

    [Fact]
    public void WavesAdvanceAndTheirSpawnersBringMobsFromThePool()
    {
        MobWaves waves = null;
        StartLevel(addToScene: () => waves = Waves());
        // By 1.1 s the first wave has placed a spawner at the spawn point, listed by
        // GetWithSpawners, but no Anger is out yet; 0.5 s later one is, within 50 units of it.
        Engine.Run(1.1f);
        MobSpawner spawner = Object.FindObjectOfType<MobSpawner>();
        Assert.Equal(new Vector3(600, 600, 0), spawner.transform.position);
        Assert.Contains(spawner.gameObject, GetAllMobs.GetWithSpawners());
        Assert.Empty(Spawned("Anger"));
        Engine.Run(0.5f);
        Transform anger = Spawned("Anger").Single();
        Assert.True((anger.position - new Vector3(600, 600, 0)).magnitude < 50);
        Assert.False(anger.GetComponent<AngerAI>().IsFictional());
        Assert.Contains(anger.gameObject, GetAllMobs.Get());
        Assert.Equal(MobWaves.Mode.Phase1, waves.mode);
        // Phase 1 lasts 2 s: still phase 1 at 1.6 s, phase 2 at 2.3 s, phase 3 at 4.3 s, and three
        // Angers have come by then.
        Engine.Run(0.7f);
        Assert.Equal(MobWaves.Mode.Phase2, waves.mode);
        Engine.Run(2);
        Assert.Equal(MobWaves.Mode.Phase3, waves.mode);
        Assert.Equal(3, Spawned("Anger").Length);
    }

    [Fact]
    public void StopwatchDelaysTheSpawnerFiveSeconds()
    {
        MobWaves waves = null;
        StartLevel(addToScene: () => waves = Waves());
        // 100 s between waves leaves only the first wave's spawner during the test.
        waves.minDelayBetweenWaves = waves.maxDelayBetweenWaves = 100;
        Engine.Run(1.1f);
        Assert.NotNull(Object.FindObjectOfType<MobSpawner>());
        // Used at 1.1 s: no Anger at 5.6 s and one by 7.1 s, where without it one appears by 1.6
        // s.
        Stopwatch();
        Engine.Run(4.5f);
        Assert.Empty(Spawned("Anger"));
        Engine.Run(1.5f);
        Assert.Single(Spawned("Anger"));
    }
}
