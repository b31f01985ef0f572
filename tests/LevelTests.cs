/*
 * Plays the example campaign level through the static Engine. Play sets PlayerPrefs, starts the
 * level, lets a callback edit the built scene and runs the first frame. Each test then taps,
 * clicks or presses keys through Engine and asserts on components found by name or canvas path.
 * Taps go from world points to screen points through the main or minimap camera, so a world tap
 * must fall inside the region the main view shows, which is why Goto taps the minimap first.
 * RunUntil and Engine.Run step time, and the assertions pin the timings of drops, deaths, fades
 * and boosts.
 */
using System;
using System.Linq;
using Pathfinding;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The jobs of a campaign level, played through the example's level (example/Level.cs) as the engine starts it.
public class LevelTests : EngineTest
{
    // Starts the level with these PlayerPrefs; set changes the built scene before its first frame. The ammo
    // spawner is stopped unless asked for, so that no flame lands on the player by chance.
    internal static void Play(int health = 4, int ammo = 5, Action set = null, bool ammoSpawns = false)
    {
        // Prefs are set before Level.Start so the start reads them; SpawnItems is stopped and set
        // is run before the first Engine.Frame, so every change is in place when play begins.
        Level.Register();
        PlayerPrefs.SetString("Gender", "Male");
        PlayerPrefs.SetInt("PlayerHealth", health);
        PlayerPrefs.SetInt("PlayerAmmo", ammo);
        Level.Start();
        if (!ammoSpawns) Object.FindObjectOfType<SpawnItems>().maxItems = 0;
        set?.Invoke();
        Engine.Frame();
    }

    internal static GameObject PlayerObj => Globals.GetPlayerObject();
    internal static Player Lamp => PlayerObj.GetComponent<Player>();
    internal static PlayerHealth Health => PlayerObj.GetComponent<PlayerHealth>();
    internal static Camera Main => GameObject.Find("Main camera").GetComponent<Camera>();
    static Camera Minimap => GameObject.Find("Minimap camera").GetComponent<Camera>();
    static GameObject Mob(string kind) => GameObject.Find(kind);
    static int MobHp(string kind) => Mob(kind).GetComponent<MobHealth>().GetHealth();
    /// <summary>
    /// The centre of the mob's ClickArea collider, the point a tap must hit to count as a tap on
    /// the mob.
    /// </summary>
    static Vector3 ClickCentre(GameObject mob) => mob.transform.Find("ClickArea").GetComponent<Collider2D>().bounds.center;
    /// <summary>
    /// The cast assumes the first AstarPath graph is a grid graph and throws otherwise.
    /// </summary>
    static GridGraph Grid => (GridGraph)Object.FindObjectOfType<AstarPath>().graphs[0];
    static Transform Canvas(string child) => Main.transform.Find("Canvas/" + child);

    /// <summary>
    /// Each tap is followed by one frame so it is handled before the caller reads any state.
    /// </summary>
    static void TapWorld(Vector3 world) { Engine.Tap(Main.WorldToScreenPoint(world)); Engine.Frame(); }
    static void TapMinimap(Vector3 world) { Engine.Tap(Minimap.WorldToScreenPoint(world)); Engine.Frame(); }
    // The minimap to the point's region, then a teleport there.
    static void Goto(Vector3 world) { TapMinimap(world); TapWorld(world); }

    /// <summary>
    /// Calls the button's click handler directly, skipping hit testing, then steps one frame.
    /// </summary>
    static void Click(Transform button) { button.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current)); Engine.Frame(); }

    /// <summary>
    /// Returns null when no TapMessage clone is under the canvas, which is how tests assert that no
    /// message shows.
    /// </summary>
    static string Message()
    {
        Transform message = Canvas("TapMessage(Clone)");
        return message == null ? null : message.Find("Text").GetComponent<Text>().text;
    }

    /// <summary>
    /// Instantiated straight from Resources, not through the pool, so a pickup or test can destroy
    /// it.
    /// </summary>
    static GameObject Drop(string prefab, Vector3 at) => (GameObject)Object.Instantiate(Resources.Load("Prefabs/Miscellaneous/" + prefab), at, Quaternion.identity);

    static bool RunUntil(Func<bool> done, float seconds)
    {
        // Each frame counts as 1/30 s, so 3 s allows at most 90 frames. done() is checked once
        // more at the end, so a condition met on the last frame still counts.
        for (float t = 0; t < seconds && !done(); t += 1f / 30) Engine.Frame();
        return done();
    }

    // The player's feet stand on walkable nodes only.
    static bool StandsFree(Vector3 at)
    {
        // The feet bounds are moved from the player's current position to the point being checked;
        // an empty node set would pass All.
        Bounds feet = PlayerObj.transform.Find("PlacementBounds").GetComponent<Collider2D>().bounds;
        feet.center += at - PlayerObj.transform.position;
        return Grid.GetNodesInRegion(feet).All(n => n.Walkable);
    }

    [Theory]
    [InlineData(3, 8, 3, 3)]
    [InlineData(5, 10, 9, 6)]
    public void StartAppliesShopUpgradesAndRestoresHealthAndAmmo(int glassTiers, int maxAmmo, int savedHealth, int health)
    {
        // Each tier bought adds one to the lamp's maximum of 5, so 3 tiers give 8 and 5 give 10.
        // Saved health is capped at 6, so a saved 9 becomes 6.
        for (int tier = 1; tier <= glassTiers; tier++) PlayerPrefs.SetInt("Bought Reinforced glass " + tier, 1);
        PlayerPrefs.SetInt("Bought Piercing light", 1);
        Play(health: savedHealth, ammo: 2);
        Assert.Equal(maxAmmo, Lamp.maxAmmo);
        Assert.True(Lamp.beamHitsMultiple);
        Assert.Equal(health, Health.GetHealth());
        Assert.Equal(2, Lamp.GetAmmo());
        // A fresh start shows no continue, no revival offer and no death fade, and a Male gender
        // leaves out the female player.
        Assert.False(Canvas("Continue").gameObject.activeSelf);
        Assert.False(Canvas("Confirm revival scroll").gameObject.activeSelf);
        Assert.False(GameObject.Find("DeathFade").GetComponent<Canvas>().enabled);
        Assert.Null(GameObject.Find("PlayerFem"));
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(false, 6, 5)]
    [InlineData(true, 2, 1)]
    public void LuckyBreaksRefillsUnlessTheTutorialWasJustReplayed(bool justReplayedTutorial, int health, int ammo)
    {
        // At 100 percent, Lucky breaks is expected to fill health to 6 and ammo to 5 unless the
        // tutorial was just replayed; either way the flag is reset to 0.
        PlayerPrefs.SetInt("Lucky breaks", 1);
        PlayerPrefs.SetInt("Just replayed tutorial", justReplayedTutorial ? 1 : 0);
        Play(health: 2, ammo: 1, set: () => Object.FindObjectOfType<Boosts>().LuckyBreaksPercent = 100);
        Assert.Equal(health, Health.GetHealth());
        Assert.Equal(ammo, Lamp.GetAmmo());
        Assert.Equal(0, PlayerPrefs.GetInt("Just replayed tutorial"));
    }

    [Fact]
    public void TapTeleportsToAFreeSpotButNotOntoAnObstacle()
    {
        Play();
        TapWorld(new Vector3(1900, 1400, 0));
        Assert.True(Vector2.Distance(new Vector2(1900, 1400), PlayerObj.transform.position) < 1);

        // Just beside the rock (x 1140..1620): the nearest free spot around the tap.
        TapWorld(new Vector3(1625, 1380, 0));
        Vector3 beside = PlayerObj.transform.position;
        float off = Vector2.Distance(new Vector2(1625, 1380), beside);
        // The player ends 1 to 160 units from the tap: moved off the rock's edge, but not far.
        Assert.InRange(off, 1, 160);
        Assert.True(StandsFree(beside));
        Assert.Null(Message());

        // A tap inside the rock gives the Obstacle message and leaves the player where it was.
        TapWorld(new Vector3(1380, 1380, 0));
        Assert.Equal("Obstacle", Message());
        Assert.Equal(beside, PlayerObj.transform.position);
    }

    [Fact]
    public void TapOnAMobFiresTheLampAtItUntilTheLampIsEmpty()
    {
        Play(ammo: 1);
        GameObject mob = Mob("SocialAnxiety");
        // The mob is outside the starting region, so the player goes to its region before the lamp
        // can be fired.
        Goto(new Vector3(2300, 1900, 0));
        TapWorld(ClickCentre(mob));
        Assert.NotNull(Object.FindObjectOfType<EnergyBeam>());
        // One shot takes the mob to 1 health and uses the only ammo, so the next tap only gives
        // "Lamp empty!".
        Assert.Equal(1, MobHp("SocialAnxiety"));
        Assert.Equal(0, Lamp.GetAmmo());

        TapWorld(ClickCentre(mob));
        Assert.Equal("Lamp empty!", Message());
        Assert.Equal(1, MobHp("SocialAnxiety"));
    }

    [Fact]
    public void PiercingLightHitsEveryMobOnTheLineInThePlayersRegion()
    {
        PlayerPrefs.SetInt("Bought Piercing light", 1);
        // On the beam's line (it leaves the lamp at y 1865): two mobs in the player's region, one beyond it.
        Play(set: () =>
        {
            Mob("SocialAnxiety").transform.position = new Vector3(1960, 1865, 0);
            Mob("Depression").transform.position = new Vector3(2100, 1865, 0);
            Mob("Anger").transform.position = new Vector3(2500, 1865, 0);
        });
        // One shot from 5 ammo hits both mobs in the region: the SocialAnxiety drops to 1 and the
        // Depression to 0. The Anger beyond the region is untouched.
        TapWorld(ClickCentre(Mob("SocialAnxiety")));
        Assert.Equal(1, MobHp("SocialAnxiety"));
        Assert.Equal(0, MobHp("Depression"));
        Assert.Equal(1, MobHp("Anger"));
        Assert.Equal(4, Lamp.GetAmmo());
    }

    [Fact]
    public void MinimapTapMovesTheMainViewAndTheBorderToAnotherRegionOnly()
    {
        Play();
        RectTransform border = (RectTransform)Minimap.transform.Find("Minimap canvas/Border");
        Vector2 before = border.anchoredPosition;
        Vector3 camera = Main.transform.position, player = PlayerObj.transform.position;
        // The drop lands on the player and is picked up on the next frame, leaving a floating
        // "+10".
        Drop("ResourceDrop", player);
        Engine.Frame();

        // The current region: nothing changes, the floating "+10" stays.
        TapMinimap(new Vector3(1300, 2000, 0));
        Assert.Equal(camera, Main.transform.position);
        Assert.Equal(before, border.anchoredPosition);
        Assert.NotNull(Canvas("ResourceChange(Clone)"));

        // Another region moves the camera to (2700, 540) and the border by (180, -180), clears the
        // floating text and leaves the player where it was.
        TapMinimap(new Vector3(2900, 500, 0));
        Assert.True(Vector2.Distance(new Vector2(2700, 540), Main.transform.position) < 0.01f);
        Assert.True(Vector2.Distance(before + new Vector2(180, -180), border.anchoredPosition) < 0.01f);
        Assert.Null(Canvas("ResourceChange(Clone)"));
        Assert.Equal(player, PlayerObj.transform.position);
    }

    [Fact]
    public void TouchingPickUpsGivesTheirEffectAndRemovesThem()
    {
        Play(health: 4, ammo: 3);
        Vector3 at = PlayerObj.transform.position;
        GameObject[] drops = { Drop("Ammo", at), Drop("HealthDrop", at), Drop("ResourceDrop", at) };
        Engine.Frame();
        // Each pickup adds one: ammo goes from 3 to 4, health from 4 to 5, and Resources reaches
        // 10.
        Assert.Equal(4, Lamp.GetAmmo());
        Assert.Equal(5, Health.GetHealth());
        Assert.Equal(10, PlayerPrefs.GetInt("Resources"));
        Assert.Equal("+10", Canvas("ResourceChange(Clone)/Text").GetComponent<Text>().text);
        Assert.All(drops, d => Assert.True(d == null));

        GameObject fire = Drop("FirestormDrop", at), stopwatch = Drop("StopwatchDrop", at);
        Engine.Run(0.3f);
        // The firestorm leaves the mobs at 1, 0 and 0 health, the same result as the Firestorm
        // consumable.
        Assert.Equal(new[] { 1, 0, 0 }, new[] { MobHp("SocialAnxiety"), MobHp("Depression"), MobHp("Anger") });
        Assert.True(Object.FindObjectOfType<Globals>().IsStopwatchActive());
        Assert.True(fire == null && stopwatch == null);

        // A second stopwatch waits while one runs.
        GameObject second = Drop("StopwatchDrop", at);
        // The second stopwatch is still there 1 s in and gone after 5.5 s more, once the first has
        // run out.
        Engine.Run(1);
        Assert.True(second != null);
        Engine.Run(4.5f);
        Assert.True(second == null);
    }

    [Fact]
    public void FullLampAndFullHealthLeaveThePickUpsWithAMessage()
    {
        Play(health: 6, ammo: 5);
        GameObject flame = Drop("Ammo", PlayerObj.transform.position);
        Vector3 heartSpot = new Vector3(2000, 1600, 0);
        GameObject heart = Drop("HealthDrop", heartSpot);
        // Two frames pass before the message is read; the flame stays because the lamp is already
        // full.
        Engine.Frame();
        Engine.Frame();
        Assert.Equal("Lamp full!", Message());
        // Said once, not every frame the flame is touched.
        Engine.Run(1);
        Assert.Null(Message());

        // The tap moves the player onto the heart; the extra frame lets it touch the heart, which
        // stays because health is full.
        TapWorld(heartSpot);
        Engine.Frame();
        Assert.Equal("Health full!", Message());
        Assert.True(flame != null && heart != null);
        Assert.Equal(5, Lamp.GetAmmo());
        Assert.Equal(6, Health.GetHealth());
    }

    [Fact]
    public void SpawnItemsKeepsTwoFlamesOnFreeSpots()
    {
        // A full lamp leaves the flames where they lie.
        Play(ammo: 5, ammoSpawns: true);
        GameObject[] flames = GameObject.FindGameObjectsWithTag("Ammo");
        // With maxItems left in place, the spawner keeps two flames, each on a spot where the
        // player's feet stand free.
        Assert.Equal(2, flames.Length);
        Assert.All(flames, f => Assert.True(StandsFree(f.transform.position)));

        Lamp.SetAmmo(4);
        // Standing on a flame with 4 ammo picks it up, which fills the lamp to 5 and leaves one
        // flame.
        PlayerObj.transform.position = flames[0].transform.position;
        Engine.Frame();
        Assert.Equal(5, Lamp.GetAmmo());
        Assert.Single(GameObject.FindGameObjectsWithTag("Ammo"));

        // Within 5.5 s the spawner brings back the second flame.
        Engine.Run(5.5f);
        flames = GameObject.FindGameObjectsWithTag("Ammo");
        Assert.Equal(2, flames.Length);
        Assert.All(flames, f => Assert.True(StandsFree(f.transform.position)));
    }

    [Fact]
    public void DeadMobDropsByItsRatesAndItsCorpseExpires()
    {
        Play(set: () =>
        {
            SpawnDrops rates = Object.FindObjectOfType<SpawnDrops>();
            // The SocialAnxiety drops a heart and 15 coins every time, and the Depression drops
            // neither, so each tag must find exactly one drop.
            rates.SocialAnxietyHealthDropRate = rates.SocialAnxietyResourceDropRate = 100;
            rates.SocialAnxietyResourceDropAmount = 15;
            rates.DepressionHealthDropRate = rates.DepressionResourceDropRate = 0;
        });
        GameObject sa = Mob("SocialAnxiety"), depression = Mob("Depression");
        sa.GetComponent<MobHealth>().SetHealth(0);
        depression.GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(0.2f);

        GameObject heart = GameObject.FindGameObjectsWithTag("Health").Single();
        GameObject coins = GameObject.FindGameObjectsWithTag("Resource").Single();
        Assert.Equal(15, coins.GetComponent<Resource>().amount);
        // Drops land within 100 units of the corpse, with a little slack for rounding.
        Assert.InRange(Vector2.Distance(heart.transform.position, sa.transform.position), 0, 100.1f);
        Assert.InRange(Vector2.Distance(coins.transform.position, sa.transform.position), 0, 100.1f);
        // The corpse has not expired 0.2 s after death, but has by 3.2 s.
        Assert.False(sa.GetComponent<MobExpiration>().Expired());

        Engine.Run(3);
        Assert.True(sa.GetComponent<MobExpiration>().Expired());
        Assert.True(depression.GetComponent<MobExpiration>().Expired());
    }

    [Fact]
    public void NoHeartDropsOnceTheHeartsAroundWouldFillTheLife()
    {
        // Starting at 5 health, the first heart would fill the life, so the second kill drops no
        // heart even at a 100 percent rate.
        Play(health: 5, set: () =>
        {
            SpawnDrops rates = Object.FindObjectOfType<SpawnDrops>();
            rates.SocialAnxietyHealthDropRate = rates.DepressionHealthDropRate = 100;
        });
        Mob("SocialAnxiety").GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(0.2f);
        Assert.Single(GameObject.FindGameObjectsWithTag("Health"));
        Mob("Depression").GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(0.2f);
        Assert.Single(GameObject.FindGameObjectsWithTag("Health"));
    }

    [Fact]
    public void BoomChainsBeamsThroughTheOtherMobsOfTheRegion()
    {
        PlayerPrefs.SetInt("Boom", 1);
        Play(set: () =>
        {
            // With BoomPercent at 100 and the other two mobs moved into the same region, the first
            // death starts a Boom that kills the others within about a second.
            Object.FindObjectOfType<Boosts>().BoomPercent = 100;
            Mob("Depression").transform.position = new Vector3(2500, 1900, 0);
            Mob("Anger").transform.position = new Vector3(2900, 1900, 0);
        });
        Mob("SocialAnxiety").GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(0.1f);
        Assert.NotNull(Object.FindObjectOfType<Boom>());
        Engine.Run(1);
        Assert.False(Mob("Depression").GetComponent<MobHealth>().alive);
        Assert.False(Mob("Anger").GetComponent<MobHealth>().alive);
    }

    [Fact]
    public void SocialAnxietyAimsAtThePlayerInItsRegionAndItsShotCostsHealth()
    {
        // The player starts outside the SocialAnxiety's region, so no projectile appears in 3 s.
        Play(health: 4);
        Engine.Run(3);
        Assert.Empty(Object.FindObjectsOfType<Projectile>());

        Goto(new Vector3(2300, 1900, 0));
        Assert.True(RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(), 3));
        // The mob turns to 180 degrees about y, within 1 degree, to face the player.
        Assert.Equal(180, Mob("SocialAnxiety").transform.localEulerAngles.y, 1);
        Assert.True(RunUntil(() => Health.GetHealth() == 3, 3));
        Assert.Empty(Object.FindObjectsOfType<Projectile>());
    }

    [Fact]
    public void MobWalksAnAStarPathRoundTheRockToItsTarget()
    {
        GameObject mob = null;
        Play(set: () =>
        {
            mob = Mob("Depression");
            // With DepressionAI off, only Pathing moves the mob.
            mob.GetComponent<DepressionAI>().enabled = false;
            mob.transform.position = new Vector3(1000, 1380, 0);
        });
        Vector3 goal = new Vector3(1800, 1380, 0);
        // Linecast returns true here, meaning the straight line to the goal is blocked, so a
        // straight walk would not do.
        Assert.True(Grid.Linecast(mob.transform.position, goal));
        Transform target = PoolManager.Pools["Main"].Spawn("PathTarget", goal, Quaternion.identity);
        Pathing pathing = mob.GetComponent<Pathing>();
        pathing.SetTarget(target.gameObject);

        Engine.Frame();
        // The walk is allowed up to 900 frames; the loop stops once a path exists and the mob is
        // at the target. Layer 26 is the mask the rock is checked against.
        for (int frame = 0; frame < 900 && !(pathing.path != null && pathing.AtTarget()); frame++)
        {
            Engine.Frame();
            // Round the corners its waypoints lead it past, but never into the rock.
            Assert.Null(Physics2D.OverlapPoint(mob.transform.position, 1 << 26));
        }
        Assert.True(pathing.AtTarget());
        Assert.InRange(Vector2.Distance(mob.transform.position, goal), 0, 40);
    }

    [Fact]
    public void KillingEveryMobOpensThePortalThatWinsTheLevel()
    {
        Play();
        PlayerPortal portal = Object.FindObjectOfType<PlayerPortal>();
        MinimapBehavior minimap = Object.FindObjectOfType<MinimapBehavior>();
        Mob("SocialAnxiety").GetComponent<MobHealth>().SetHealth(0);
        Mob("Depression").GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(3);
        // While the Anger lives, the portal lies outside the minimap's map.
        Assert.False(minimap.InMap(portal.transform.position));

        Mob("Anger").GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(3);
        Assert.True(portal.FinishedAppearing());
        Vector3 door = portal.transform.position;
        Goto(door);
        Assert.Equal((Vector2)door, (Vector2)PlayerObj.transform.position);
        // 1.1 s after stepping on the portal the player has vanished, but the scene only changes
        // after 1.5 s more, ending in Win.
        Engine.Run(1.1f);
        Assert.True(Lamp.Disappeared());
        Assert.Equal(Level.Scene, SceneManager.GetActiveScene().name);

        Engine.Run(1.5f);
        Assert.Equal("SceneSelection", SceneManager.GetActiveScene().name);
        Assert.Equal("Win", PlayerPrefs.GetString("Level"));
    }

    [Fact]
    public void SocialAnxietyShotsTakeTheLastHeartsAndTheLevelIsLostAfterTheFade()
    {
        Play(health: 2);
        Goto(new Vector3(2300, 1900, 0));
        Assert.True(RunUntil(() => Health.GetHealth() == 1, 6));
        Assert.True(RunUntil(() => !Health.alive, 8));

        // About 2.5 s after death the fade canvas is on while Level is still unset; 1.5 s later
        // Level becomes Quit and the scene changes.
        Engine.Run(2.5f);
        Assert.True(GameObject.Find("DeathFade").GetComponent<Canvas>().enabled);
        Assert.False(PlayerPrefs.HasKey("Level"));
        Engine.Run(1.5f);
        Assert.Equal("SceneSelection", SceneManager.GetActiveScene().name);
        Assert.Equal("Quit", PlayerPrefs.GetString("Level"));
    }

    static Transform DieWithARevivalScroll()
    {
        PlayerPrefs.SetString("Equipped consumable", "Revival scroll");
        Play();
        // The Z key kills the player at once, which starts the fall.
        Engine.Press(KeyCode.Z);
        Engine.Frame();
        Assert.False(Health.alive);
        // The consumable button does nothing once the fall has begun.
        Object.FindObjectOfType<ConsumableButton>().Consume();
        Assert.False(Canvas("Revival scroll message").gameObject.activeSelf);
        // 2.2 s after death the revival offer shows and time is paused.
        Engine.Run(2.2f);
        Transform offer = Canvas("Confirm revival scroll");
        Assert.True(offer.gameObject.activeSelf);
        Assert.True(Time.timeScale < 0.01f);
        return offer;
    }

    [Fact]
    public void RevivalScrollOfferRevivesThePlayer()
    {
        Transform offer = DieWithARevivalScroll();
        // Reviving brings back full health, uses up the scroll and, within 3 s, restores normal
        // time in the same scene.
        Click(offer.Find("Revive"));
        Assert.False(offer.gameObject.activeSelf);
        Assert.True(Health.alive);
        Assert.Equal(6, Health.GetHealth());
        Assert.Equal("", PlayerPrefs.GetString("Equipped consumable"));
        Engine.Run(3);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(Level.Scene, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void DieOnTheRevivalOfferEndsTheLevelAndKeepsTheScroll()
    {
        Transform offer = DieWithARevivalScroll();
        // Choosing Die leads to the Quit exit 1.5 s later and leaves the scroll equipped.
        Click(offer.Find("Die"));
        Engine.Run(1.5f);
        Assert.Equal("SceneSelection", SceneManager.GetActiveScene().name);
        Assert.Equal("Quit", PlayerPrefs.GetString("Level"));
        Assert.Equal("Revival scroll", PlayerPrefs.GetString("Equipped consumable"));
    }

    static void Consume(string consumable)
    {
        // The pref is set first because the button reads which consumable is equipped when Consume
        // is called.
        PlayerPrefs.SetString("Equipped consumable", consumable);
        Object.FindObjectOfType<ConsumableButton>().Consume();
        Engine.Frame();
    }

    [Fact]
    public void ConsumablesHealFreezeBurnAndOfferTheScroll()
    {
        Play(health: 2);
        Consume("Small tonic");
        // A small tonic gives 2 health (2 to 4) and empties the slot; a large tonic takes 4 to the
        // cap of 6.
        Assert.Equal(4, Health.GetHealth());
        Assert.Equal("", PlayerPrefs.GetString("Equipped consumable"));
        Consume("Large tonic");
        Assert.Equal(6, Health.GetHealth());
        Consume("Small tonic"); // no further than the full life
        Assert.Equal(6, Health.GetHealth());

        string[] kinds = { "SocialAnxiety", "Depression", "Anger" };
        Consume("Stopwatch");
        // One more frame is needed before the Animator speeds read 0; after 5.2 s they are back at
        // 1 and the stopwatch is off.
        Engine.Frame();
        Assert.All(kinds, k => Assert.Equal(0, Mob(k).GetComponent<Animator>().speed));
        Engine.Run(5.2f);
        Assert.All(kinds, k => Assert.Equal(1, Mob(k).GetComponent<Animator>().speed));
        Assert.False(Object.FindObjectOfType<Globals>().IsStopwatchActive());

        Consume("Firestorm");
        Engine.Run(0.3f);
        Assert.Equal(new[] { 1, 0, 0 }, kinds.Select(MobHp).ToArray());

        // Used while alive, the scroll only shows its message and pauses time, and it stays
        // equipped.
        Consume("Revival scroll");
        Assert.True(Canvas("Revival scroll message").gameObject.activeSelf);
        Assert.True(Time.timeScale < 0.01f);
        Assert.Equal("Revival scroll", PlayerPrefs.GetString("Equipped consumable"));
    }

    [Fact]
    public void TutorialLetsThroughOnlyTheTapsOfItsStepUntilItIsOver()
    {
        Tutorial1 tutorial = null;
        Play(set: () => tutorial = new GameObject("Tutorial").AddComponent<Tutorial1>());
        // The tutorial starts with an empty lamp.
        Assert.Equal(0, Lamp.GetAmmo());
        Vector3 camera = Main.transform.position;
        GameObject mob = Mob("SocialAnxiety");

        // Teleports first: the minimap is shut and a tap on the rock doesn't count.
        TapWorld(new Vector3(1380, 1380, 0));
        Assert.Equal("Obstacle", Message());
        // Each teleport before the last checks that a minimap tap leaves the camera where it is;
        // the last teleport to (1900, 1800) ends that step.
        for (int teleport = 1; teleport < tutorial.teleportsNeeded; teleport++)
        {
            TapMinimap(mob.transform.position);
            Assert.Equal(camera, Main.transform.position);
            TapWorld(new Vector3(1800 + 100 * teleport, 1400, 0));
        }
        TapWorld(new Vector3(1900, 1800, 0));

        // Then only the minimap.
        TapWorld(new Vector3(1400, 1800, 0));
        Assert.Equal(new Vector3(1900, 1800, 0), PlayerObj.transform.position);
        TapMinimap(mob.transform.position);
        Assert.NotEqual(camera, Main.transform.position);

        // Then a mob or the minimap: a tap on the mob brings the player to it, the beam at it ends the tutorial.
        TapWorld(new Vector3(2300, 1900, 0));
        Assert.Equal(new Vector3(1900, 1800, 0), PlayerObj.transform.position);
        // The first tap on the mob moves the player toward it; the flame dropped there refills the
        // lamp, and the second tap's beam leaves the mob at 1 health and ends the tutorial.
        TapWorld(ClickCentre(mob));
        Drop("Ammo", PlayerObj.transform.position);
        Engine.Frame();
        Assert.False(tutorial.Over());
        TapWorld(ClickCentre(mob));
        Assert.Equal(1, MobHp("SocialAnxiety"));
        Assert.True(tutorial.Over());

        // After the tutorial, an ordinary tap teleports again.
        TapWorld(new Vector3(2300, 1900, 0));
        Assert.True(Vector2.Distance(new Vector2(2300, 1900), PlayerObj.transform.position) < 1);
    }

    [Fact]
    public void CheatKeysEmptyTheLampHealShakeKillAndDie()
    {
        Play(health: 4, ammo: 5);
        // Each key is pressed and then a frame is run so the cheat takes effect: G empties the
        // lamp and L adds a heal effect to the player.
        Engine.Press(KeyCode.G);
        Engine.Frame();
        Assert.Equal(0, Lamp.GetAmmo());

        Engine.Press(KeyCode.L);
        Engine.Frame();
        Assert.NotNull(PlayerObj.transform.Find("HealEffect(Clone)"));

        Vector3 still = Main.transform.position;
        // The X shake shows on the second frame and has settled back within 0.5 s.
        Engine.Press(KeyCode.X);
        Engine.Frame();
        Engine.Frame();
        Assert.NotEqual(still, Main.transform.position);
        Engine.Run(0.5f);
        Assert.Equal(still, Main.transform.position);

        // F kills every mob and Z kills the player, leaving 0 health.
        Engine.Press(KeyCode.F);
        Engine.Frame();
        Assert.All(GetAllMobs.Get(), m => Assert.False(m.GetComponent<MobHealth>().alive));

        Engine.Press(KeyCode.Z);
        Engine.Frame();
        Assert.False(Health.alive);
        Assert.Equal(0, Health.GetHealth());
    }
}
