/*
 * Adapts two actions to the spawn and despawn interface; either action may be null, and the public
 * fields can be swapped after construction.
 */
using System;
using Bowser.Core;

namespace Bowser.Core
{
    public class SpawnDespawnDelegate<T> : ISpawnDespawnDelegate<T>
    {
        public Action<T> onSpawn;
        public Action<T> onDespawn;

        public SpawnDespawnDelegate(Action<T> onSpawn, Action<T> onDespawn)
        {
            this.onSpawn = onSpawn;
            this.onDespawn = onDespawn;
        }

        public void OnSpawn(T instance)
        {
            onSpawn?.Invoke(instance);
        }

        public void OnDespawn(T instance)
        {
            onDespawn?.Invoke(instance);
        }
    }
}
