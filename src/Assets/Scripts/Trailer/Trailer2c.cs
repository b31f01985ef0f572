/*
 * Runs only the mob-clearing part of the automated sequence. Start sets ammo to 0 and health to
 * playerHealth, finds the cameras, minimap and A* grid graph, and starts Script. Script collects
 * ammo and attacks live mobs until none remain or the player's health reaches 0. Attack spots come
 * from FindAttackPos and region checks from SameRegion, both based on MinimapBehavior regions, and
 * AdjustCamera pans the minimap when a target lies in another region.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding;

public class Trailer2c : MonoBehaviour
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
    private int teleports = 0;
    private int lastTeleports;
    private bool minimapTap = false;
    private bool startingAmmosRevealed = false;
    private List<GameObject> startingAmmos = new List<GameObject>();
    private Player player;
    private Globals globals;
    private GridGraph gridGraph;
    private Camera mainCamera;

    /// <summary>
    /// Health given to the player in Start; being public, it can be set per object in the
    /// Inspector.
    /// </summary>
    public int playerHealth = 6;

    // Start is called before the first frame update
    void Start()
    {
        player = Globals.GetPlayerObject().GetComponent<Player>();
        // With no ammo, Script's first pass collects pickups before it attacks a mob with positive
        // health.
        player.SetAmmo(0);
        player.GetComponent<PlayerHealth>().SetHealth(playerHealth);
        minimap = GameObject.Find("Minimap camera").GetComponent<Camera>();
        mainCamera = GameObject.Find("Main camera").GetComponent<Camera>();
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        spawnItems = FindObjectOfType<SpawnItems>();
        globals = FindObjectOfType<Globals>();
        gridGraph = (GridGraph)FindObjectOfType<AstarPath>().graphs[0];

        PlayerPrefs.SetString("Gender", "Male");
        PlayerPrefs.SetFloat("MusicVolume", 0.0f);
        StartCoroutine(Script());
    }

    void Update()
    {    
    }

    public void RegisterTeleport()
    {
        teleports++;
    }

    /// <summary>
    /// Waits 2 s, then sets every sprite under mask2 to black with alpha 1 - idx/nrSteps, one step
    /// per frame. The inclusive bound lets the last frame bring alpha down to about 0, whatever the
    /// starting color was.
    /// </summary>
    IEnumerator FadeOutMask2()
    {
        yield return new WaitForSeconds(2.0f);
        // Fade out mask over 1 second
        float fadeDuration = 1;
        float stepDuration = 1.0f / 60.0f;
        int nrSteps = (int)(fadeDuration / stepDuration);
        float stepSize = 1.0f / nrSteps;

        SpriteRenderer[] renderers = mask2.GetComponentsInChildren<SpriteRenderer>();
        
        for (int idx = 0; idx <= nrSteps; ++idx)
        {
            foreach (SpriteRenderer spriteRenderer in renderers)
            {
                spriteRenderer.color = new Color(0f, 0f, 0f, 1f - idx*stepSize);                
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same fade on mask1 after 1 s; spawnItems.active is set to true only once the fade has run to
    /// its end.
    /// </summary>
    IEnumerator FadeOutMask1()
    {
        yield return new WaitForSeconds(1.0f);
        // Fade out mask over 1 second
        float fadeDuration = 1;
        float stepDuration = 1.0f / 60.0f;
        int nrSteps = (int)(fadeDuration / stepDuration);
        float stepSize = 1.0f / nrSteps;

        SpriteRenderer[] renderers = mask1.GetComponentsInChildren<SpriteRenderer>();
        
        for (int idx = 0; idx <= nrSteps; ++idx)
        {
            foreach (SpriteRenderer spriteRenderer in renderers)
            {
                spriteRenderer.color = new Color(0f, 0f, 0f, 1f - idx*stepSize);                
            }
            yield return null;
        }
        spawnItems.active = true;
    }

    /// <summary>
    /// The camera's screen point becomes a 0..1 fraction of the screen, scaled by the parent
    /// canvas's rect. For example, (480, 270) on 1920x1080 gives (0.25, 0.25), which on an 800x600
    /// canvas becomes (200, 150).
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
    /// Each pass rebuilds the live-mob list, collects ammo until it covers the first mob's health,
    /// then attacks one mob until its health is 0. The health-zero checks spread through the loops
    /// end the sequence once the player is dead.
    /// </summary>
    IEnumerator Script()
    {
        // Loop that will clear all monsters that have spawned
        while(true)
        {
            // Checked at the start of every pass so a dead player ends the coroutine instead of
            // starting another pass.
            if (player.GetComponent<PlayerHealth>().GetHealth() == 0) { break; }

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
                // A break here only leaves the ammo loop; the check after that loop then leaves
                // the whole pass.
                if (player.GetComponent<PlayerHealth>().GetHealth() == 0) { break; }

                GameObject[] ammoLeft = null;
                while(true)
                {
                    // A dead player also ends the polling for Ammo-tagged objects, which otherwise
                    // retries every 0.2 s until one exists.
                    if (player.GetComponent<PlayerHealth>().GetHealth() == 0) { break; }

                    ammoLeft = GameObject.FindGameObjectsWithTag("Ammo");
                    if (ammoLeft != null && ammoLeft.Length > 0)
                    {
                        break;
                    }
                    yield return new WaitForSeconds(0.2f);
                }

                // Needed after polling, since ammoLeft can still be null or empty when polling
                // ended on player death.
                if (player.GetComponent<PlayerHealth>().GetHealth() == 0) { break; }

                // Teleport if there is still some left
                Vector3 ammoPos = ammoLeft[0].transform.position;
                // Prefers the last pickup found in the main camera's region, falling back to the
                // first pickup overall.
                foreach (GameObject ammo in ammoLeft)
                {
                    if (SameRegion(ammo.transform.position, mainCamera.transform.position))
                    {
                        ammoPos = ammo.transform.position;
                    }
                }
                
                if (!SameRegion(ammoPos, mainCamera.transform.position))
                {
                    if (player.GetComponent<PlayerHealth>().GetHealth() == 0) { break; }

                    yield return new WaitForSeconds(0.2f);
                    // Checked again after the wait, since the player may have died during it.
                    if (player.GetComponent<PlayerHealth>().GetHealth() == 0) { break; }

                    AdjustCamera(ammoPos);
                }
                yield return new WaitForSeconds(0.1f);
                player.Teleport(ammoPos); 
                RegisterTeleport(); 

                yield return new WaitForSeconds(0.1f);
            }
            
            if (player.GetComponent<PlayerHealth>().GetHealth() == 0) { break; }

            // x = -100 means no attack spot has been chosen yet and matches FindAttackPos's result
            // when nothing qualifies.
            Vector3 attackPos = new Vector3(-100, 0, 0);
            int mobLeftIdx = 0;
            while (mobsLeft[mobLeftIdx].GetComponent<MobHealth>().GetHealth() > 0)
            {
                // A new spot is needed before the first attack, when the target's region differs
                // from the camera's, or when player.DepressionAttached() is true.
                if (attackPos.x < 0 || !SameRegion(mobsLeft[mobLeftIdx].transform.position, mainCamera.transform.position) || player.DepressionAttached())
                {
                    // Cycles through mobs until one has a free spot, waiting 0.2 s each time the
                    // index wraps back to 0.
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
    /// Pans the minimap by feeding MinimapBehavior the minimap-camera screen point of a world
    /// position, with z set to 0.
    /// </summary>
    void AdjustCamera(Vector3 worldPos)
    {
        Vector3 cameraPos = minimap.WorldToScreenPoint(worldPos);
        cameraPos.z = 0;
        minimapBehavior.AdjustCamera(cameraPos); 
    }

    /// <summary>
    /// True when the squared difference of the two Region vectors is below 0.3, which for
    /// whole-number cells means the same cell.
    /// </summary>
    bool SameRegion(Vector3 pos1, Vector3 pos2)
    {
        return (minimapBehavior.Region(pos1) - minimapBehavior.Region(pos2)).sqrMagnitude < 0.3f;
    }
    
    /// <summary>
    /// Checks 256 grid points, 252 to 792 units above the region's lower corner in steps of 36. It
    /// skips points with a linecast hit toward the mob or inside a mob's ClickArea, and returns the
    /// farthest remaining point or the (-100, 0, 0) sentinel.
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
                    // Unity's object truth test skips list entries destroyed since the list was
                    // built, before their ClickArea is looked up.
                    if (mob && mob.transform.Find("ClickArea").GetComponent<Collider2D>().OverlapPoint(attackPos))
                    {
                        intersects = true;
                        break;
                    }
                }

                if (intersects) { continue; } // Just skip this iteration, not a valid attack pos

                if (bestAttackPos.x < 0 || (attackPos - mobPos).sqrMagnitude > (bestAttackPos - mobPos).sqrMagnitude)
                {
                    bestAttackPos = attackPos;
                }
            }
        }
        return bestAttackPos;
    }
}
