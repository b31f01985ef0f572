/*
 * Places a portal on a walkable spot in a minimap region away from the player, plays its appear,
 * loop and disappear sounds alongside its animation, and pushes pickups off itself. Start finds
 * the minimap, the first A* grid graph and the Globals object, then launches FindSpots, which
 * spreads searches over frames to fill a cache with one spot per region. Appear later reads that
 * cache through FindSpot. SetFinishedAppearing, StartDisappearingSound and SetFinishedDisappearing
 * are public setters, and callers poll FinishedAppearing and FinishedDisappearing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class PlayerPortal : MonoBehaviour
{
    public float appearTime;
    public float disappearTime = 1f;
    public AudioClip appearSound;
    public AudioClip loopSound;
    public AudioClip disappearSound;

    bool finishedAppearing;
    bool finishedDisappearing;

    MinimapBehavior minimapBehavior;
    GridGraph gridGraph;
    GameObject player;

    Animator Anim;

    /// <summary>
    /// Maps region coordinates to a found spot, where the zero vector means no spot has been found
    /// yet, so a spot exactly at the world origin reads as not found.
    /// </summary>
    Dictionary<Vector2, Vector2> Spots;

    Globals globals;

    public void StartAppearing ()
    {
        StartCoroutine(Appear());
    }

    public void StartAppearingAnimation ()
    {
        Anim.SetTrigger("Appear");
    }
    
    /// <summary>
    /// Tries up to nrTries random points in the region, one per frame, and stores the first point
    /// whose collider-sized box covers only walkable grid nodes.
    /// </summary>
    IEnumerator FindSpotInRegion(Vector2 region, Bounds bounds, int nrTries)
    {
        if (Spots[region] != new Vector2(0, 0))
        {
            yield break;
        }

        Vector2 bounds2d = new Vector2(bounds.size.x, bounds.size.y);

        // Shrinking the region by half the collider size on each side keeps the whole portal
        // inside the region.
        Vector2 rMin = minimapBehavior.RegionMin(region);
        rMin += bounds2d / 2;

        Vector2 rMax = minimapBehavior.RegionMax(region);
        rMax -= bounds2d / 2;

        for (int idx = 0; idx < nrTries; idx++)
        {
            // A new generator is seeded from Globals on each try, so the point drawn depends
            // wholly on that seed.
            System.Random rnd = new System.Random(Globals.GetRndSeed());

            double rndX = rMin.x + ((rMax.x - rMin.x) * rnd.NextDouble());
            double rndY = rMin.y + ((rMax.y - rMin.y) * rnd.NextDouble());
            Vector2 rndPt = new Vector2((float)rndX, (float)rndY);

            // The large z depth lets the box reach grid nodes regardless of their z.
            Bounds movedBounds = new Bounds(rndPt, new Vector3(bounds.size.x, bounds.size.y, 1000.0f));
            List<GraphNode> nodes = gridGraph.GetNodesInRegion(movedBounds);
            bool goodPosition = true;
            foreach (GraphNode g in nodes)
            {
                if (!g.Walkable)
                {
                    goodPosition = false;
                    break;
                }
            }

            if (goodPosition)
            {
                Spots[region] = rndPt;
                yield break;
            }

            // Waiting a frame between tries spreads the node queries over time.
            yield return null;
        }
    }
    
    /// <summary>
    /// Runs up to 100 passes over all regions; a region that already has a spot returns at once, so
    /// later passes only retry the empty ones.
    /// </summary>
    IEnumerator FindSpots()
    {
        Spots = new Dictionary<Vector2, Vector2>();

        List<Vector2> regions = minimapBehavior.GetAllRegions();
        foreach (Vector2 r in regions)
        {
            Spots[r] = new Vector2(0, 0);
        }

        Bounds bounds = GetComponent<Collider2D>().bounds;

        for (int idx = 0; idx < 100; idx++)
        {
            foreach (Vector2 region in regions)
            {
                // Yielding the nested enumerator makes Unity run it to completion before moving on
                // to the next region.
                yield return FindSpotInRegion(region, bounds, 10);
            }
        }
    }

    /// <summary>
    /// Prefers the first cached spot in any region other than the player's, then the spot in the
    /// player's own region, and finally falls back to the player's position.
    /// </summary>
    Vector2 FindSpot()
    {
        Vector3 playerPosition = Globals.GetPlayerObject().transform.position;
        Vector2 currentRegion = minimapBehavior.Region(playerPosition);

        // Coordinates outside 0 to 2 on either axis fall back to region (0,0).
        if (currentRegion.x < 0 || currentRegion.y < 0 || currentRegion.x > 2 || currentRegion.y > 2)
        {
            currentRegion = new Vector2(0, 0);
        }

        List<Vector2> regions = minimapBehavior.GetAllRegions();
        foreach (Vector2 r in regions)
        {
            if (r != currentRegion)
            {
                if (Spots[r] != new Vector2(0, 0))
                {
                    return Spots[r];
                }
            }
        }

        if (Spots[currentRegion] != new Vector2(0, 0))
        {
            return Spots[currentRegion];
        }

        return playerPosition;
    }

    IEnumerator Appear()
    {
        // The spot is chosen only after the delay, which gives FindSpots that long to fill the
        // cache.
        yield return new WaitForSeconds(appearTime);

        Anim.SetTrigger("Appear");
        transform.position = FindSpot();

        GetComponent<AudioSource>().PlayOneShot(appearSound);
    }

    public void SetFinishedAppearing ()
    {
        // The guard keeps repeated calls from restarting the loop sound.
        if (!finishedAppearing)
        {
            GetComponent<AudioSource>().loop = true;
            GetComponent<AudioSource>().clip = loopSound;
            GetComponent<AudioSource>().Play();

            finishedAppearing = true;
        }
    }

    public bool FinishedAppearing ()
    {
        return finishedAppearing;
    }

    /// <summary>
    /// The wait does not flag completion itself; finishedDisappearing is set only through
    /// SetFinishedDisappearing.
    /// </summary>
    IEnumerator Disappear ()
    {
        Anim.SetTrigger("Disappear");

        yield return new WaitForSeconds(disappearTime);

        yield break;
    }
    
    public void StartDisappearingSound ()
    {
        GetComponent<AudioSource>().Stop();
        GetComponent<AudioSource>().loop = false;
        GetComponent<AudioSource>().PlayOneShot(disappearSound);
    }

    public void StartDisappearing ()
    {
        StartCoroutine(Disappear());
    }

    public void SetFinishedDisappearing ()
    {
        finishedDisappearing = true;
    }

    public bool FinishedDisappearing ()
    {
        return finishedDisappearing;
    }

    private void Awake ()
    {
        // Fetching the Animator in Awake lets StartAppearingAnimation work even when it is called
        // before Start.
        Anim = GetComponent<Animator>();
    }

    void Start ()
    {
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        gridGraph = (GridGraph)FindObjectOfType<AstarPath>().graphs[0];
        player = Globals.GetPlayerObject();

        globals = FindObjectOfType<Globals>();

        StartCoroutine(FindSpots());
    }

    /// <summary>
    /// Each frame checks what overlaps the portal collider, triggers included: ammo is deactivated,
    /// while resources and health pickups are moved to a free random position from Globals.
    /// </summary>
    private void Update()
    {
        ContactFilter2D cf = new ContactFilter2D();
        cf.useTriggers = true;
        // At most 100 overlaps are reported per frame.
        Collider2D[] colliders = new Collider2D[100];

        int result = GetComponent<Collider2D>().OverlapCollider(cf, colliders);
        for (int i = 0; i < result; i++)
        {
            Collider2D overlap = colliders[i];
            if (!overlap.gameObject.activeSelf)
            {
                return;
            }

            if (overlap.tag == "Ammo")
            {
                overlap.gameObject.SetActive(false);
            }

            if (overlap.tag == "Resource")
            {
                overlap.transform.position = globals.GetFreeRandomPosition();
            }

            if (overlap.tag == "Health")
            {
                overlap.transform.position = globals.GetFreeRandomPosition();
            }
        }
    }

    /// <summary>
    /// True when the destination point lies inside the portal's collider.
    /// </summary>
    public bool CloseEnough (Vector2 destination)
    {
        return GetComponent<Collider2D>().OverlapPoint(destination);
    }

    public Vector2 InsidePosition ()
    {
        return transform.position;
    }
}
