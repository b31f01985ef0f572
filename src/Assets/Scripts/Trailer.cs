/*
 * Plays a scripted run of the level. A coroutine reveals masks and teleports the player around the
 * map, then keeps gathering ammo and attacking remaining mobs until none are left. It does this
 * first for the mobs already placed, then for those the spawners release. Update watches the
 * teleport count, the Depression positions and the hits the player has taken to move activeGoal
 * through three stages, fading masks and enabling item spawning on the way. The script calls
 * RegisterTeleport after every Teleport, which is how goal 1 sees progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Trailer : MonoBehaviour
{
    GameObject goal1;
    GameObject goal2;
    GameObject goal3;
    GameObject goal4;
    GameObject goal5;
    GameObject goal6;
    GameObject goal8;

    Camera minimap;
    MinimapBehavior minimapBehavior;

    GameObject mask0;
    GameObject mask1;
    GameObject mask2;

    GameObject spawner1;
    GameObject spawner2;
    GameObject spawner3;

    bool spawning;

    bool timerStarted;
    float time;

    SpawnItems spawnItems;

    List<GameObject> startingAmmos = new List<GameObject>();

    bool mobWasHit;

    /// <summary>
    /// lastTeleports lets Update act only on the frame the count changes.
    /// </summary>
    int teleports;
    int lastTeleports;

    bool minimapTap;

    bool startingAmmosRevealed;

    /// <summary>
    /// Goals go from 1 to 3; Update checks them in order, so several can complete in one frame.
    /// </summary>
    int activeGoal = 1;
    int monstersDefeated = -1;

    Player player;
    Globals globals;

    Pathfinding.GridGraph gridGraph;
    Camera mainCamera;

    /// <summary>
    /// Forces the player to zero ammo and six health, and makes every mask child visible so the
    /// level starts hidden.
    /// </summary>
    void Start()
    {
        player = FindObjectOfType<Player>();
        player.SetAmmo(0);
        player.GetComponent<PlayerHealth>().SetHealth(6);
        // Camera
        minimap = GameObject.Find("Minimap camera").GetComponent<Camera>();
        mainCamera = GameObject.Find("Main camera").GetComponent<Camera>();
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        
        spawnItems = FindObjectOfType<SpawnItems>();
        globals = FindObjectOfType<Globals>();

        // The cast requires the first A* graph to be a GridGraph.
        gridGraph = (Pathfinding.GridGraph)FindObjectOfType<AstarPath>().graphs[0];

        mask0 = GameObject.Find("Mask0");
        mask1 = GameObject.Find("Mask1");
        mask2 = GameObject.Find("Mask2");

        foreach (Transform t in mask0.transform) {
            t.gameObject.GetComponent<SpriteRenderer>().enabled = true;
        }

        foreach (Transform t in mask1.transform) {
            t.gameObject.GetComponent<SpriteRenderer>().enabled = true;
        }

        foreach (Transform t in mask2.transform) {
            t.gameObject.GetComponent<SpriteRenderer>().enabled = true;
        }

        // PlayerPrefs persist, so these values stay set after this scene.
        PlayerPrefs.SetString("Gender", "Male");
        PlayerPrefs.SetFloat("MusicVolume", 0.0f);

        StartCoroutine(Script());
    }

    void Update()
    {
        // Rebuilt every frame from the Depression tag, keeping only objects whose expiration has
        // not run out.
        GameObject[] depressions = GameObject.FindGameObjectsWithTag("Depression");
        List<GameObject> depressionsLeft = new List<GameObject>();
        foreach (GameObject dep in depressions) {
            if (!dep.GetComponent<MobExpiration>().Expired()) {
                depressionsLeft.Add(dep);
            }
        }

        if (activeGoal == 1) {
            // The four opening teleports of the script bring the count to 4, which ends goal 1 and
            // starts fading Mask2 after two seconds.
            if (teleports != lastTeleports && teleports == 4) {
                activeGoal = 2;

                StartCoroutine(FadeOutMask2());
            }
        }
        lastTeleports = teleports;

        if (activeGoal == 2) {
            int depInRow2 = 0;
            foreach (GameObject dep in depressionsLeft) {
                // Goal 2 ends on the first frame with no remaining Depression in minimap region
                // (1, 1), which can be the same frame goal 1 ends.
                if (minimapBehavior.Region(dep.transform.position) == new Vector2(1, 1)) {
                    depInRow2 += 1;
                }
            }
            if (depInRow2 == 0) {
                activeGoal = 3;

                StartCoroutine(FadeOutMask1());
            }
        }

        if (activeGoal == 3) {
            // Seven or more hits taken kill the player. StopAllCoroutines also halts Script and
            // any fade, so stopping FadeOutMask1 early leaves item spawning off.
            if (player.NrHitsTaken() >= 7) {
                StopAllCoroutines();
                player.GetComponent<PlayerHealth>().SetHealth(0);
            }
        }
    }

    // this is called whenever the player teleports itself
    public void RegisterTeleport() {
        teleports += 1;
    }

    /// <summary>
    /// The step count is fadeDuration / stepDuration truncated to an int, and each step waits one
    /// frame, so the fade lasts that many frames rather than a fixed time. The last step, with i
    /// equal to nrSteps, brings alpha to 1 - nrSteps * stepSize, zero up to float rounding.
    /// </summary>
    IEnumerator FadeOutMask2() {
        yield return new WaitForSeconds(2.0f);

        float fadeDuration = 1.0f;
        float stepDuration = 0.0166666666f;
        int nrSteps = (int)(fadeDuration / stepDuration);
        float stepSize = 1.0f / nrSteps;
        SpriteRenderer [] renderers = mask2.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i <= nrSteps; ++i) {
            foreach (SpriteRenderer r in renderers) {
                r.color = new Color(0, 0, 0, 1.0f - i * stepSize);
            }
            yield return null;
        }   
    }

    IEnumerator FadeOutMask1() {
        yield return new WaitForSeconds(1.0f);

        float fadeDuration = 1.0f;
        float stepDuration = 0.0166666666f;
        int nrSteps = (int)(fadeDuration / stepDuration);
        float stepSize = 1.0f / nrSteps;
        SpriteRenderer [] renderers = mask1.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i <= nrSteps; ++i) {
            foreach (SpriteRenderer r in renderers) {
                r.color = new Color(0, 0, 0, 1.0f - i * stepSize);
            }
            yield return null;
        }   

        // Item spawning turns on only after Mask1 has fully faded.
        spawnItems.active = true;
    }

    /// <summary>
    /// Drives every action of the run in sequence. It waits real seconds between steps and polls
    /// game state between yields, because teleports and attacks take effect over later frames.
    /// </summary>
    IEnumerator Script()
    {
        yield return new WaitForSeconds(2.0f);

        // Fade out mask 0
        {
            float fadeDuration = 1.0f;
            float stepDuration = 0.0166666666f;
            int nrSteps = (int)(fadeDuration / stepDuration);
            float stepSize = 1.0f / nrSteps;
            SpriteRenderer [] renderers = mask0.GetComponentsInChildren<SpriteRenderer>();
            for (int i = 0; i <= nrSteps; ++i) {
                foreach (SpriteRenderer r in renderers) {
                    r.color = new Color(0, 0, 0, 1.0f - i * stepSize);
                }
                yield return null;
            }   
        }

        yield return new WaitForSeconds(1);

        // Init static player location
        player.Teleport(new Vector2(546, 1877));
        RegisterTeleport();

        yield return new WaitForSeconds(1);

        // Init status+hurt locations
        player.Teleport(new Vector2(546, 1326));
        RegisterTeleport();

        yield return new WaitForSeconds(1);

        // Init mobilli box
        player.Teleport(new Vector2(210, 1614));
        RegisterTeleport();

        yield return new WaitForSeconds(1);

        // Init touching box
        player.Teleport(new Vector2(848, 1614));
        RegisterTeleport();

        yield return new WaitForSeconds(3.5f);

        // Minimap screen coordinates with z cleared are the form MinimapBehavior.AdjustCamera
        // takes, the same conversion the AdjustCamera helper performs.
        Vector3 cameraPos = minimap.WorldToScreenPoint(new Vector3(1620, 1620));
        cameraPos.z = 0;
        minimapBehavior.AdjustCamera(cameraPos);

        yield return new WaitForSeconds(1);

        player.Teleport(new Vector2(1363, 1343));
        RegisterTeleport();

        yield return new WaitForSeconds(0.5f);
        player.Attack(GameObject.Find("Depression1"), false);
        yield return new WaitForSeconds(0.5f);
        player.Attack(GameObject.Find("Depression1"), false);

        // Each pass takes every non-expired object carrying MobExpiration and works on the first
        // one, so the loop ends only when no such object is left.
        while (true)
        {
            // See what Depressions are left
            MobExpiration[] mobs = FindObjectsOfType<MobExpiration>();
            List<GameObject> mobsLeft = new List<GameObject>();
            foreach (MobExpiration mob in mobs) {
                if (!mob.Expired()) {
                    mobsLeft.Add(mob.gameObject);
                }
            }
            if (mobsLeft.Count == 0) {
                // All mobs are dead
                break;
            }

            // Make sure we have enough ammo
            while (player.GetAmmo() < mobsLeft[0].GetComponent<MobHealth>().GetHealth()) {
                GameObject[] ammoLeft = null;
                // Polls every 0.2 s until some Ammo-tagged object exists.
                while (true) {
                    ammoLeft = GameObject.FindGameObjectsWithTag("Ammo");
                    if (ammoLeft != null && ammoLeft.Length > 0) {
                        break;
                    }
                    yield return new WaitForSeconds(0.2f);
                }

                Vector3 ammoPos = ammoLeft[0].transform.position;
                // Prefers the last ammo found in the camera's region and otherwise takes the first
                // one, so the camera moves only when no ammo is in view.
                foreach (GameObject ammo in ammoLeft) {
                    if (SameRegion(ammo.transform.position, mainCamera.transform.position)) {
                        ammoPos = ammo.transform.position;
                    }
                }

                if (!SameRegion(ammoPos, mainCamera.transform.position)) {
                    yield return new WaitForSeconds(0.5f);
                    AdjustCamera(ammoPos);
                }

                yield return new WaitForSeconds(0.2f);
                player.Teleport(ammoPos);
                RegisterTeleport();
                yield return new WaitForSeconds(0.3f);
            }

            // Read once per pass, so this phase aims at where the mob stood when the pass began.
            Vector3 mobPos = mobsLeft[0].transform.position;
            {
                if (!SameRegion(mobPos, mainCamera.transform.position)) {
                    yield return new WaitForSeconds(0.5f);
                    AdjustCamera(mobPos);
                }

                // An x of -100 marks that no attack position has been chosen yet, the same value
                // FindAttackPos returns when it finds none.
                Vector3 attackPos = new Vector3(-100, 0);
                while (mobsLeft[0].GetComponent<MobHealth>().GetHealth() > 0) {
                    // Picks a new spot when there is none, when the camera has left the mob's
                    // region, or when a Depression is attached to the player.
                    if (attackPos.x < 0 || !SameRegion(mobPos, mainCamera.transform.position) || player.DepressionAttached()) {
                        attackPos = FindAttackPos(mobPos, mobsLeft);
                        yield return new WaitForSeconds(0.5f);
                        player.Teleport(attackPos);
                        RegisterTeleport();
                    }
                    yield return new WaitForSeconds(0.2f);
                    player.Attack(mobsLeft[0].gameObject, false);
                }
                yield return new WaitForSeconds(0.6f);
            }
        }

        yield return new WaitForSeconds(1.0f);

        // Start mobillis
        MobSpawner [] spawners = FindObjectsOfType<MobSpawner>();
        foreach (MobSpawner s in spawners) {
            s.stopped = false;
        }

        yield return new WaitForSeconds(2.0f);

        // Same as the first phase with shorter waits, but if the current mob has no free spot, it
        // moves on to the next mob in the list.
        while (true)
        {
            // See what mobillis are left
            MobExpiration[] mobs = FindObjectsOfType<MobExpiration>();
            List<GameObject> mobsLeft = new List<GameObject>();
            foreach (MobExpiration mob in mobs) {
                if (!mob.Expired()) {
                    mobsLeft.Add(mob.gameObject);
                }
            }
            if (mobsLeft.Count == 0) {
                // All mobs are dead
                break;
            }

            // Make sure we have enough ammo
            while (player.GetAmmo() < mobsLeft[0].GetComponent<MobHealth>().GetHealth()) {
                GameObject[] ammoLeft = null;
                while (true) {
                    ammoLeft = GameObject.FindGameObjectsWithTag("Ammo");
                    if (ammoLeft != null && ammoLeft.Length > 0) {
                        break;
                    }
                    yield return new WaitForSeconds(0.2f);
                }

                Vector3 ammoPos = ammoLeft[0].transform.position;
                foreach (GameObject ammo in ammoLeft) {
                    if (SameRegion(ammo.transform.position, mainCamera.transform.position)) {
                        ammoPos = ammo.transform.position;
                    }
                }

                if (!SameRegion(ammoPos, mainCamera.transform.position)) {
                    yield return new WaitForSeconds(0.2f);
                    AdjustCamera(ammoPos);
                }

                yield return new WaitForSeconds(0.1f);
                player.Teleport(ammoPos);
                RegisterTeleport();
                yield return new WaitForSeconds(0.1f);
            }

            Vector3 attackPos = new Vector3(-100, 0);

            // The index can change inside the loop, so the while condition always tests the mob
            // currently targeted.
            int mobLeftIdx = 0;

            while (mobsLeft[mobLeftIdx].GetComponent<MobHealth>().GetHealth() > 0) {
                if (attackPos.x < 0 || !SameRegion(mobsLeft[mobLeftIdx].transform.position, mainCamera.transform.position) || player.DepressionAttached()) {
                    while (true) {
                        attackPos = FindAttackPos(mobsLeft[mobLeftIdx].transform.position, mobsLeft);
                        if (attackPos.x < 0) {
                            mobLeftIdx += 1;
                            if (mobLeftIdx == mobsLeft.Count) {
                                // No mob has a free spot now: start again once they have moved
                                mobLeftIdx = 0;
                                yield return new WaitForSeconds(0.2f);
                            }
                            continue;
                        }
                        break;
                    }
                    if (!SameRegion(mobsLeft[mobLeftIdx].transform.position, mainCamera.transform.position)) {
                        yield return new WaitForSeconds(0.2f);
                        AdjustCamera(mobsLeft[mobLeftIdx].transform.position);
                    }
                    yield return new WaitForSeconds(0.2f);
                    player.Teleport(attackPos);
                    RegisterTeleport();
                }
                yield return new WaitForSeconds(0.1f);
                player.Attack(mobsLeft[mobLeftIdx].gameObject, false);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Pans the minimap-driven camera so that the given world point's region is shown.
    /// </summary>
    void AdjustCamera(Vector3 worldPos) {
        Vector3 cameraPos = minimap.WorldToScreenPoint(worldPos);
        cameraPos.z = 0;
        minimapBehavior.AdjustCamera(cameraPos);
    }

    /// <summary>
    /// With region coordinates one apart, such as (1, 1) and (2, 1), the squared difference is 1,
    /// above 0.3, so the two count as different regions.
    /// </summary>
    bool SameRegion(Vector3 pos1, Vector3 pos2) {
        return (minimapBehavior.Region(pos1) - minimapBehavior.Region(pos2)).sqrMagnitude < 0.3f;
    }

    /// <summary>
    /// Scans a 16 by 16 grid from the region's minimum corner, with points every 1080 / 30 = 36
    /// units. x and y run 7 to 22, so offsets go from 252 to 792. It skips points whose grid
    /// linecast to the mob returns true and points inside any mob's ClickArea collider. Of the rest
    /// it keeps the one farthest from the mob, or returns (-100, 0) if none is left.
    /// </summary>
    Vector3 FindAttackPos(Vector3 mobPos, List<GameObject> mobsLeft) {
        Vector3 attackPos = new Vector3(-100, 0);
        Vector3 regionMin = minimapBehavior.RegionMin(minimapBehavior.Region(mobPos));
        for (int x = 7; x < 23; ++x) {
            for (int y = 7; y < 23; ++y) {
                Vector3 testAttackPos = regionMin + new Vector3(x * 1080.0f / 30.0f, y * 1080.0f / 30.0f);

                if (gridGraph.Linecast(testAttackPos, mobPos)) {
                    continue;
                }

                bool overlapping = false;
                foreach (GameObject m in mobsLeft) {
                    if (m.transform.Find("ClickArea").GetComponent<Collider2D>().OverlapPoint(testAttackPos)) {
                        overlapping = true;
                        break;
                    }
                }
                if (overlapping) {
                    continue;
                }

                // The strict comparison keeps the earlier point when two are equally far.
                if (attackPos.x < 0 || (testAttackPos - mobPos).sqrMagnitude > (attackPos - mobPos).sqrMagnitude) {
                    attackPos = testAttackPos;
                }
            }
        }
        return attackPos;
    }
}
