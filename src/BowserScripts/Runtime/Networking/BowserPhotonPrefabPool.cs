/*
 * Keeps pre-built, inactive instances of registered prefabs and hands them to Photon, so objects
 * are reused instead of created and destroyed. The pool installs itself as
 * PhotonNetwork.PrefabPool when it is constructed. CreatePool fills a queue for each prefab name
 * and records that prefab's settings. Instantiate takes an instance from that queue and grows the
 * queue when it is empty; Destroy pushes an object back into the queue named by its GameObject
 * name. Both dictionaries are keyed by the prefab's GameObject name, and every instance is renamed
 * to match it. Stop unloads the queued entries, empties both tables and gives Photon back a
 * DefaultPool.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class BowserPhotonPrefabPool : IPunPrefabPool
    {
        /// <summary>
        /// Stored instances are parented under the inactive PoolParent, so they stay inactive in
        /// the hierarchy. Photon starts using this pool as soon as the constructor runs, before any
        /// pool has been created.
        /// </summary>
        public BowserPhotonPrefabPool(BowserPhotonPrefabPoolData data)
        {
            poolRoot = new GameObject("BowserPhotonPrefabPool");
            poolParent = new GameObject("PoolParent").transform;
            poolParent.gameObject.SetActive(false);
            poolParent.transform.SetParent(poolRoot.transform);
            PhotonNetwork.PrefabPool = this;
            objectPools = new Dictionary<string, Queue<Core.BowserPhotonPrefabPoolEntry>>();
        }

        public void Stop()
        {
            foreach(var b in pooledPrefabs)
            {
                var data = b.Value;
                data.onPoolGrowth = null;
            }
            pooledPrefabs.Clear();
            // Only entries still sitting in a queue get OnPoolUnload; instances that are currently
            // handed out are not in any queue.
            foreach (var pools in objectPools)
            {
                foreach (var p in pools.Value)
                {
                    p.OnPoolUnload();
                }
            }
            objectPools.Clear();
            // Restores Photon's own pool, so later network instantiation no longer reaches this
            // object.
            PhotonNetwork.PrefabPool = new DefaultPool();
        }

        public Core.BowserPhotonPrefabPoolEntry[] CreatePool(Core.BowserPhotonPrefabPoolEntry prefab, int poolCapacity, int growthCount, Action<Core.BowserPhotonPrefabPoolEntry> onPoolGrowth)
        {
            return AddPooledPrefabInstance(new BowserPhotonPrefabPoolData.PooledPrefabData()
            {
                prefab = prefab,
                poolCapacity = poolCapacity,
                growthCount = growthCount,
                onPoolGrowth = onPoolGrowth
            });
        }

        /// <summary>
        /// Prefab names must be unique: a repeated name throws at objectPools.Add, after the new
        /// instances already exist. A poolCapacity of 0 registers an empty queue that fills on the
        /// first Instantiate. The returned array is a snapshot of the queued instances at creation
        /// time.
        /// </summary>
        private Core.BowserPhotonPrefabPoolEntry[] AddPooledPrefabInstance(BowserPhotonPrefabPoolData.PooledPrefabData pooledPrefabData)
        {
            string prefabName = pooledPrefabData.prefab.gameObject.name;
            Queue<Core.BowserPhotonPrefabPoolEntry> pool = new Queue<Core.BowserPhotonPrefabPoolEntry>(pooledPrefabData.poolCapacity);
            for (int i = 0; i < pooledPrefabData.poolCapacity; ++i)
            {
                AddInstanceToPool(pooledPrefabData.prefab, prefabName, pool, pooledPrefabData.onPoolGrowth);
            }
            objectPools.Add(prefabName, pool);
            pooledPrefabs.Add(prefabName, pooledPrefabData);
            return pool.ToArray();
        }

        private void AddInstanceToPool(Core.BowserPhotonPrefabPoolEntry prefab, string prefabName, Queue<Core.BowserPhotonPrefabPoolEntry> pool, Action<Core.BowserPhotonPrefabPoolEntry> onPoolGrowth)
        {
            Core.BowserPhotonPrefabPoolEntry obj = UnityEngine.Object.Instantiate(prefab);
            // Renaming drops Unity's "(Clone)" suffix, so Destroy can find the queue again from
            // the object's name.
            obj.name = prefabName;
            obj.transform.SetParent(poolParent);
            obj.gameObject.SetActive(false);
            pool.Enqueue(obj);
            if (onPoolGrowth != null)
            {
                // onPoolGrowth runs for the initial fill as well as for later growth.
                onPoolGrowth(obj);
            }
        }

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (objectPools.TryGetValue(prefabId, out Queue<Core.BowserPhotonPrefabPoolEntry> data))
            {
                if (data.Count == 0)
                {
                    var poolData = pooledPrefabs[prefabId];
                    // At least one instance is always added, so the Dequeue in SpawnInstance has
                    // something to take: growthCount 0 adds 1 instance, growthCount 5 adds 5.
                    int growthCount = Mathf.Max(1, poolData.growthCount);
                    Debug.Log($"[BowserPhotonPrefabPool] Trying to instantiate prefabId {prefabId} but no pooled instances are left of this type, growing pool with {growthCount} instances!");
                    for (int i = 0; i < growthCount; ++i)
                    {
                        AddInstanceToPool(poolData.prefab, prefabId, data, poolData.onPoolGrowth);
                    }
                }
                // The object is returned still inactive, as Photon expects from a prefab pool;
                // LocalInstantiate activates it for local use.
                return SpawnInstance(position, rotation, data);
            }
            Debug.LogErrorFormat("[BowserPhotonPrefabPool] Trying to instantiate prefabId {0} but no such prefab exists in the pool!", prefabId);
            // Unknown ids return null instead of throwing.
            return null;
        }

        public GameObject LocalInstantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            var obj = Instantiate(prefabId, position, rotation);
            if(obj != null)
            {
                obj.SetActive(true);
            }
            return obj;
        }

        private static GameObject SpawnInstance(Vector3 position, Quaternion rotation, Queue<Core.BowserPhotonPrefabPoolEntry> pool)
        {
            Component obj = pool.Dequeue();
            // Detaching it to the scene root stops it inheriting the pool parent's inactive state.
            obj.transform.SetParent(null);
            obj.transform.SetPositionAndRotation(position, rotation);
            return obj.gameObject;
        }

        public bool HasInstanceOf(string prefabId)
        {
            // Returns false for unknown ids and for empty queues, even though Instantiate would
            // grow an empty queue.
            return objectPools.TryGetValue(prefabId, out Queue<Core.BowserPhotonPrefabPoolEntry> data) && data.Count > 0;
        }

        public int NumberOfInstancesLeft(string prefabId)
        {
            if(objectPools.TryGetValue(prefabId, out Queue<Core.BowserPhotonPrefabPoolEntry> data))
            {
                return data.Count;
            }
            return 0;
        }

        public void Destroy(GameObject gameObject)
        {
            // The queue is found by name, so the object must keep the name it was given in
            // AddInstanceToPool.
            if (objectPools.TryGetValue(gameObject.name, out Queue<Core.BowserPhotonPrefabPoolEntry> data))
            {
                var poolableObject = gameObject.GetComponent<Core.BowserPhotonPrefabPoolEntry>();
                // OnPoolDestroy runs while the object is still active and in place, before it is
                // parked.
                poolableObject.OnPoolDestroy();
                gameObject.SetActive(false);
                gameObject.transform.SetParent(poolParent);
                data.Enqueue(poolableObject);
            }
            else
            {
                Debug.LogErrorFormat("[BowserPhotonPrefabPool] Trying to destroy game object namned {0} but no such prefab exists in the pool!", gameObject.name);
            }
        }

        GameObject poolRoot;
        Transform poolParent;
        /// <summary>
        /// Holds, per prefab name, the inactive instances ready to spawn; this dictionary is
        /// created in the constructor.
        /// </summary>
        Dictionary<string, Queue<Core.BowserPhotonPrefabPoolEntry>> objectPools;
        /// <summary>
        /// Holds the settings for each prefab name, which are read when a queue runs dry to know
        /// how many instances to add and which prefab and callback to use.
        /// </summary>
        Dictionary<string, BowserPhotonPrefabPoolData.PooledPrefabData> pooledPrefabs = new Dictionary<string, BowserPhotonPrefabPoolData.PooledPrefabData>();
    }
}
