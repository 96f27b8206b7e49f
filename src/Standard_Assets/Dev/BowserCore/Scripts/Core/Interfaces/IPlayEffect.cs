using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Interface for working with a Bowser F-X system.
    /// </summary>
    public interface IPlayEffect
    {
        /// <summary>
        /// warnOnOutInstances is true unless the caller opts out.
        /// </summary>
        void PlayEffectAt(string particleName, Vector3 position, Quaternion rotation, bool warnOnOutInstances = true);
    }
}
