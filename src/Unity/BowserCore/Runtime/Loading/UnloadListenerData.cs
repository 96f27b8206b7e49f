/*
 * Calls OnUnload on each listed component that implements IUnloadListener, in array order, and
 * skips other components without warning.
 */
using UnityEngine;

namespace Bowser
{
    public class UnloadListenerData : MonoBehaviour
    {
        public Component[] unloadListeners;

        public void Unload()
        {
            foreach (Component component in unloadListeners)
            {
                if (component is IUnloadListener unloadListener)
                {
                    unloadListener.OnUnload();
                }
            }
        }
    }
}
