/*
 * Turns a mob death into item drops: RegisterDeath rolls each drop type against a percentage rate,
 * picks that many spawn points and instantiates the matching prefabs. Resource drops occur only
 * outside endless mode, and boost and consumable drops only in it. Health drops are refused once
 * the player's health plus health already lying around reaches the cap. Each drop made here is
 * tracked, and in endless mode new drops keep clear of tracked drops, ammo and the player. A death
 * may also start a chain-reaction Boom and, in endless mode, add score.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnDrops : MonoBehaviour {
    /// <summary>
    /// Rates are percentages compared against a roll from 0 to 100.
    /// </summary>
    public float DepressionHealthDropRate;
    public float DepressionResourceDropRate;
    public int DepressionResourceDropAmount;
    public float DepressionBoostDropRate;
    public float DepressionConsumableDropRate;
    public float SocialAnxietyHealthDropRate;
    public float SocialAnxietyResourceDropRate;
    public int SocialAnxietyResourceDropAmount;
    public float SocialAnxietyBoostDropRate;
    public float SocialAnxietyConsumableDropRate;
    public float AngerHealthDropRate;
    public float AngerResourceDropRate;
    public int AngerResourceDropAmount;
    public float AngerBoostDropRate;
    public float AngerConsumableDropRate;
    public float TerrorHealthDropRate;
    public float TerrorResourceDropRate;
    public int TerrorResourceDropAmount;
    public float TerrorBoostDropRate;
    public float TerrorConsumableDropRate;
    public float ParanoiaHealthDropRate;
    public float ParanoiaResourceDropRate;
    public int ParanoiaResourceDropAmount;
    public float ParanoiaBoostDropRate;
    public float ParanoiaConsumableDropRate;

    private Boosts boostsObj;
    /// <summary>
    /// World-unit offset of the two drop points used outside endless mode.
    /// </summary>
    private float DropRadius = 100;
    private Globals globals;
    private MainScript mainScript;
    private Camera mainCamera;
    private PlayerHealth playerHealth;
    /// <summary>
    /// Drops spawned here; pruned of destroyed or inactive objects whenever GetAllDrops runs.
    /// </summary>
    List<GameObject> allDrops = new List<GameObject>();

    public void Start() {
        playerHealth = Globals.GetPlayerObject().GetComponent<PlayerHealth>();
        boostsObj = FindObjectOfType<Boosts>();
        globals = FindObjectOfType<Globals>();
        mainScript = FindObjectOfType<MainScript>();
        mainCamera = GameObject.Find("Main camera").GetComponent<Camera>();
    }

    /// <summary>
    /// True when any point lies strictly closer than dist, with z ignored.
    /// </summary>
    bool PointsAreCloseIn2D(List<Vector3> pts, Vector3 refPt, double dist) {
        Vector2 rpt = refPt;
        foreach (Vector3 avoidPt in pts) {
            Vector2 ap = avoidPt;
            if ((ap - rpt).magnitude < dist) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gathers the points new drops must avoid: live tracked drops, every Ammo object and the
    /// player.
    /// </summary>
    List<Vector3> GetPositionsToAvoid() {
        List<Vector3> posToAvoid = new List<Vector3>();
        List<GameObject> allDrops = GetAllDrops();
        foreach (var drop in allDrops) {
            posToAvoid.Add(drop.transform.position);
        }
        Ammo[] ammoObjs = FindObjectsOfType<Ammo>();
        foreach (var ammo in ammoObjs) {
            posToAvoid.Add(ammo.transform.position);
        }
        posToAvoid.Add(Globals.GetPlayerObject().transform.position);
        return posToAvoid;
    }

    /// <summary>
    /// Scans rings of radius 0, 300, … 2700 around center in 10-degree steps and keeps points that
    /// are free and at least 300 units from avoided points and from each other. For two positions
    /// the center comes first, its repeats at radius 0 are rejected, and center + (0, 300) follows.
    /// Any shortfall is filled with the center itself.
    /// </summary>
    List<Vector3> FindFreePositionsAround(Vector3 center, int nrPositions) {
        List<Vector3> freePositions = new List<Vector3>();
        // Asking for zero returns the empty list without scanning.
        if (nrPositions == freePositions.Count) {
            return freePositions;
        }
        List<Vector3> posToAvoid = GetPositionsToAvoid();

        float dist = 300.0f;
        float dist_step = dist;
        float range = 3000;
        float angle = 10;

        for (var r = 0.0f; r < range; r += dist_step) {
            for (float alpha = 0; alpha < 360; alpha += angle) {
                Vector3 pos = new Vector3(0.0f, r, 0.0f);
                pos = Quaternion.Euler(0, 0, alpha) * pos;
                Vector3 newPos = center + pos;
                if (!globals.PositionIsFree(newPos)) {
                    continue;
                }
                if (PointsAreCloseIn2D(posToAvoid, newPos, dist)) {
                    continue;
                }
                if (PointsAreCloseIn2D(freePositions, newPos, dist)) {
                    continue;
                }
                freePositions.Add(newPos);

                if (freePositions.Count >= nrPositions) {
                    return freePositions;
                }
            }
        }

        int nrMissingPositions = nrPositions - freePositions.Count;
        for (int i = 0; i < nrMissingPositions; ++i) {
            freePositions.Add(center);
        }

        return freePositions;
    }

    /// <summary>
    /// scoreDrop only matters in endless mode; the social anxiety mob passes its max health.
    /// </summary>
    public void RegisterDeath(GameObject mob,
        float healthDropRate,
        float resourceDropRate,
        int resourceDropAmount,
        int scoreDrop,
        float boostDropRate,
        float consumableDropRate
        ) {
        Vector3 pos = mob.transform.position;

        bool healthIsDropped = HealthIsDropped(healthDropRate);
        bool resourceIsDropped = ResourceIsDropped(resourceDropRate);
        bool boostIsDropped = BoostIsDropped(boostDropRate);
        bool consumableIsDropped = ConsumableIsDropped(consumableDropRate);

        List<Vector3> positions = new List<Vector3>();
        // Counting first lets placement ask for exactly as many points as there are drops.
        int nrDrops = 0;
        if (healthIsDropped) nrDrops++;
        if (resourceIsDropped) nrDrops++;
        if (boostIsDropped) nrDrops++;
        if (consumableIsDropped) nrDrops++;
        List<Vector3> freePositions = new List<Vector3>();
        if (mainScript.endless) {
            freePositions = FindFreePositionsAround(pos, nrDrops);
        } else {
            // Only health and resource drops can occur here, so two points suffice. With fewer
            // than two drops both are the mob's position; otherwise they sit DropRadius away on
            // opposite sides along a random direction, each swapped for a random free point nearby
            // if blocked.
            Vector3 posLeft = pos;
            Vector3 posRight = pos;
            if (nrDrops > 1) {
                System.Random rnd = new System.Random(Globals.GetRndSeed());
                Vector3 left = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0.0f);
                left.Normalize();
                posLeft = pos + left * DropRadius;
                posRight = pos - left * DropRadius;
                if (!globals.PositionIsFree(posLeft)) {
                    posLeft = globals.GetFreeRandomPosition(pos, DropRadius);
                }
                if (!globals.PositionIsFree(posRight)) {
                    posRight = globals.GetFreeRandomPosition(pos, DropRadius);
                }
            }
            freePositions.Add(posLeft);
            freePositions.Add(posRight);
        }
        // counter hands out points in the fixed order health, resource, boost, consumable, one per
        // rolled drop.
        int counter = 0;
        if (healthIsDropped) {
            InstantiateHealthDrop(freePositions[counter++]);
        }
        if (resourceIsDropped) {
            GameObject resourceDrop = InstantiateResourceDrop(freePositions[counter++]);
            resourceDrop.GetComponent<Resource>().amount = resourceDropAmount;
        }
        if (boostIsDropped) {
           GameObject boostDrop = InstantiateBoostDrop(freePositions[counter++]);
            boostDrop.GetComponent<BoostDrop>().Initialize();
        }
        if (consumableIsDropped) {
            // A separate draw picks evenly between firestorm and stopwatch.
            System.Random rnd = new System.Random(Globals.GetRndSeed());
            if (rnd.NextDouble() < 0.5) {
                InstantiateFirestormDrop(freePositions[counter++]);
            } else {
                InstantiateStopwatchDrop(freePositions[counter++]);
            }
        }

        // With the Boom boost on and a mob able to chain, a BoomPercent chance spawns a Boom
        // started from this mob.
        if (PlayerPrefs.GetInt("Boom") != 0 && mob.GetComponent<Explodable>().CanGenerateChainReaction()) {
            System.Random rnd = new System.Random(Globals.GetRndSeed());
            if (rnd.NextDouble() * 100 < boostsObj.BoomPercent) {
                var go = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + "Boom"), pos, Quaternion.identity);
                go.GetComponent<Boom>().SetStartMob(mob);
            }
        }

        // Endless mode adds the mob's value to the score and shows it as floating text over its
        // HitArea bounds.
        if (mainScript.endless) {
            Globals.AddScore(scoreDrop);
            mainScript.ShowFloatingText("ScoreChange", scoreDrop, pos, mob.transform.Find("HitArea").GetComponent<Collider2D>().bounds);
        }
    }

    /// <summary>
    /// Refuses a drop when health plus health drops on the ground reaches the cap: maxHealth, or
    /// maxHealth + 1 once Shield 1 is bought, where an active shield counts as one more. With max
    /// 3, health 2 and one drop lying around, the sum is 3, so there is no drop without the shield.
    /// Otherwise More health raises the rate, 10 with 50 percent becoming 15.
    /// </summary>
    bool HealthIsDropped(float healthDropRate) {
        int existingHealthDrops = GameObject.FindGameObjectsWithTag("Health").Length;
        if (PlayerPrefs.GetInt("Bought Shield 1") == 1) {
            int plannedHealth = playerHealth.GetHealth() + existingHealthDrops;
            if (PlayerPrefs.GetInt("Shield 1") == 1) {
                plannedHealth++;
            }
            if (plannedHealth >= playerHealth.maxHealth + 1) {
                return false;
            }
        } else {
            int plannedHealth = playerHealth.GetHealth() + existingHealthDrops;
            if (plannedHealth >= playerHealth.maxHealth) {
                return false;
            }
        }

        if (PlayerPrefs.GetInt("More health") != 0) {
            healthDropRate += boostsObj.MoreHealthPercent / 100f * healthDropRate;
        }
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        double v = rnd.NextDouble() * 100;
        return v < healthDropRate;
    }

    /// <summary>
    /// Never drops in endless mode; More money raises the rate the same way More health does.
    /// </summary>
    bool ResourceIsDropped(float resourceDropRate) {
        if (mainScript.endless) {
            return false;
        }
        if (PlayerPrefs.GetInt("More money") != 0) {
            resourceDropRate += boostsObj.MoreMoneyPercent / 100f * resourceDropRate;
        }
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        double v = rnd.NextDouble() * 100;
        return v < resourceDropRate;
    }

    /// <summary>
    /// Boost and consumable drops exist only in endless mode.
    /// </summary>
    bool BoostIsDropped(float boostDropRate) {
        if (!mainScript.endless) {
            return false;
        }
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        double v = rnd.NextDouble() * 100;
        return v < boostDropRate;
    }

    bool ConsumableIsDropped(float consumableDropRate) {
        if (!mainScript.endless) {
            return false;
        }
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        double v = rnd.NextDouble() * 100;
        return v < consumableDropRate;
    }

    /// <summary>
    /// Each instantiate helper records its drop in allDrops so later placements avoid it.
    /// </summary>
    public GameObject InstantiateBoostDrop(Vector3 pos) {
        var go = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + "BoostDrop"), pos, Quaternion.identity);
        allDrops.Add(go);
        return go;
    }

    public GameObject InstantiateHealthDrop(Vector3 pos) {
        var go = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + "HealthDrop"), pos, Quaternion.identity);
        allDrops.Add(go);
        return go;
    }

    public GameObject InstantiateResourceDrop(Vector3 pos) {
        var go = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + "ResourceDrop"), pos, Quaternion.identity);
        allDrops.Add(go);
        return go;
    }

    public GameObject InstantiateFirestormDrop(Vector3 pos) {
        var go = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + "FirestormDrop"), pos, Quaternion.identity);
        allDrops.Add(go);
        return go;
    }

    public GameObject InstantiateStopwatchDrop(Vector3 pos) {
        var go = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/" + "StopwatchDrop"), pos, Quaternion.identity);
        allDrops.Add(go);
        return go;
    }

    /// <summary>
    /// Keeps only drops that still exist and are active, so destroyed or deactivated ones stop
    /// blocking placement.
    /// </summary>
    void RemoveInactiveDropsFromAllDrops() {
        List<GameObject> activeDrops = new List<GameObject>();
        foreach (var obj in allDrops) {
            if (obj == null) continue;
            if (!obj.activeSelf) continue;
            activeDrops.Add(obj);
        }
        allDrops = activeDrops;
    }

    /// <summary>
    /// Returns the tracked list itself, not a copy.
    /// </summary>
    public List<GameObject> GetAllDrops() {
        RemoveInactiveDropsFromAllDrops();
        return allDrops;
    }
}
