using UnityEngine;

namespace Bowser.Core {
	/// <summary>
	/// Lists the particle prefabs to pool, with pool size and life time for each
	/// </summary>
	public class BowserParticlePoolData : MonoBehaviour {
		[System.Serializable]
		public struct ParticlePoolEntry
		{
			public GameObject prefab;
			public int poolSize;
			/// <summary>
			/// Seconds an instance stays out of the pool after each play.
			/// </summary>
			public float lifeTime;
		}

		public ParticlePoolEntry[] particlesToPool;

	}
}
