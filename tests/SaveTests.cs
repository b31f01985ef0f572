/*
 * Checks that the campaign level's saved state comes back after a restart. StartLevel begins a
 * fresh level with the given health and ammo. A test then changes mobs, drops, the spawner and the
 * player, and runs long enough for a save. Resume starts the level again with the load flag set,
 * and the rebuilt scene is compared with what was saved. The last test times saves through
 * "CampaignNrMobs" and checks that "Replaying finale" stops them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The campaign level saves itself every 60 frames and MainScript rebuilds it from PlayerPrefs.
public class SaveTests : EngineTest
{
    static void StartLevel(int health = 5, int ammo = 3)
    {
        Level.Register();
        PlayerPrefs.SetInt("PlayerHealth", health);
        PlayerPrefs.SetInt("PlayerAmmo", ammo);
        PlayerPrefs.SetString("Gender", "Male");
        Level.Start();
        Object.FindObjectOfType<SpawnItems>().active = false; // no flame under the player to change his ammo
    }

    static void Resume()
    {
        // With this flag Level.Start rebuilds the last saved state; two frames run before tests
        // inspect it.
        PlayerPrefs.SetInt("Load last state of the level", 1);
        Level.Start();
        Object.FindObjectOfType<SpawnItems>().active = false;
        Engine.Frame();
        Engine.Frame();
    }

    /// <summary>
    /// Single requires exactly one listed mob with that tag.
    /// </summary>
    static GameObject Mob(string tag) { return GetAllMobs.Get().Single(m => m.tag == tag); }

    // A world point tapped as the player does: the minimap brings its region into the main view, then the main view.
    static void TapWorld(Vector3 world)
    {
        Engine.Tap(GameObject.Find("Minimap camera").GetComponent<Camera>().WorldToScreenPoint(world));
        Engine.Frame();
        Engine.Tap(GameObject.Find("Main camera").GetComponent<Camera>().WorldToScreenPoint(world));
        Engine.Frame();
    }

    [Fact]
    public void ResumedLevelComesBackWithItsMobsSpawnerDropsAndPlayer()
    {
        StartLevel();
        SpawnDrops drops = Object.FindObjectOfType<SpawnDrops>();
        // Rates of 100 and 0 give the anger's kill its two drops and the depression's none, hence
        // the count of 2 below.
        drops.AngerHealthDropRate = drops.AngerResourceDropRate = 100;
        drops.DepressionHealthDropRate = drops.DepressionResourceDropRate = drops.DepressionBoostDropRate = drops.DepressionConsumableDropRate = 0;
        GameObject spawner = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Mobs/MobSpawner"), new Vector3(600, 600, 0), Quaternion.identity);
        spawner.GetComponent<MobSpawner>().NrDepressions = 2;
        // A 100 s wait keeps both depressions unspawned; about 4 s later the resumed spawner shows
        // roughly 96 s left.
        spawner.GetComponent<MobSpawner>().timeUntilAppearance = 100;
        Engine.Frame();

        Mob("Anger").GetComponent<MobHealth>().SetHealth(0);
        Mob("SocialAnxiety").GetComponent<MobHealth>().Hit(1);
        GameObject player = Globals.GetPlayerObject();
        player.GetComponent<PlayerHealth>().Hit(1);
        player.GetComponent<Player>().SetAmmo(2);
        Engine.Run(3.5f);
        Mob("Depression").GetComponent<MobHealth>().SetHealth(0);
        Engine.Run(0.5f); // the 121st frame saves; the anger's corpse has expired, the depression's still lies there
        var saved = drops.GetAllDrops().Select(d => d.tag + d.transform.position).OrderBy(s => s).ToList();
        Assert.Equal(2, saved.Count);

        Resume();
        Assert.Equal(new[] { "SocialAnxiety(2700.0, 1620.0, 0.0)1" },
            GetAllMobs.Get().Select(m => m.tag + m.transform.position + m.GetComponent<MobHealth>().GetHealth()));
        MobSpawner resumed = Object.FindObjectsOfType<MobSpawner>().Single();
        Assert.Equal(new Vector3(600, 600, 0), resumed.transform.position);
        Assert.Equal(new[] { "Depression", "Depression" }, resumed.GetMobsLeftToSpawn());
        Assert.InRange(resumed.timeUntilAppearance, 95.9f, 96.1f);
        drops = Object.FindObjectOfType<SpawnDrops>();
        Assert.Equal(saved, drops.GetAllDrops().Select(d => d.tag + d.transform.position).OrderBy(s => s));
        // The resource drop comes back with its amount of 10.
        Assert.Equal(10, drops.GetAllDrops().Single(d => d.tag == "Resource").GetComponent<Resource>().amount);
        player = Globals.GetPlayerObject();
        Assert.Equal(4, player.GetComponent<PlayerHealth>().GetHealth());
        Assert.Equal(2, player.GetComponent<Player>().GetAmmo());

        // Living mobs: the resumed level is not won, its portal stays away.
        Engine.Run(3);
        // While one mob still lives, the portal stays at its off-map point.
        Assert.Equal(new Vector3(-1000, -1000, 0), Object.FindObjectOfType<PlayerPortal>().transform.position);
        Assert.Single(GetAllMobs.Get(), m => m.GetComponent<MobHealth>().alive);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ResumedWonLevelReopensItsPortalAndTheTapOnItWins()
    {
        StartLevel();
        Engine.Frame();
        foreach (GameObject mob in GetAllMobs.Get()) mob.GetComponent<MobHealth>().SetHealth(0);
        // With every mob dead, the portal moves onto the map within 4 s.
        Engine.Run(4);
        Vector3 portal = Object.FindObjectOfType<PlayerPortal>().transform.position;
        Assert.InRange(portal.x, 0, 3240);

        Resume();
        Assert.Equal(portal, Object.FindObjectOfType<PlayerPortal>().transform.position);
        Assert.Empty(GetAllMobs.Get());
        TapWorld(portal);
        Engine.Run(3);
        Assert.Equal("Win", PlayerPrefs.GetString("Level"));
        Assert.Equal("SceneSelection", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LevelIsSavedEverySixtyFramesButNotWhileReplayingTheFinale()
    {
        StartLevel();
        Engine.Frame();
        Assert.Equal(3, PlayerPrefs.GetInt("CampaignNrMobs"));
        Object.Destroy(GameObject.Find("Anger"));
        // At 30 frames a second this is 59 frames after the first save, so the count is still 3;
        // the 60th frame saves 2.
        Engine.Run(59 / 30f);
        Assert.Equal(3, PlayerPrefs.GetInt("CampaignNrMobs"));
        Engine.Frame();
        Assert.Equal(2, PlayerPrefs.GetInt("CampaignNrMobs"));

        // With "Replaying finale" set, the depression's removal is not saved even after 3 s (90
        // frames).
        PlayerPrefs.SetInt("Replaying finale", 1);
        Object.Destroy(GameObject.Find("Depression"));
        Engine.Run(3);
        Assert.Equal(2, PlayerPrefs.GetInt("CampaignNrMobs"));
    }
}
