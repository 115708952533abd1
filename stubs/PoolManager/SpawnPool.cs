// Stand-in for PoolManager's SpawnPool (PathologicalGames): a named pool of prefab instances. Spawn reuses a
// despawned instance of the same prefab or instantiates a new one; Despawn (at once or after a delay)
// deactivates the instance under the pool. Instances and their children get OnSpawned/OnDespawned with the pool as argument.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";

        // The prefabs the pool holds, as its scene lists them; each is found by its name.
        public List<Transform> prefabList = new List<Transform>();

        // Dictionaries are not copied by Instantiate, so a copy of a pool starts with its own, empty ones.
        readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>(); // spawned instance -> its prefab
        readonly Dictionary<Transform, Stack<Transform>> despawned = new Dictionary<Transform, Stack<Transform>>();
        readonly Dictionary<Transform, int> spawnCount = new Dictionary<Transform, int>();

        public PrefabsDict prefabs => new PrefabsDict(this);

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName)) poolName = gameObject.name;
            PoolManager.Pools.Add(this);
        }

        void OnDestroy() => PoolManager.Pools.Remove(this);

        internal Transform FindPrefab(string prefabName)
        {
            foreach (Transform p in prefabList)
            {
                if (p != null && p.name == prefabName) return p;
            }
            return null;
        }

        public Transform Spawn(string prefabName) => Spawn(prefabName, Vector3.zero, Quaternion.identity, null);

        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot) => Spawn(prefabName, pos, rot, null);

        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot, Transform parent)
        {
            Transform prefab = prefabs[prefabName];
            return prefab == null ? null : Spawn(prefab, pos, rot, parent);
        }

        public T Spawn<T>(T prefab) where T : Component => Spawn(prefab, prefab.transform.position, prefab.transform.rotation, null);

        public T Spawn<T>(T prefab, Vector3 pos, Quaternion rot) where T : Component => Spawn(prefab, pos, rot, null);

        public T Spawn<T>(T prefab, Vector3 pos, Quaternion rot, Transform parent) where T : Component
        {
            Transform instance = Spawn(prefab.transform, pos, rot, parent);
            return instance == null ? null : instance.GetComponent<T>();
        }

        Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            if (prefab == null) return null;
            if (FindPrefab(prefab.name) == null) prefabList.Add(prefab);
            Transform instance = null;
            if (despawned.TryGetValue(prefab, out Stack<Transform> free))
            {
                while (instance == null && free.Count > 0) instance = free.Pop();
            }
            if (instance == null)
            {
                instance = Instantiate(prefab, pos, rot);
                instance.name = prefab.name;
            }
            prefabOf[instance] = prefab;
            spawnCount.TryGetValue(instance, out int n);
            spawnCount[instance] = n + 1;
            instance.SetParent(parent != null ? parent : transform);
            instance.position = pos;
            instance.rotation = rot;
            instance.gameObject.SetActive(true);
            instance.gameObject.BroadcastMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
            return instance;
        }

        bool IsSpawned(Transform instance) => instance != null && prefabOf.ContainsKey(instance);

        public void Despawn(Transform instance)
        {
            if (!IsSpawned(instance))
            {
                Debug.LogWarning("SpawnPool " + poolName + ": " + (instance == null ? "null" : instance.name) + " is not spawned from this pool");
                return;
            }
            Transform prefab = prefabOf[instance];
            prefabOf.Remove(instance);
            instance.gameObject.BroadcastMessage("OnDespawned", this, SendMessageOptions.DontRequireReceiver);
            instance.gameObject.SetActive(false);
            instance.SetParent(transform);
            if (!despawned.TryGetValue(prefab, out Stack<Transform> free)) despawned[prefab] = free = new Stack<Transform>();
            free.Push(instance);
        }

        public void Despawn(Transform instance, float seconds)
        {
            if (!IsSpawned(instance)) return;
            StartCoroutine(DespawnLater(instance, spawnCount[instance], seconds));
        }

        IEnumerator DespawnLater(Transform instance, int spawn, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // Only the same spawn: an instance despawned and spawned again meanwhile stays.
            if (IsSpawned(instance) && spawnCount[instance] == spawn) Despawn(instance);
        }
    }

    // The pool's prefabs by name.
    public sealed class PrefabsDict
    {
        readonly SpawnPool pool;

        internal PrefabsDict(SpawnPool pool) { this.pool = pool; }

        public Transform this[string prefabName]
        {
            get
            {
                Transform prefab = pool.FindPrefab(prefabName);
                if (prefab == null) Debug.LogError("SpawnPool " + pool.poolName + ": no prefab named '" + prefabName + "'");
                return prefab;
            }
        }
    }
}
