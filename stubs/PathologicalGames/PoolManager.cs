// Small working replacement for PathologicalGames' PoolManager (not its code): named pools of reusable prefab copies.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict : Dictionary<string, SpawnPool>
    {
        // Host: creates (or replaces) the pool of that name.
        public SpawnPool Create(string poolName)
        {
            SpawnPool pool = new SpawnPool(poolName);
            this[poolName] = pool;
            return pool;
        }
    }

    // The copies of one prefab.
    public class PrefabPool
    {
        public readonly string prefabName;
        public Transform prefab;
        internal readonly List<Transform> spawnedList = new List<Transform>();
        internal readonly List<Transform> despawnedList = new List<Transform>();
        // Raised by each spawn, so that a delayed despawn leaves a later spawn alone.
        internal readonly Dictionary<Transform, int> spawnCounts = new Dictionary<Transform, int>();

        public PrefabPool(string prefabName, Transform prefab)
        {
            this.prefabName = prefabName;
            this.prefab = prefab;
        }

        // The live copies (a new list; destroyed ones are left out).
        public List<Transform> spawned
        {
            get { Prune(); return new List<Transform>(spawnedList); }
        }

        internal void Prune()
        {
            spawnedList.RemoveAll(t => t == null);
            despawnedList.RemoveAll(t => t == null);
            List<Transform> gone = new List<Transform>();
            foreach (Transform t in spawnCounts.Keys) if (t == null) gone.Add(t);
            foreach (Transform t in gone) spawnCounts.Remove(t);
        }
    }

    /// <summary>
    /// In this stub SpawnPool is a plain class with no GameObject. In PoolManager a SpawnPool is a
    /// MonoBehaviour whose transform becomes the parent of the copies it spawns. Here copies are
    /// never reparented.
    /// </summary>
    public class SpawnPool
    {
        public readonly string poolName;
        public readonly Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();
        static DelayRunner runner;

        // Host: makes a pool; PoolManager.Pools.Create(name) also registers it.
        public SpawnPool(string poolName)
        {
            this.poolName = poolName;
        }

        // Host: adds (or replaces) the prefab spawned under that name.
        public PrefabPool AddPrefab(string prefabName, Transform prefab)
        {
            PrefabPool pp;
            if (prefabPools.TryGetValue(prefabName, out pp)) pp.prefab = prefab;
            else prefabPools[prefabName] = pp = new PrefabPool(prefabName, prefab);
            return pp;
        }

        public Transform Spawn(string prefabName)
        {
            PrefabPool pp = GetPrefabPool(prefabName);
            if (pp.prefab == null) throw new System.InvalidOperationException("SpawnPool " + poolName + ": the prefab " + prefabName + " is gone");
            return Spawn(pp, pp.prefab.position, pp.prefab.rotation);
        }

        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
        {
            return Spawn(GetPrefabPool(prefabName), pos, rot);
        }

        PrefabPool GetPrefabPool(string prefabName)
        {
            PrefabPool pp;
            if (!prefabPools.TryGetValue(prefabName, out pp))
                throw new KeyNotFoundException("SpawnPool " + poolName + " has no prefab named " + prefabName);
            return pp;
        }

        Transform Spawn(PrefabPool pp, Vector3 pos, Quaternion rot)
        {
            pp.Prune();
            Transform inst;
            if (pp.despawnedList.Count > 0)
            {
                inst = pp.despawnedList[0];
                pp.despawnedList.RemoveAt(0);
                inst.position = pos;
                inst.rotation = rot;
            }
            else
            {
                if (pp.prefab == null) throw new System.InvalidOperationException("SpawnPool " + poolName + ": the prefab " + pp.prefabName + " is gone");
                GameObject copy = Object.Instantiate((Object)pp.prefab.gameObject, pos, rot) as GameObject;
                inst = copy.transform;
            }
            pp.spawnedList.Add(inst);
            int n;
            pp.spawnCounts.TryGetValue(inst, out n);
            pp.spawnCounts[inst] = n + 1;
            inst.gameObject.SetActive(true);
            SendToHierarchy(inst, "OnSpawned");
            return inst;
        }

        // Sends the message to the object and all its children, as a broadcast would.
        static void SendToHierarchy(Transform t, string message)
        {
            if (t == null) return;
            t.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            for (int i = 0; i < t.childCount; i++) SendToHierarchy(t.GetChild(i), message);
        }

        PrefabPool PoolOf(Transform instance)
        {
            if (instance == null) return null;
            foreach (PrefabPool pp in prefabPools.Values)
                if (pp.spawnedList.Contains(instance)) return pp;
            return null;
        }

        public bool IsSpawned(Transform instance)
        {
            return PoolOf(instance) != null;
        }

        public void Despawn(Transform instance)
        {
            PrefabPool pp = PoolOf(instance);
            if (pp == null)
            {
                if (instance != null) Debug.Log("SpawnPool " + poolName + ": " + instance.name + " was not spawned by this pool; not despawned");
                return;
            }
            pp.spawnedList.Remove(instance);
            pp.despawnedList.Add(instance);
            instance.gameObject.SetActive(false);
        }

        // Despawns after the given (scaled) seconds, unless it was despawned (or despawned and spawned again) meanwhile.
        public void Despawn(Transform instance, float seconds)
        {
            PrefabPool pp = PoolOf(instance);
            if (pp == null)
            {
                Despawn(instance);
                return;
            }
            if (runner == null)
            {
                GameObject go = new GameObject("PoolManager");
                runner = go.AddComponent<DelayRunner>();
            }
            runner.StartCoroutine(DespawnLater(instance, pp, pp.spawnCounts[instance], seconds));
        }

        IEnumerator DespawnLater(Transform instance, PrefabPool pp, int spawnCount, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            int now;
            if (instance == null || !pp.spawnedList.Contains(instance)) yield break;
            if (!pp.spawnCounts.TryGetValue(instance, out now) || now != spawnCount) yield break;
            Despawn(instance);
        }
    }

    // Hidden object running delayed despawns; made again when a scene change destroyed it.
    public class DelayRunner : MonoBehaviour
    {
    }
}
