using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Looks up the components a script is built from, and says so in the log when one is missing.
    /// </summary>
    public static class Find
    {
        /// <summary>
        /// Searches inactive children too. On a miss it logs against root and still returns null,
        /// so callers must handle null.
        /// </summary>
        public static T ComponentInChildren<T>(Component root) where T : Component
        {
            T component = root.GetComponentInChildren<T>(true);
            if (component == null)
            {
                BowserLog.LogError($"No {typeof(T).Name} found under {root.name}", root);
            }
            return component;
        }

        /// <summary>
        /// Looks only on gameObject itself. caller is used only as the log context.
        /// </summary>
        public static T ComponentOnGameObject<T>(object caller, GameObject gameObject)
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                BowserLog.LogError($"No {typeof(T).Name} found on {gameObject.name}", caller);
            }
            return component;
        }
    }
}
