using System.Collections.Generic;
using UnityEngine;

namespace Bowser.Core
{
	/// <summary>
	/// Simple particle pool, for optimization slap some particles here if you need to spawn a lot of them!
	/// </summary>
	public class BowserParticlePool : IPlayEffect
	{
		// a pooled particle, just so we can easily keep track of its remaining time to live and is parent data
		private class PooledParticle
		{
			public GameObject instance;
			public float timeToLive;
			public BowserParticlePoolData.ParticlePoolEntry particleData;

			public PooledParticle(GameObject instance, BowserParticlePoolData.ParticlePoolEntry particleData)
			{
				this.instance = instance;
				this.particleData = particleData;
				// timeToLive starts at the entry's lifeTime in seconds and is reset on every play.
				this.timeToLive = particleData.lifeTime;
			}
		}

		private BowserParticlePoolData data;
		private Dictionary<string, Queue<PooledParticle>> particlePools = new Dictionary<string, Queue<PooledParticle>>();
		private List<PooledParticle> activeParticles = new List<PooledParticle>();
		// the transform parent for inactive/unused pooled particles
		private Transform poolInactiveParent;

		public BowserParticlePool(BowserParticlePoolData data)
		{
			this.data = data;

			// setup the parents
			var pool = new GameObject("ParticlePool");
			// Instances sit under an inactive parent, so they stay hidden until PlayEffectAt
			// unparents them.
			this.poolInactiveParent = new GameObject("PoolParent").transform;
			this.poolInactiveParent.transform.SetParent(pool.transform);
			this.poolInactiveParent.gameObject.SetActive(false);

			// setup each pool
			foreach(var particleList in data.particlesToPool)
			{
				Queue<PooledParticle> queue = new Queue<PooledParticle>();
				var particleName = particleList.prefab.name;
				// A poolSize of 0 leaves an empty queue, so every play of that effect only logs a
				// warning.
				for(int i = 0; i < particleList.poolSize; ++i)
				{
					GameObject instance = GameObject.Instantiate(particleList.prefab, this.poolInactiveParent);
					// Instantiate appends "(Clone)". Renaming to the prefab name lets ReturnToPool
					// find the queue by instance.name.
					instance.name = particleName;
					var pooledParticles = new PooledParticle(instance, particleList);
					queue.Enqueue(pooledParticles);
				}
				// Pools are keyed by prefab name, so two entries whose prefabs share a name make
				// Add throw.
				this.particlePools.Add(particleName, queue);
			}
		}

		/// <summary>
		/// Must be called once per frame by the owner, since lifetimes only count down here.
		/// </summary>
		public void Tick()
		{
			// tick all active particles down, return them to pool once they are done
			for(int i = this.activeParticles.Count - 1; i >= 0; --i)
			{
				// Iterating backwards lets RemoveAt drop finished entries without skipping the
				// next one.
				var activeParticle = this.activeParticles[i];
				activeParticle.timeToLive -= Time.deltaTime;
				if(activeParticle.timeToLive <= 0f)
				{
					// remove from active particles
					this.activeParticles.RemoveAt(i);

					ReturnToPool(activeParticle);
				}
			}
		}

		void ReturnToPool(PooledParticle activeParticle)
		{
			// The instance name must still match its pool key, or this lookup throws.
			var poolList = this.particlePools[activeParticle.instance.name];

			activeParticle.instance.transform.SetParent(poolInactiveParent);
			poolList.Enqueue(activeParticle);
		}

		/// <summary>
		/// Plays a pooled particle effect at the given position and rotation
		/// </summary>
		public void PlayEffectAt(string particleName,
																		Vector3 position,
																		Quaternion rotation,
																		bool warnOnOutInstances = true)
		{
			// does the given pool exists for this prefab?
			if(this.particlePools.ContainsKey(particleName))
			{
				var poolList = this.particlePools[particleName];
				// try to find a free particle system if we can
				if(poolList.Count > 0)
				{
					// An empty queue never recycles a playing instance, so the request is dropped.
					var freeInstance = poolList.Dequeue();

					// pull it out of the pool and start playing
					freeInstance.instance.transform.parent = null;
					freeInstance.instance.transform.SetPositionAndRotation(position, rotation);
					// The previous run drove timeToLive to zero or below, so it has to be reset.
					freeInstance.timeToLive = freeInstance.particleData.lifeTime;
					activeParticles.Add(freeInstance);
				}
				else if(warnOnOutInstances)
				{
					Debug.LogWarning(
						"[ParticlePool] Could not play particle system " + particleName + " since there is no pooled instances left!");
				}
			}
			else
			{
				Debug.LogWarning(
					"[ParticlePool] Could not find particle system with name " + particleName + ", is this part of the pool?");
			}
		}
	}
}
