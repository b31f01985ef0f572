/*
 * Runs a spawn point that releases a shuffled list of mobs from the Main pool. Start builds the
 * list from the Nr counts and starts ExecuteSpawningProcedure, which waits out stopped, the
 * appearance delay and any freezes, plays the opening animation and hands the list to SpawnMobs.
 * SpawnMobs takes mobs from the end of the list one at a time and configures each. After the last
 * one it plays the closing animation and destroys the spawner. Freeze halts the animation and
 * further spawning for five seconds.
 */
using System;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MobSpawner : MonoBehaviour {
    public int NrDepressions;
    public int NrSocialAnxieties;
    public int NrAngers;
    public int NrParanoias;
    public int NrTerrors;
    public float timeAfterLastSpawn = 1;
    public float timeUntilAppearance;
    public float timeBeforeFirstSpawn;
    public float timeBetweenSpawns;
    public bool stopped;
    public bool spawnQuietSocialAnxiety = false;
    public bool spawnRoamingInSameArea = false;
    public OwnerEnum owner = OwnerEnum.None;
    Boosts boostsObj;
    
    List<String> mobsLeftToSpawn = new List<String>();
    
    int freezes;
    bool frozen;
    float timeSinceFreeze;
    
    Animator Anim;

    // Use this for initialization
    void Start () {
        boostsObj = FindObjectOfType<Boosts>();
        mobsLeftToSpawn = GetRandomizedMobList();
        StartCoroutine(ExecuteSpawningProcedure());
        Anim = GetComponent<Animator>();
    }

    void Update() {
        // Each Freeze restarts this window, so frozen clears five seconds after the latest freeze.
        if (frozen && Time.time - timeSinceFreeze > 5.0f) {
            frozen = false;
            Anim.speed = 1;
        }
    }

    List<String> GetRandomizedMobList() {
        List<String> mobs = new List<String>();
        List<String> types = new List<String>();
        List<int> nrLeft = new List<int>();
        types.Add("Depression");
        nrLeft.Add(NrDepressions);
        types.Add("SocialAnxiety");
        nrLeft.Add(NrSocialAnxieties);
        types.Add("Anger");
        nrLeft.Add(NrAngers);
        types.Add("Paranoia");
        nrLeft.Add(NrParanoias);
        types.Add("Terror");
        nrLeft.Add(NrTerrors);
        System.Random rand = new System.Random(Globals.GetRndSeed());
        // Each draw picks uniformly among the types still listed, not weighted by count. A type
        // drawn with none left is dropped, and the loop ends once every type is gone, so 2
        // Depressions and 1 Anger always yield those three names in some order.
        while (types.Count > 0) {
            int r = rand.Next(types.Count);
            if (nrLeft[r] == 0) {
                types.RemoveAt(r);
                nrLeft.RemoveAt(r);
            } else { 
                mobs.Add(types[r]);
                nrLeft[r]--;
            }
        }
        return mobs;
    }

    IEnumerator ExecuteSpawningProcedure() {
        
        while (stopped) {
            yield return null;
        }
        
        // pause before the spawn point appears:
        yield return new WaitForSeconds(timeUntilAppearance);
        
        // for each freeze, wait another 5 seconds
        for (int idx=0; idx<freezes; idx++) {
            yield return new WaitForSeconds(5.0f);
        }
        
        Anim.SetInteger("AnimationState", 1);
        yield return new WaitForSeconds(0.33f);

        // pause then spawn first mob
        yield return new WaitForSeconds(timeBeforeFirstSpawn);
        // SpawnMobs consumes mobsLeftToSpawn itself, so GetMobsLeftToSpawn reports what remains.
        yield return SpawnMobs(mobsLeftToSpawn);
    }

    IEnumerator SpawnMobs(List<String> mobs) {
        // An empty list, on the first call or after the last mob, plays AnimationState 2 and
        // destroys the spawner 0.33 seconds later.
        if (mobs.Count == 0) {
            Anim.SetInteger("AnimationState", 2);
            yield return new WaitForSeconds(0.33f);
            Destroy(gameObject);
            yield break;
        }
        String mob = mobs[mobs.Count - 1];
        mobs.RemoveAt(mobs.Count - 1);

        // The mob has already been taken off the list while spawning waits here.
        while (frozen) {
            yield return null;
        }

        GameObject spawnedMob = PoolManager.Pools["Main"].Spawn(mob, transform.position, Quaternion.identity).gameObject;
        if (spawnQuietSocialAnxiety && mob == "SocialAnxiety") {
            spawnedMob.GetComponent<SocialAnxietyAI>().pauseBeforeFirstHit = 1000000f;
        }
        if (mob == "SocialAnxiety") {
            spawnedMob.GetComponent<SocialAnxietyAI>().MakeReal();
        }
        if (mob == "Depression") {
            spawnedMob.GetComponent<DepressionAI>().MakeReal();
        }
        if (mob == "Anger") {
            spawnedMob.GetComponent<AngerAI>().MakeReal();
        }
        
        if (spawnRoamingInSameArea) {
            if (mob == "SocialAnxiety") {
                spawnedMob.GetComponent<SocialAnxietyAI>().roamInOriginalRegion = true;
            }
            if (mob == "Depression") {
                spawnedMob.GetComponent<DepressionAI>().roamInOriginalRegion = true;
            } 
            if (mob == "Anger") {
                spawnedMob.GetComponent<AngerAI>().roamInOriginalRegion = true;
            }
        }
        
        MobHealth mobHealth = spawnedMob.GetComponent<MobHealth>();
      
        // startHealth is overwritten on every spawn before the optional sickness roll can lower
        // it.
        mobHealth.startHealth = mobHealth.maxHealth;
        if (PlayerPrefs.GetInt("Sick spawns") != 0 && mob != "Anger") {   // no spawn sickness for anger, for simplicity.
            System.Random random = new System.Random(Globals.GetRndSeed());
            // NextDouble() * 100 lies in [0, 100), so with SickSpawnsPercent 25 about a quarter of
            // these spawns start at maxHealth minus SickSpawnsAmount, truncated to int (1.9
            // becomes 1).
            if (random.NextDouble() * 100 < boostsObj.SickSpawnsPercent) {
                mobHealth.startHealth = mobHealth.maxHealth - (int)boostsObj.SickSpawnsAmount;
            } 
        }
        
        // In case a player uses flames so fast that they appear on top of the spawned Dino:
        GameObject[] flames = GameObject.FindGameObjectsWithTag("Ammo");
        Collider2D collider = spawnedMob.transform.Find("ClickArea").gameObject.GetComponent<Collider2D>();
        foreach (GameObject flame in flames) {
            if (collider.OverlapPoint(flame.transform.position)) {
                Destroy(flame);
            }
        }
        
        
        if (mobs.Count > 0) {
            yield return new WaitForSeconds(timeBetweenSpawns);
        } else {
            // After the last mob, this wait comes before the recursive call finds the list empty
            // and closes the spawner.
            yield return new WaitForSeconds(timeAfterLastSpawn);
        }
        // Each mob adds one nested coroutine level.
        yield return SpawnMobs(mobs);
    }
    
    public void Freeze() {
        freezes++;
        frozen = true;
        Anim.speed = 0;
        timeSinceFreeze = Time.time;
    }
    
    public float GetTimeLeftBeforeSpawning() {
        // Counts from level load: timeUntilAppearance 10 with two freezes at 12 seconds gives 10 +
        // 10 - 12 = 8, floored at 0. Time spent stopped and timeBeforeFirstSpawn are not added.
        float res = timeUntilAppearance;
        for (int i=0; i<freezes; i++) {
            res += 5.0f;
        }
        res -= Time.timeSinceLevelLoad;
        if (res < 0.0f) {
            res = 0.0f;
        }
        return res;
    }
    
    public List<String> GetMobsLeftToSpawn() {
        return mobsLeftToSpawn;
    }
    
    public enum OwnerEnum {
        None,
        RejectionAuxAnger,
        RejectionAuxDepression,
        RejectionAuxPanic,
        RejectionAuxParanoia,
        RejectionAuxSocialAnxiety
    };
}
