using System;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps the number of itemName-tagged objects plus pending spawns at maxItems. The prefab must
/// carry the itemName tag, or Update never sees the spawned items and keeps adding more.
/// </summary>
public class SpawnItems : MonoBehaviour
{
    public string itemName;
    public float spawnRate = 1;
    public int maxItems = 2;
    public bool active = true;
    public List<Vector2> allowedRegions = new List<Vector2>();
    public bool avoidSA;
    private bool firstUpdate = true;
    private int itemsOnTheWay;

    private MinimapBehavior minimapBehavior;
    private Boosts boostsObj;
    private Globals globals;
    private SpawnDrops spawnDrops; // Holds the instance

    /// <summary>
    /// Rejects a position the player cannot teleport to, one inside any avoided collider, or one
    /// closer than 200 units to an existing drop.
    /// </summary>
    private bool ValidSpawnPosition(Vector2 pos,
        List<Collider2D> collidersToAvoid, List<GameObject> allDrops)
    {
        if (!globals.PlayerCanTeleportGenerally(pos))
        {
            return false;
        }

        foreach (Collider2D col in collidersToAvoid)
        {
            if (col.OverlapPoint(pos))
            {
                return false;
            }
        }

        foreach (GameObject drop in allDrops)
        {
            Vector2 dropPos = drop.transform.position;
            var diff = dropPos - pos;


            if (diff.magnitude < 200.0f)
            {
                return false;
            }
        }

        return true;
    }

    private void Spawn()
    {
        // While inactive, Update still schedules a delayed attempt every spawnRate seconds, and
        // each attempt does nothing.
        if (!active)
        {
            return;
        }

        Vector2 spawnPosition = new Vector2(0, 0);
        List<Collider2D> collidersToAvoid = new List<Collider2D>();

        // Add player and all existing enemies; prepare to avoid them when randomly
        // placing the item
        List<GameObject> enemies = new List<GameObject>();
        enemies.AddRange(GameObject.FindGameObjectsWithTag("Paranoia"));
        enemies.AddRange(GameObject.FindGameObjectsWithTag("Terror"));
        if (avoidSA)
        {
            enemies.AddRange(GameObject.FindGameObjectsWithTag("SocialAnxiety"));
        }

        enemies.AddRange(GameObject.FindGameObjectsWithTag("Rejection"));
        enemies.AddRange(GameObject.FindGameObjectsWithTag("RejectionAux"));

        foreach (GameObject enemy in enemies)
        {
            // Every object with these tags must have a ClickArea child holding a Collider2D.
            Collider2D area = enemy.transform.Find("ClickArea").GetComponent<Collider2D>();

            collidersToAvoid.Add(area);
        }

        collidersToAvoid.Add(Globals.GetPlayerObject()
            .GetComponent<Collider2D>());
        List<GameObject> allDrops = spawnDrops.GetAllDrops();

        // Just a dumb constant, try to find a place a bunch of times
        for (int tries = 0; tries < 1000; tries++)
        {
            Vector2 region = new Vector2();

            if (allowedRegions.Count > 0)
            {
                System.Random rand = new System.Random(Globals.GetRndSeed());
                int index = rand.Next(allowedRegions.Count);

                region = allowedRegions[index];
            }
            else
            {
                region = minimapBehavior.RandomRegion();
            }

            Vector2 min = minimapBehavior.RegionMin(region);
            Vector2 max = minimapBehavior.RegionMax(region);

            // Keeps the item at least 100 units inside the region's edges.
            float margin = 100;
            min.x += margin;
            min.y += margin;
            max.x -= margin;
            max.y -= margin;

            spawnPosition = new Vector2(UnityEngine.Random.Range(min.x, max.x),
                UnityEngine.Random.Range(min.y, max.y));

            if (ValidSpawnPosition(spawnPosition, collidersToAvoid, allDrops))
            {
                break;
            }
        }

        GameObject newThing = Instantiate(
            Resources.Load("Prefabs/Miscellaneous/" + itemName) as GameObject,
            new Vector2(spawnPosition.x, spawnPosition.y), Quaternion.identity);
    }
    private IEnumerator DelayedSpawn()
    {
        // The pending spawn is counted at once, so later frames don't schedule another spawn for
        // the same gap.
        itemsOnTheWay++;

        yield return new WaitForSeconds(spawnRate);
        // Decremented just before Spawn creates the object synchronously, so the item is never
        // counted twice or missed.
        itemsOnTheWay--;
        Spawn();

        yield return null;
    }

    // Use this for initialization
    void Start()
    {
        globals = FindObjectOfType<Globals>();
        minimapBehavior = FindObjectOfType<MinimapBehavior>();
        boostsObj = FindObjectOfType<Boosts>();
        spawnDrops = FindObjectOfType<SpawnDrops>();
    }

    // Update is called once per frame
    void Update()
    {
        int numDropsExisting = GameObject.FindGameObjectsWithTag(itemName).Length;
        int maxDrops = maxItems;

        if (itemName == "Ammo" && PlayerPrefs.GetInt("More ammo") != 0)
        {
            // For example, maxItems 2 with MoreAmmoAmount 3 allows 5 ammo items.
            maxDrops += boostsObj.MoreAmmoAmount;
        }

        numDropsExisting += itemsOnTheWay;

        // The first frame fills every gap at once. After that, each gap waits spawnRate seconds,
        // which is a delay, not a rate per second.
        if (firstUpdate)
        {
            for (int i = numDropsExisting; i < maxDrops; i++)
            {
                Spawn();
            }

            firstUpdate = false;
        }
        else
        {
            for (int i = numDropsExisting; i < maxDrops; i++)
            {
                StartCoroutine(DelayedSpawn());
            }
        }
    }
}
