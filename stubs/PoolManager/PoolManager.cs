// Stand-in for PoolManager (PathologicalGames): the spawn pools by name. A SpawnPool adds itself here when
// it wakes; Destroy removes a pool and destroys its GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();

        /// <summary>
        /// Empties every pool and every on-created delegate whenever HostLoop raises Resetting. The
        /// public PoolManager has no such reset hook.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() => HostLoop.Resetting += Pools.Clear;
    }

    public sealed class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();
        readonly Dictionary<string, Action<SpawnPool>> onCreated = new Dictionary<string, Action<SpawnPool>>();

        public SpawnPool this[string key]
        {
            get
            {
                if (TryGetValue(key, out SpawnPool pool)) return pool;
                Debug.LogError("PoolManager: no pool named '" + key + "'");
                return null;
            }
        }

        bool TryGetValue(string poolName, out SpawnPool spawnPool)
        {
            if (pools.TryGetValue(poolName, out spawnPool) && spawnPool == null) pools.Remove(poolName);
            return spawnPool != null;
        }

        public void AddOnCreatedDelegate(string poolName, Action<SpawnPool> createdDelegate)
        {
            onCreated.TryGetValue(poolName, out Action<SpawnPool> had);
            onCreated[poolName] = had + createdDelegate;
        }

        public bool Destroy(string poolName)
        {
            if (!pools.TryGetValue(poolName, out SpawnPool pool)) return false;
            pools.Remove(poolName);
            if (pool != null) UnityEngine.Object.Destroy(pool.gameObject);
            return true;
        }

        public void DestroyAll()
        {
            foreach (string name in new List<string>(pools.Keys)) Destroy(name);
        }

        internal void Add(SpawnPool pool)
        {
            if (TryGetValue(pool.poolName, out SpawnPool had) && had != pool)
                Debug.LogError("PoolManager: a pool named '" + pool.poolName + "' already exists");
            pools[pool.poolName] = pool;
            if (onCreated.TryGetValue(pool.poolName, out Action<SpawnPool> created)) created(pool);
        }

        internal void Remove(SpawnPool pool)
        {
            if (pools.TryGetValue(pool.poolName, out SpawnPool had) && ReferenceEquals(had, pool)) pools.Remove(pool.poolName);
        }

        internal void Clear()
        {
            pools.Clear();
            onCreated.Clear();
        }
    }
}
