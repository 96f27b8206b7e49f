/*
 * Generic callbacks run when an instance of T spawns or despawns.
 */
namespace Bowser.Core
{
    public interface ISpawnDespawnDelegate<T>
    {
        void OnSpawn(T instance);
        void OnDespawn(T instance);
    }
}
