/*
 * Drives the player through a fixed, timed sequence of taps, teleports and attacks, then keeps
 * clearing whatever mobs remain, while Update watches progress and moves between three goals.
 * Start gathers the cameras, minimap, A* grid graph and masks, and sets the player's ammo and
 * health. It then launches Script and the main-camera mask fade as coroutines. Script shows a
 * thumb prefab at each point before acting on it, and calls RegisterTeleport after teleports; that
 * counter is how Update learns the fourth teleport has happened. Mob clearing relies on
 * SameRegion, AdjustCamera and FindAttackPos, which all work in MinimapBehavior's regions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding;

public class Trailer2 : MonoBehaviour
{
    // Private variables
    private int activeGoal = 1;
    private GameObject goal1;
    private GameObject goal2;
    private GameObject goal3;
    private GameObject goal4;
    private GameObject goal5;
    private GameObject goal6;
    private GameObject goal8;
    private Camera minimap;
    private MinimapBehavior minimapBehavior;
    private GameObject mask0;
    private GameObject mask1;
    private GameObject mask2;
    private GameObject spawner1;
    private GameObject spawner2;
    private GameObject spawner3;
    private bool spawning = false;
    private bool timerStarted = false;
    private float time;
    private SpawnItems spawnItems;
    private bool mobWasHit = false;
    private int monstersDefeated = -1;
    /// <summary>
    /// Count of teleports reported through RegisterTeleport; Update compares it with lastTeleports
    /// so it acts only on the frame the count changes.
    /// </summary>
    private int teleports = 0;
    private int lastTeleports;
    private bool minimapTap = false;
    private bool startingAmmosRevealed = false;
    private List<GameObject> startingAmmos = new List<GameObject>();
    private Player player;
    private Globals globals;
    private GridGraph gridGraph;
    private Camera mainCamera;
    private GameObject maskMainCamera;

    // Start is called before the first frame update
    void Start()
    {
        // Starting state for the sequence: one ammo and six health, set before either coroutine
        // runs.
        player = Globals.GetPlayerObject().GetComponent<Player>();
        player.SetAmmo(1);
        player.GetComponent<PlayerHealth>().SetHealth(6);
        minimap = GameObject.Find("Minimap camera").GetComponent<Camera>();
        mainCamera = GameObject.Find("Main camera").GetComponent<Camera>();
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        spawnItems = FindObjectOfType<SpawnItems>();
        globals = FindObjectOfType<Globals>();
        gridGraph = (GridGraph)FindObjectOfType<AstarPath>().graphs[0];

        mask1 = GameObject.Find("Mask1");
        mask2 = GameObject.Find("Mask2");
        maskMainCamera = GameObject.Find("MaskMainCamera");

        // Every mask child's sprite is switched on here so the masks cover the view from the first
        // frame; the fade coroutines later lower their alpha.
        foreach (Transform child in mask1.transform)
        {
            child.gameObject.GetComponent<SpriteRenderer>().enabled = true;
        }
        foreach (Transform child in mask2.transform)
        {
            child.gameObject.GetComponent<SpriteRenderer>().enabled = true;
        }
        foreach (Transform child in maskMainCamera.transform)
        {
            child.gameObject.GetComponent<SpriteRenderer>().enabled = true;
        }

        PlayerPrefs.SetString("Gender", "Male");
        PlayerPrefs.SetFloat("MusicVolume", 0.0f);
        // Both coroutines start together; the mask fade waits 6.5 s and Script waits 6.8 s, so the
        // script's first action comes just after the main-camera mask begins to fade.
        StartCoroutine(Script());
        StartCoroutine(FadeOutMaskMainCamera());
    }

    /// <summary>
    /// Runs each frame to advance activeGoal: 1 to 2 on the fourth teleport, 2 to 3 once no live
    /// monster is left in region (1,1), and in goal 3 it ends the run when the player has taken
    /// seven hits.
    /// </summary>
    void Update()
    {
        // Get non-expired monsters
        GameObject[] monsters = GameObject.FindGameObjectsWithTag("Depression");
        // Only monsters whose MobExpiration is not expired count as still present.
        List<GameObject> monstersLeft = new List<GameObject> {};

        foreach (GameObject monster in monsters)
        {
            if (!monster.GetComponent<MobExpiration>().Expired())
            {
                monstersLeft.Add(monster);
            }
        }

        // True only on the frame the count changes and equals 4, which happens after Script's
        // first four teleports; a jump from 3 to 5 between frames would not advance the goal.
        if (activeGoal == 1 && teleports != lastTeleports && teleports == 4)
        {
            activeGoal = 2;
            StartCoroutine(FadeOutMask2());
        }

        // Stored after the check so the next frame can tell whether a teleport happened in
        // between.
        lastTeleports = teleports;

        if (activeGoal == 2)
        {
            int monstersInRegion = 0;
            foreach (GameObject monster in monstersLeft)
            {
                // Goal 2 ends once region (1,1) has no live Depression-tagged monster; an empty
                // list passes at once.
                if (minimapBehavior.Region(monster.transform.position) == new Vector2(1f, 1f))
                {
                    monstersInRegion++;
                }
            }

            if(monstersInRegion == 0)
            {
                activeGoal = 3;
            }
        }

        if (activeGoal == 3 && player.NrHitsTaken() >= 7)
        {
            // Stopping all coroutines halts Script and any fade still running before health is set
            // to 0, so the automated attacks cannot continue afterwards.
            StopAllCoroutines();
            player.GetComponent<PlayerHealth>().SetHealth(0);
        }
    }

    /// <summary>
    /// Called by Script after each teleport; only Update reads the counter.
    /// </summary>
    public void RegisterTeleport()
    {
        teleports++;
    }

    /// <summary>
    /// Waits 2 s, then lowers the alpha of every sprite under mask2 by one equal step per frame for
    /// roughly 60 frames.
    /// </summary>
    IEnumerator FadeOutMask2()
    {
        yield return new WaitForSeconds(2.0f);
        // Fade out mask over 1 second
        float fadeDuration = 1;
        float stepDuration = 1.0f / 60.0f;
        int nrSteps = (int)(fadeDuration / stepDuration);
        float stepSize = 0.0f;

        SpriteRenderer[] renderers = mask2.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer spriteRenderer in renderers)
        {
            Color color = spriteRenderer.color;
            // The loop leaves stepSize as the last renderer's alpha divided by the step count, and
            // that single step is applied to every child; with no children it stays 0.
            stepSize = color.a / nrSteps;
        }
        
        for (int idx = 0; idx < nrSteps; ++idx)
        {
            foreach (SpriteRenderer spriteRenderer in renderers)
            {
                // Only alpha changes; the step is subtracted from the current alpha each frame.
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, spriteRenderer.color.a - stepSize);                
            }
            // Yielding null waits one frame, so the fade length follows the frame rate rather than
            // being exactly one second.
            yield return null;
        }
    }

    /// <summary>
    /// Same fade as FadeOutMask2, applied to mask1 after a 1 s wait.
    /// </summary>
    IEnumerator FadeOutMask1()
    {
        yield return new WaitForSeconds(1.0f);
        // Fade out mask over 1 second
        float fadeDuration = 1;
        float stepDuration = 1.0f / 60.0f;
        int nrSteps = (int)(fadeDuration / stepDuration);
        float stepSize = 0.0f;

        SpriteRenderer[] renderers = mask1.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer spriteRenderer in renderers)
        {
            Color color = spriteRenderer.color;
            stepSize = color.a / nrSteps;
        }
        
        for (int idx = 0; idx < nrSteps; ++idx)
        {
            foreach (SpriteRenderer spriteRenderer in renderers)
            {
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, spriteRenderer.color.a - stepSize);                
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same fade applied to UI Image components under maskMainCamera, starting 6.5 s after Start.
    /// </summary>
    IEnumerator FadeOutMaskMainCamera()
    {
        yield return new WaitForSeconds(6.5f);
        // Fade out mask over 1 second
        float fadeDuration = 1;
        float stepDuration = 1.0f / 60.0f;
        int nrSteps = (int)(fadeDuration / stepDuration);
        float stepSize = 0.0f;

        Image[] renderers = maskMainCamera.GetComponentsInChildren<Image>();
        foreach (Image image in renderers)
        {
            Color color = image.color;
            stepSize = color.a / nrSteps;
        }
        
        for (int idx = 0; idx < nrSteps; ++idx)
        {
            foreach (Image image in renderers)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a - stepSize);                
            }
            yield return null;
        }
    }

    /// <summary>
    /// Instantiates a Resources prefab under the canvas and places it over a world point seen by
    /// the given camera. The screen point is divided by the screen size to get a 0..1 fraction,
    /// then scaled by the canvas rect. For example, (960, 540) on a 1920x1080 screen gives (0.5,
    /// 0.5), which on an 800x600 canvas becomes anchored position (400, 300).
    /// </summary>
    public void ShowUIPrefab(string prefabName, Vector3 worldPos, Canvas parent, Camera camera)
    {
        // We first instantiate the UI prefab
        GameObject uiObject = Instantiate(Resources.Load("Prefabs/Miscellaneous/" + prefabName), parent.transform) as GameObject;

        // Get the viewport position of the world location based on specific camera
        Vector3 viewportPosition = camera.WorldToScreenPoint(worldPos);
        Vector3 relativePosition = new Vector3(viewportPosition.x / Screen.width, viewportPosition.y / Screen.height);

        // Set the anchored position of the RectTransform to the viewport position of the world location
        Rect rect = parent.gameObject.GetComponent<Canvas>().GetComponent<RectTransform>().rect;
        Vector2 anchoredPosition = new Vector2(relativePosition.x * rect.width, relativePosition.y * rect.height);
        uiObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// Runs the whole automated sequence in order: timed teleports and taps, a minimap pan,
    /// scripted attacks on two named mobs, and a loop that clears all live mobs. It then enables
    /// every MobSpawner and clears again as new mobs appear. Each clearing pass rebuilds the
    /// live-mob list and gathers ammo until it covers the first mob's health. It then teleports to
    /// attack positions and attacks until that mob's health reaches 0.
    /// </summary>
    IEnumerator Script()
    {
        Canvas introCanvas = GameObject.Find("IntroCanvas").GetComponent<Canvas>();
        yield return new WaitForSeconds(6.8f);

        // Teleports
        List<Vector2> teleportPositions = new List<Vector2> { new Vector2(225f, 1614f),
                                                              new Vector2(398f, 1417f),
                                                              new Vector2(676f, 1417f),
                                                              new Vector2(866f, 1603f)}; 

        foreach (Vector2 pos in teleportPositions)
        {
            // Each step shows a thumb prefab and teleports 0.2 s later, so the tap marker appears
            // just before the move; the fourth RegisterTeleport moves Update to goal 2.
            yield return new WaitForSeconds(0.1f);
            ShowUIPrefab("ThumbRight", pos, introCanvas, mainCamera);
            yield return new WaitForSeconds(0.2f);
            player.Teleport(pos);
            RegisterTeleport(); 
        }

        yield return new WaitForSeconds(3.0f);
        
        // This thumb is placed with the minimap camera, and the minimap is then adjusted with the
        // screen point of the same world position, as AdjustCamera does.
        ShowUIPrefab("ThumbLeft", new Vector2(1620f, 1620f), introCanvas, minimap);
        
        yield return new WaitForSeconds(0.2f);
        Vector3 cameraPos = minimap.WorldToScreenPoint(new Vector3(1620f, 1620f));
        cameraPos.z = 0f;
        minimapBehavior.AdjustCamera(cameraPos); 
        
        yield return new WaitForSeconds(0.8f);
        ShowUIPrefab("ThumbRight", new Vector2(1363f, 1343f), introCanvas, mainCamera);
        
        yield return new WaitForSeconds(0.2f);
        player.Teleport(new Vector2(1363f, 1343f));
        RegisterTeleport();
        
        // Depression1 and SocialAnxiety are looked up by name, so they must exist in the scene at
        // this point.
        GameObject depr1 = GameObject.Find("Depression1");
        yield return new WaitForSeconds(0.2f); 
        ShowUIPrefab("ThumbRight", depr1.transform.position, introCanvas, mainCamera);

        yield return new WaitForSeconds(0.2f); 
        player.Attack(depr1);
        yield return new WaitForSeconds(0.2f); 
        ShowUIPrefab("ThumbRight", depr1.transform.position, introCanvas, mainCamera);

        yield return new WaitForSeconds(0.2f);
        player.Attack(depr1);

        yield return new WaitForSeconds(0.2f);
        player.Teleport(new Vector2(1979f, 1954f));

        GameObject sa1 = GameObject.Find("SocialAnxiety");
        RegisterTeleport();
        yield return new WaitForSeconds(0.2f);
        player.Attack(sa1);
        yield return new WaitForSeconds(0.2f);
        player.Attack(sa1);
        yield return new WaitForSeconds(0.2f);
        player.Attack(sa1);

        // Loop that will clear all monsters that have spawned
        while(true)
        {
            // The list is rebuilt every pass so mobs that have died or expired drop out;
            // mobsLeft[0] is the target for the pass.
            MobExpiration[] mobs = FindObjectsOfType<MobExpiration>();
            List<GameObject> mobsLeft = new List<GameObject> {};
            foreach (MobExpiration mob in mobs)
            {
                if (!mob.Expired())
                {
                    mobsLeft.Add(mob.gameObject);
                }
            }

            // Loop done if no mobs are still alive
            if (mobsLeft.Count == 0) { break; }

            // Ammo is collected until it is at least the target's health, with both values read
            // again after every pickup teleport.
            while(player.GetAmmo() < mobsLeft[0].GetComponent<MobHealth>().GetHealth())
            {                
                GameObject[] ammoLeft = null;
                // Polls every 0.2 s until at least one Ammo-tagged object exists, so the coroutine
                // waits here as long as none are present.
                while(true)
                {
                    ammoLeft = GameObject.FindGameObjectsWithTag("Ammo");
                    if (ammoLeft != null && ammoLeft.Length > 0)
                    {
                        break;
                    }
                    yield return new WaitForSeconds(0.2f);
                }
                // Teleport if there is still some left
                Vector3 ammoPos = ammoLeft[0].transform.position;
                // Defaults to the first pickup, but any pickup in the main camera's region
                // overrides it, the last such one in the array winning, so a pickup nearby is
                // preferred over a region change.
                foreach (GameObject ammo in ammoLeft)
                {
                    if (SameRegion(ammo.transform.position, mainCamera.transform.position))
                    {
                        ammoPos = ammo.transform.position;
                    }
                }
                
                // Pans the minimap camera to the pickup's region before teleporting, with a pause
                // so the pan happens first.
                if (!SameRegion(ammoPos, mainCamera.transform.position))
                {
                    yield return new WaitForSeconds(0.5f);
                    AdjustCamera(ammoPos);
                }
                yield return new WaitForSeconds(0.2f);
                player.Teleport(ammoPos); 
                RegisterTeleport(); 

                yield return new WaitForSeconds(0.3f);
            }

            // The mob position is captured once per pass and not read again while attacking, so
            // attack spots and region checks use where the mob was at this moment.
            Vector3 mobPos = mobsLeft[0].transform.position;

            if (!SameRegion(mobPos, mainCamera.transform.position))
            {
                yield return new WaitForSeconds(0.5f);
                AdjustCamera(mobPos);
            }

            // x = -100 means no attack position has been chosen yet; FindAttackPos returns the
            // same value when no spot qualifies.
            Vector3 attackPos = new Vector3(-100, 0, 0);
            while (mobsLeft[0].GetComponent<MobHealth>().GetHealth() > 0)
            {               
                // A new spot is chosen before the first attack, whenever the camera's region no
                // longer matches the mob's, or when player.DepressionAttached() is true.
                if (attackPos.x < 0 || !SameRegion(mobPos, mainCamera.transform.position) || player.DepressionAttached())
                {
                    attackPos = FindAttackPos(mobPos, mobsLeft);
                    yield return new WaitForSeconds(0.5f);
                    player.Teleport(attackPos);
                    RegisterTeleport(); 
                }

                // Short spacing between attacks
                yield return new WaitForSeconds(0.2f);
                player.Attack(mobsLeft[0].gameObject);
            }
            yield return new WaitForSeconds(0.6f);
        }

        // Reached only once the first loop finds no live mobs.
        yield return new WaitForSeconds(1f);

        MobSpawner[] spawners = FindObjectsOfType<MobSpawner>();
        foreach (MobSpawner spawner in spawners)
        {        
            // Clearing stopped on every spawner lets mobs spawn during the second clearing loop.
            spawner.stopped = false;
        }

        yield return new WaitForSeconds(2.0f);

        // Same clearing pass as above with shorter waits, but the attack step can switch to
        // another target.
        while(true)
        {
            MobExpiration[] mobs = FindObjectsOfType<MobExpiration>();
            List<GameObject> mobsLeft = new List<GameObject> {};
            foreach (MobExpiration mob in mobs)
            {
                if (!mob.Expired())
                {
                    mobsLeft.Add(mob.gameObject);
                }
            }

            // Loop done if no mobs are still alive
            if (mobsLeft.Count == 0) { break; }

            while(player.GetAmmo() < mobsLeft[0].GetComponent<MobHealth>().GetHealth())
            {
                GameObject[] ammoLeft = null;
                while(true)
                {
                    ammoLeft = GameObject.FindGameObjectsWithTag("Ammo");
                    if (ammoLeft != null && ammoLeft.Length > 0)
                    {
                        break;
                    }
                    yield return new WaitForSeconds(0.2f);
                }
                // Teleport if there is still some left
                Vector3 ammoPos = ammoLeft[0].transform.position;
                foreach (GameObject ammo in ammoLeft)
                {
                    if (SameRegion(ammo.transform.position, mainCamera.transform.position))
                    {
                        ammoPos = ammo.transform.position;
                    }
                }
                
                if (!SameRegion(ammoPos, mainCamera.transform.position))
                {
                    yield return new WaitForSeconds(0.2f);
                    AdjustCamera(ammoPos);
                }
                yield return new WaitForSeconds(0.1f);
                player.Teleport(ammoPos); 
                RegisterTeleport(); 

                yield return new WaitForSeconds(0.1f);
            }
            
            Vector3 attackPos = new Vector3(-100, 0, 0);
            int mobLeftIdx = 0;
            // mobLeftIdx may move to another live mob when the current one has no free attack
            // spot; the loop then attacks that mob until its health is 0.
            while (mobsLeft[mobLeftIdx].GetComponent<MobHealth>().GetHealth() > 0)
            {
                if (attackPos.x < 0 || !SameRegion(mobsLeft[mobLeftIdx].transform.position, mainCamera.transform.position) || player.DepressionAttached())
                {
                    // Tries each mob in turn: a sentinel result moves to the next index, and after
                    // the last one the index wraps to 0 with a 0.2 s wait for mobs to move. This
                    // repeats until some mob has a free spot.
                    while (true)
                    {
                        attackPos = FindAttackPos(mobsLeft[mobLeftIdx].transform.position, mobsLeft);
                        if (attackPos.x < 0)
                        {
                            mobLeftIdx++;
                            if (mobLeftIdx == mobsLeft.Count)
                            {
                                // No mob has a free spot now: start again once they have moved
                                mobLeftIdx = 0;
                                yield return new WaitForSeconds(0.2f);
                            }
                        }
                        else { break; }
                    }

                    if (!SameRegion(mobsLeft[mobLeftIdx].transform.position, mainCamera.transform.position))
                    {
                        yield return new WaitForSeconds(0.2f);
                        AdjustCamera(mobsLeft[mobLeftIdx].transform.position);
                    }
                    yield return new WaitForSeconds(0.2f);
                    player.Teleport(attackPos); 
                    RegisterTeleport();
                }

                // Short spacing between attacks
                yield return new WaitForSeconds(0.1f);
                player.Attack(mobsLeft[mobLeftIdx].gameObject);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Converts a world point to a minimap-camera screen point with z zeroed and passes it to
    /// MinimapBehavior.AdjustCamera, the same input the scripted minimap tap uses.
    /// </summary>
    void AdjustCamera(Vector3 worldPos)
    {
        Vector3 cameraPos = minimap.WorldToScreenPoint(worldPos);
        cameraPos.z = 0;
        minimapBehavior.AdjustCamera(cameraPos); 
    }

    /// <summary>
    /// Compares the Region vectors of two points. If regions are whole-number cells, cells one
    /// apart on any axis give squared length 1 and fail the 0.3 limit, so only matching cells pass.
    /// </summary>
    bool SameRegion(Vector3 pos1, Vector3 pos2)
    {
        return (minimapBehavior.Region(pos1) - minimapBehavior.Region(pos2)).sqrMagnitude < 0.3f;
    }
    
    /// <summary>
    /// Scans a 16 by 16 grid inside the mob's region, with i and j from 7 to 22 times 36 world
    /// units (1080/30), so from 252 to 792 above RegionMin on each axis. Points whose grid-graph
    /// linecast to the mob reports a hit are skipped, as are points inside any listed mob's
    /// ClickArea collider. Of the remaining points the one farthest from the mob is kept; if none
    /// qualify, (-100, 0, 0) is returned.
    /// </summary>
    Vector3 FindAttackPos(Vector3 mobPos, List<GameObject> mobsLeft)
    {
        Vector3 bestAttackPos = new Vector3(-100, 0, 0);
        // Iterate over all positions in mob's region and select the position that doesn't intersect with a mob's clickbox and is furthest from the mob
        Vector3 regionLower = minimapBehavior.RegionMin(minimapBehavior.Region(mobPos)); 
        for (int i = 7; i < 23; ++i)
        {
            for (int j = 7; j < 23; ++j)
            {
                Vector3 attackPos = regionLower + new Vector3(i*(1080f/30f), j*(1080f/30f));
                if (gridGraph.Linecast(attackPos, mobPos))
                {
                    continue; // Just skip this iteration, not a valid attack pos
                }
                bool intersects = false;
                foreach (GameObject mob in mobsLeft)
                {   
                    if (mob.transform.Find("ClickArea").GetComponent<Collider2D>().OverlapPoint(attackPos))
                    {
                        intersects = true;
                        break;
                    }
                }

                if (intersects) { continue; } // Just skip this iteration, not a valid attack pos

                // The sentinel check accepts the first valid point; after that a strictly greater
                // squared distance is needed, so the earliest point found wins ties.
                if (bestAttackPos.x < 0 || (attackPos - mobPos).sqrMagnitude > (bestAttackPos - mobPos).sqrMagnitude)
                {
                    bestAttackPos = attackPos;
                }
            }
        }
        return bestAttackPos;
    }
}
