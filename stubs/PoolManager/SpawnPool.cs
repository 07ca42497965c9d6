// Stand-in for PoolManager (PathologicalGames): SpawnPool, PrefabPool and PoolManager.Pools; despawned instances are reused.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    /// <summary>The scene's pools by name.</summary>
    public class SpawnPoolsDict : Dictionary<string, SpawnPool> { }

    /// <summary>The instances of one prefab: those in use and those waiting to be reused.</summary>
    public class PrefabPool
    {
        public Transform prefab;
        internal readonly List<Transform> spawned = new List<Transform>();
        internal readonly List<Transform> despawned = new List<Transform>();

        public PrefabPool(Transform prefab) { this.prefab = prefab; }
    }

    /// <summary>
    /// Hands out instances of its prefabs by prefab name. A despawned instance is put away
    /// inactive and handed out again before any new copy is made.
    /// </summary>
    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        public readonly Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName)) poolName = gameObject.name;
            PoolManager.Pools[poolName] = this;
        }

        void OnDestroy()
        {
            SpawnPool registered;
            if (PoolManager.Pools.TryGetValue(poolName, out registered) && registered == this) PoolManager.Pools.Remove(poolName);
        }

        /// <summary>Adds a prefab (what the inspector's prefab list does).</summary>
        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            prefabPools[prefabPool.prefab.name] = prefabPool;
        }

        public Transform Spawn(string prefabName)
        {
            PrefabPool pool;
            if (!prefabPools.TryGetValue(prefabName, out pool))
            {
                Debug.LogError(string.Format("SpawnPool {0}: no prefab named {1}", poolName, prefabName));
                return null;
            }
            Transform instance;
            if (pool.despawned.Count > 0)
            {
                instance = pool.despawned[0];
                pool.despawned.RemoveAt(0);
            }
            else
            {
                instance = Object.Instantiate<GameObject>(pool.prefab.gameObject).transform;
                instance.name = pool.prefab.name + (pool.spawned.Count + 1).ToString("000");
                instance.SetParent(transform, false);
            }
            pool.spawned.Add(instance);
            instance.gameObject.SetActive(true);
            return instance;
        }

        /// <summary>Puts the instance away, inactive, under parent.</summary>
        public void Despawn(Transform instance, Transform parent)
        {
            foreach (PrefabPool pool in prefabPools.Values)
            {
                if (!pool.spawned.Remove(instance)) continue;
                pool.despawned.Add(instance);
                instance.gameObject.SetActive(false);
                instance.SetParent(parent != null ? parent : transform, false);
                return;
            }
            Debug.LogWarning(string.Format("SpawnPool {0}: {1} was not spawned by this pool", poolName, instance.name));
        }

        /// <summary>Destroys every instance the pool made and forgets its prefabs.</summary>
        public void Clear()
        {
            foreach (PrefabPool pool in prefabPools.Values)
            {
                foreach (Transform t in pool.spawned) if (t != null) Destroy(t.gameObject);
                foreach (Transform t in pool.despawned) if (t != null) Destroy(t.gameObject);
            }
            prefabPools.Clear();
        }
    }
}
