/*
 * Keeps static lists of the mobs and spawners found when Initialize runs. It combines them with
 * the pool's currently spawned mobs to give callers up-to-date lists. Initialize must run before
 * the getters, because it takes the snapshots and replaces both lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetAllMobs : MonoBehaviour
{
    private static List<GameObject> startMobs = new List<GameObject>();
    private static List<GameObject> startSpawners = new List<GameObject>();

    public static void Initialize()
    {
        startMobs = new List<GameObject>();
        // The snapshot includes pool-managed objects, so Get skips any that the pool reports as
        // spawned.
        MobExpiration[] existingMobs = FindObjectsOfType<MobExpiration>(); //this includes pooled ones too (filtered out in Get)
        foreach (var existingMob in existingMobs)
        {
            startMobs.Add(existingMob.gameObject);
        }

        //spawners start set
        startSpawners = new List<GameObject>();
        MobSpawner[] existingEnemySpawners = FindObjectsOfType<MobSpawner>();
        foreach (var existingEnemySpawner in existingEnemySpawners)
        {
            startSpawners.Add(existingEnemySpawner.gameObject);
        }
    }

    public static List<GameObject> Get()
    {
        //regular mobs
        List<GameObject> mobs = new List<GameObject>();
        foreach (var mob in startMobs)
        {
            // Destroyed objects compare equal to null in Unity and are skipped.
            if (mob == null) continue;
            if (PathologicalGames.PoolManager.Pools["Main"].IsSpawned(mob.transform)) continue;
            mobs.Add(mob);
        }

        //fictional mobs
        var mobsList = new List<Transform>();
        // Spawned instances are read from these five prefab pools each time, so they are current
        // while the start list is not.
        mobsList.AddRange(PathologicalGames.PoolManager.Pools["Main"].prefabPools["Anger"].spawned);
        mobsList.AddRange(PathologicalGames.PoolManager.Pools["Main"].prefabPools["Depression"].spawned);
        mobsList.AddRange(PathologicalGames.PoolManager.Pools["Main"].prefabPools["SocialAnxiety"].spawned);
        mobsList.AddRange(PathologicalGames.PoolManager.Pools["Main"].prefabPools["Paranoia"].spawned);
        mobsList.AddRange(PathologicalGames.PoolManager.Pools["Main"].prefabPools["Terror"].spawned);
        foreach (var mob in mobsList)
        {
            if (mob == null) continue;
            mobs.Add(mob.gameObject);
        }

        return mobs;
    }

    public static List<GameObject> GetWithSpawners()
    {
        var mobs = Get();
        foreach (var enemySpawner in startSpawners)
        {
            if (enemySpawner == null) continue;
            mobs.Add(enemySpawner);
        }
        return mobs;
    }

    public static List<GameObject> GetOnlySpawners()
    {
        var mobSpawners = new List<GameObject>();
        foreach (var enemySpawner in startSpawners)
        {
            if (enemySpawner == null) continue;
            mobSpawners.Add(enemySpawner);
        }
        return mobSpawners;
    }

    /// <summary>
    /// Appends without a duplicate check. A later Initialize call replaces the list and drops
    /// spawners registered before it.
    /// </summary>
    public static void RegisterMobSpawner(GameObject spawner)
    {
        startSpawners.Add(spawner);
    }
}
