/*
 * Gathers shared game services: the pathfinding grid, minimap, main camera and audio manager, the
 * cached player object, random map positions, walkability checks for teleporting and spawning,
 * score keeping, and the stopwatch and firestorm effects on mobs. Instance methods that need the
 * grid or minimap call Initialize first, which finds those objects once and caches them. Random
 * positions are drawn from the minimap bounds and then tested against the grid, where every node
 * in a box around a point must be walkable. Static members keep caches shared across all callers.
 */
using Pathfinding;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Globals : MonoBehaviour
{
    /// <summary>
    /// Cached on the first call to IsCurrentGameEndless and shared by all instances.
    /// </summary>
    static MainScript mainObj;
    public AudioClip stopwatchClip;
    public AudioClip firestormClip;

    private GridGraph gridGraph;
    /// <summary>
    /// Set by Initialize so the scene lookups run only once; Start resets it to false.
    /// </summary>
    private bool Initialized;
    private MinimapBehavior minimapBehavior;
    private Camera mainCamera;
    private AudioManager audioManager;
    /// <summary>
    /// True for 5.1 seconds after the latest ExecuteStopwatch call; read through IsStopwatchActive.
    /// </summary>
    private bool stopwatchActive;
    /// <summary>
    /// Kept so that a new stopwatch can stop the previous timer before that timer clears the flag
    /// early.
    /// </summary>
    private Coroutine stopwatchCoroutine;

    /// <summary>
    /// One shared generator that only hands out seeds for the short-lived System.Random instances
    /// made in this class.
    /// </summary>
    private static System.Random rndSeed = new System.Random();

    // Use this for initialization
    void Start()
    {
        Initialized = false;
    }

    /// <summary>
    /// Idempotent lazy setup: finds the scene objects the instance methods depend on and caches
    /// them, and returns at once on repeated calls.
    /// </summary>
    public void Initialize()
    {
        if (Initialized)
        {
            return;
        }

        // Find grid as its graph[0]
        gridGraph = (GridGraph)FindObjectOfType<AstarPath>().graphs[0];
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        mainCamera = GameObject.Find("Main camera").GetComponent<Camera>();
        audioManager = FindObjectOfType<AudioManager>();
        Initialized = true;
    }

    /// <summary>
    /// Static cache of the chosen player; Unity's null check is also true once the cached object
    /// has been destroyed, which makes the lookup run again.
    /// </summary>
    private static GameObject player = null;

    public static GameObject GetPlayerObject()
    {
        if (player == null)       // Only need to do this once.
        {
            // Both players are looked up before either is deactivated, because GameObject.Find
            // returns only active objects.
            GameObject player_male = GameObject.Find("Player");
            GameObject player_female = GameObject.Find("PlayerFem");

            // Any Gender value other than Male, including a missing key, selects the female
            // player; the unused player is deactivated.
            if (PlayerPrefs.GetString("Gender") == "Male")
            {
                player = player_male;
                player_female.SetActive(false);
            }
            else
            {
                player = player_female;
                player_male.SetActive(false);
            }
        }

        return player;
    }

    /// <summary>
    /// Each call draws a new seed from the shared generator, so each fresh System.Random starts
    /// from its own seed.
    /// </summary>
    public static int GetRndSeed()
    {
        return rndSeed.Next();
    }

    /// <summary>
    /// Draws a uniform point within the minimap bounds; if it lies farther than radius from
    /// position, it is replaced by a point in the same direction at a random fraction of radius.
    /// Example: position (0,0), radius 100, sample (300,400) is 500 away, so the result is
    /// (0.6,0.8) * 100 * r, which gives (30,40) for r = 0.5. The Vector2 result becomes a Vector3
    /// with z = 0.
    /// </summary>
    public Vector3 GetRandomPosition(Vector3 position, float radius)
    {
        Initialize();

        Vector2 mapmin = minimapBehavior.MapMin();
        Vector2 mapmax = minimapBehavior.MapMax();
        System.Random rnd = new System.Random( GetRndSeed() );
        double x = mapmin.x + (mapmax.x - mapmin.x) * rnd.NextDouble();
        double y = mapmin.y + (mapmax.y - mapmin.y) * rnd.NextDouble();

        // Make sure the position is within the range.
        Vector2 pos = new Vector2((float)x, (float)y);
        Vector2 d = pos - (Vector2)position;
        if (System.Math.Sqrt(d.sqrMagnitude) > radius)
        {
            pos = (Vector2)position + d.normalized * radius * (float)rnd.NextDouble(); 
        }

        return pos;
    }

    public Vector3 GetRandomPositionInRegion(Vector2 region)
    {
        Initialize();

        // The region is shrunk by 200 units on every side before sampling, so a region from (0,0)
        // to (1000,1000) yields points from (200,200) to (800,800).
        Vector2 mapmin = minimapBehavior.RegionMin(region) + new Vector2(200.0f, 200.0f);
        Vector2 mapmax = minimapBehavior.RegionMax(region) - new Vector2(200.0f, 200.0f);
        System.Random rnd = new System.Random( GetRndSeed() );
        double x = mapmin.x + (mapmax.x - mapmin.x) * rnd.NextDouble();
        double y = mapmin.y + (mapmax.y - mapmin.y) * rnd.NextDouble();

        Vector2 pos = new Vector2((float)x, (float)y);
        return pos;
    }

    /// <summary>
    /// Returns a uniform point over the whole minimap area, with z = 0.
    /// </summary>
    public Vector3 GetRandomPosition()
    {
        Initialize();

        Vector2 mapmin = minimapBehavior.MapMin();
        Vector2 mapmax = minimapBehavior.MapMax();
        System.Random rnd = new System.Random( GetRndSeed() );
        double x = mapmin.x + (mapmax.x - mapmin.x) * rnd.NextDouble();
        double y = mapmin.y + (mapmax.y - mapmin.y) * rnd.NextDouble();

        Vector2 pos = new Vector2((float)x, (float)y);
        return pos;
    }

    /// <summary>
    /// Returns true only if the player's collider, moved so that its transform would sit at
    /// destination, lies wholly inside the main camera view, and every grid node under the
    /// PlacementBounds box at destination is walkable.
    /// </summary>
    public bool PlayerCanTeleportInMainView(Vector2 destination)
    {
        Initialize();

        // Check that the destination is in main camera view.
        Vector3 viewportmin = mainCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
        // The viewport corners at depth 0 give the visible world rectangle.
        Vector3 viewportmax = mainCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0.0f));
        Bounds viewport = new Bounds((viewportmin + viewportmax) / 2.0f, viewportmax - viewportmin);
        // A very large z extent makes the containment test depend on x and y only.
        viewport.extents = new Vector3(viewport.extents.x, viewport.extents.y, 10000.0f);

        GameObject player = Globals.GetPlayerObject();

        // Check that the bounding box of the player around the destination is in opaque parts of the map.
        Bounds playerbounds = player.GetComponent<Collider2D>().bounds;
        // The collider's offset from the transform is kept, so the box lands where the collider
        // would be after the transform moves to destination.
        Vector3 diff = playerbounds.center - player.transform.position;
        Vector3 newpos = new Vector3(destination.x + diff.x, 
                                     destination.y + diff.y, 
                                     0.0f);
        // Because this box is axis-aligned, testing its two corners against the view box is enough
        // to show that the whole box lies inside.
        Bounds p = new Bounds(newpos, new Vector3(playerbounds.size.x, playerbounds.size.y, 1000.0f));

        // Player must be within main camera viewport.
        if (! (viewport.Contains(p.min) && viewport.Contains(p.max)) )
        {
            return false;
        }

        // We use the placement bounds to check if placement is legal.
        Bounds placeBounds = player.transform.Find("PlacementBounds").GetComponent<Collider2D>().bounds;
        diff = placeBounds.center - player.transform.position;
        Bounds placeBox = new Bounds(new Vector3(destination.x + diff.x, 
                                           destination.y + diff.y, 
                                           0.0f), new Vector3(placeBounds.size.x, 
                                                              placeBounds.size.y, 
                                                              1000.0f));

        // When no nodes fall inside the box, the loop is skipped and the method returns true.
        List<GraphNode> nodesInside = gridGraph.GetNodesInRegion( placeBox );
        foreach (GraphNode n in nodesInside)
        {
            if (!n.Walkable)
                return false;
        }
            
        return true;
    }

    // Will not check for being inside the main cam (since the cam will be teleported after player movement).
    public bool PlayerCanTeleportGenerally(Vector2 destination)
    {
        Initialize();

        // We use the placement bounds to check if placement is legal.
        Bounds placeBounds = Globals.GetPlayerObject().transform.Find("PlacementBounds").GetComponent<Collider2D>().bounds;
        // Runs the same placement test as the second half of PlayerCanTeleportInMainView, without
        // the camera view check.
        Vector3 diff = placeBounds.center - Globals.GetPlayerObject().transform.position;
        Bounds placeBox = new Bounds(new Vector3(destination.x + diff.x, 
            destination.y + diff.y, 
            0.0f), new Vector3(placeBounds.size.x, 
                placeBounds.size.y, 
                1000.0f));

        // Check that there are no nodes (unopaque parts of the map) in few the bounding box around the destination.
        List<GraphNode> nodesInside = gridGraph.GetNodesInRegion( placeBox );
        foreach (GraphNode n in nodesInside)
        {
            if (!n.Walkable)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Tries up to 1000 samples from GetRandomPosition(position, radius) and returns the first one
    /// whose surrounding box is all walkable; after 1000 failures the last sample is returned
    /// unchecked.
    /// </summary>
    public Vector3 GetFreeRandomPosition(Vector3 position, float radius)
    {
        Initialize();

        Vector3 pos = position;
        for (int i=0; i<1000; i++)
        {
            pos = GetRandomPosition(position, radius);

            // The box is two nodes wide, reaching one node size to each side of pos; with nodeSize
            // 10 that is a 20 by 20 square.
            Bounds box = new Bounds(pos, new Vector3(gridGraph.nodeSize*2.0f, gridGraph.nodeSize*2.0f, 1000.0f));
            List<GraphNode> nodesInside = gridGraph.GetNodesInRegion( box );

            // All the nodes around the position must be walkable for the position to be freee.
            bool isFree = true;
            // The loop does not stop at the first blocked node, but any blocked node clears
            // isFree.
            foreach (GraphNode n in nodesInside)
            {
                if (! n.Walkable)
                    isFree = false;
            }

            // Found a free position.
            if (isFree)
            {
                return pos;
            }
        }

        // Could not find a free position, return last try.
        return pos;
    }

    /// <summary>
    /// Runs the same search as above but samples inside region; position is only the fallback value
    /// and is replaced on the first try.
    /// </summary>
    public Vector3 GetFreeRandomPositionInRegion(Vector2 region, Vector3 position)
    {
        Initialize();

        Vector3 pos = position;
        for (int i=0; i<1000; i++)
        {
            pos = GetRandomPositionInRegion(region);

            Bounds box = new Bounds(pos, new Vector3(gridGraph.nodeSize*2.0f, gridGraph.nodeSize*2.0f, 1000.0f));
            List<GraphNode> nodesInside = gridGraph.GetNodesInRegion( box );

            // All the nodes around the position must be walkable for the position to be freee.
            bool isFree = true;
            foreach (GraphNode n in nodesInside)
            {
                if (! n.Walkable)
                    isFree = false;
            }

            // Found a free position.
            if (isFree)
            {
                return pos;
            }
        }

        // Could not find a free position, return last try.
        return pos;
    }

    /// <summary>
    /// Unlike the other free-position searches, this one uses PositionIsFree, which also rejects
    /// spots near the map edge.
    /// </summary>
    public Vector3 GetFreeRandomPosition()
    {
        Initialize();

        Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
        for (int i=0; i<1000; i++)
        {
            pos = GetRandomPosition();
            if (PositionIsFree(pos))
                return pos;
        }

        // Could not find a free position, return last try.
        return pos;
    }

    /// <summary>
    /// Does not call Initialize, so gridGraph must already be set by an earlier call to one of the
    /// other instance methods.
    /// </summary>
    public bool PositionIsFree(Vector3 pos)
    {
        // Check if the spot contains acceptable areas only.
        Bounds box = new Bounds(pos, new Vector3(gridGraph.nodeSize*2.0f, gridGraph.nodeSize*2.0f, 1000.0f));

        // Mobs cannot be placed along map edge.
        if ((box.min.x <= 0.0f) || (box.min.y <= 0.0f) || (box.max.x >= 3240.0f) || (box.max.y >= 3240.0f))
        {
            // Any box touching or crossing 0 or 3240 on either axis is rejected here, before the
            // grid is queried.
            return false;
        }

        List<GraphNode> nodesInside = gridGraph.GetNodesInRegion( box );

        // All the nodes around the position must be walkable for the position to be freee.
        foreach (GraphNode n in nodesInside)
        {
            if (! n.Walkable)
                return false;
        }

        // Free.
        return true;
    }

    /// <summary>
    /// Spawns the pooled Splash object from the Main pool at pos, with z forced to 0.
    /// </summary>
    public static void Splash(Vector3 pos)
    {
        PoolManager.Pools["Main"].Spawn("Splash", (Vector3)new Vector2(pos.x, pos.y), Quaternion.identity);
    }

    /// <summary>
    /// Returns a uniform float in [min, max); for min 2, max 6 and a draw of 0.25, the result is 3.
    /// </summary>
    public static float RndValBetween(float min, float max)
    {
        System.Random rnd = new System.Random( GetRndSeed() );
        return min + (float)((max - min) * rnd.NextDouble());
    }

    /// <summary>
    /// Reads, adds and writes back the stored score; a missing key reads as 0, and a negative score
    /// lowers the total.
    /// </summary>
    public static void AddScore(int score)
    {
        int currentScore = PlayerPrefs.GetInt("CurrentScore");
        currentScore += score;
        PlayerPrefs.SetInt("CurrentScore", currentScore);
    }

    /// <summary>
    /// Calls Freeze on every live instance of each listed mob, spawner, ammo, projectile and wave
    /// type, plays the stopwatch sound and restarts the 5.1 second active window.
    /// </summary>
    public void ExecuteStopwatch()
    {
        DepressionAI[] depressions = FindObjectsOfType<DepressionAI>();
        foreach (DepressionAI d in depressions)
        {
            d.Freeze();
        }

        SocialAnxietyAI[] socs = FindObjectsOfType<SocialAnxietyAI>();
        foreach (SocialAnxietyAI s in socs)
        {
            s.Freeze();
        }

        AngerAI[] angers = FindObjectsOfType<AngerAI>();
        foreach (AngerAI a in angers)
        {
            a.Freeze();
        }

        TerrorAI[] miniterrors = FindObjectsOfType<TerrorAI>();
        foreach (TerrorAI a in miniterrors)
        {
            a.Freeze();
        }

        TerrorHiveMind[] terrors = FindObjectsOfType<TerrorHiveMind>();
        foreach (TerrorHiveMind a in terrors)
        {
            a.Freeze();
        }

        ParanoiaAI[] paranoias = FindObjectsOfType<ParanoiaAI>();
        foreach (ParanoiaAI a in paranoias)
        {
            a.Freeze();
        }

        RejectionAuxAI[] rejectionAuxs = FindObjectsOfType<RejectionAuxAI>();
        foreach (RejectionAuxAI a in rejectionAuxs)
        {
            a.Freeze();
        }

        RejectionAI[] rejections = FindObjectsOfType<RejectionAI>();
        foreach (RejectionAI a in rejections)
        {
            a.Freeze();
        }

        MobSpawner[] spawners = FindObjectsOfType<MobSpawner>();
        foreach (MobSpawner s in spawners)
        {
            s.Freeze();
        }

        Ammo[] ammos = FindObjectsOfType<Ammo>();
        foreach (Ammo a in ammos)
        {
            a.Freeze();
        }

        Projectile[] projectiles = FindObjectsOfType<Projectile>();
        foreach (Projectile p in projectiles)
        {
            p.Freeze();
        }

        RejectionWave[] waves = FindObjectsOfType<RejectionWave>();
        foreach (RejectionWave w in waves)
        {
            w.Freeze();
        }

        audioManager.PlayPositionIndependentClip(stopwatchClip);

        // Stopping the old timer means a second stopwatch within 5.1 seconds extends the window
        // instead of being cut short by the first timer.
        if (stopwatchCoroutine != null)
        {
            StopCoroutine(stopwatchCoroutine);
        }
        stopwatchCoroutine = StartCoroutine(HandleStopwatchActivationDeactivation());
    }

    public bool IsStopwatchActive()
    {
        return stopwatchActive;
    }

    /// <summary>
    /// Uses scaled time, so the 5.1 second window stretches or halts with Time.timeScale.
    /// </summary>
    IEnumerator HandleStopwatchActivationDeactivation()
    {
        stopwatchActive = true;

        yield return new WaitForSeconds(5.1f);

        stopwatchActive = false;
    }

    /// <summary>
    /// Collects the GameObjects of six mob types and explodes each one whose MobExpiration reports
    /// it has not expired; every collected object must carry both MobExpiration and Explodable.
    /// </summary>
    public void ExecuteFirestorm()
    {
        List<GameObject> allMobs = new List<GameObject>();

        DepressionAI[] depressions = FindObjectsOfType<DepressionAI>();
        foreach (DepressionAI d in depressions)
        {
            allMobs.Add(d.gameObject);
        }

        SocialAnxietyAI[] socs = FindObjectsOfType<SocialAnxietyAI>();
        foreach (SocialAnxietyAI s in socs)
        {
            allMobs.Add(s.gameObject);
        }

        AngerAI[] angers = FindObjectsOfType<AngerAI>();
        foreach (AngerAI a in angers)
        {
            allMobs.Add(a.gameObject);
        }

        TerrorAI[] miniterrors = FindObjectsOfType<TerrorAI>();
        foreach (TerrorAI a in miniterrors)
        {
            allMobs.Add(a.gameObject);
        }

        ParanoiaAI[] paranoias = FindObjectsOfType<ParanoiaAI>();
        foreach (ParanoiaAI a in paranoias)
        {
            allMobs.Add(a.gameObject);
        }

        RejectionAuxAI[] rejectionAuxs = FindObjectsOfType<RejectionAuxAI>();
        foreach (RejectionAuxAI a in rejectionAuxs)
        {
            allMobs.Add(a.gameObject);
        }

        foreach (GameObject o in allMobs)
        {
            if (! o.GetComponent<MobExpiration>().Expired())
            {
                // Explode each mob
                o.GetComponent<Explodable>().Explode();
            }
        }

        audioManager.PlayPositionIndependentClip(firestormClip);
    }

    /// <summary>
    /// Unity's bool conversion on mainObj gives false when no MainScript was found or it has been
    /// destroyed, so a scene without one counts as not endless.
    /// </summary>
    public static bool IsCurrentGameEndless()
    {
        if (mainObj == null)
        {
            mainObj = FindObjectOfType<MainScript>();
        }

        return mainObj && mainObj.endless;
    }
}
