/*
 * Serializable per-prefab pool settings: the prefab, its starting capacity and its growth step,
 * plus a growth callback hidden from the Inspector.
 */
using System;
using UnityEngine;

namespace Bowser
{
    public class BowserPhotonPrefabPoolData : MonoBehaviour
    {
        [System.Serializable]
        public struct PooledPrefabData
        {
            public Core.BowserPhotonPrefabPoolEntry prefab;
            public int poolCapacity;
            public int growthCount;
            [HideInInspector]
            public Action<Core.BowserPhotonPrefabPoolEntry> onPoolGrowth;
        }
    }
}
