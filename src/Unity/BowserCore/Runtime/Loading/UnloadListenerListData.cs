/*
 * Passes an unload to each listed UnloadListenerData in array order, and each then notifies its
 * own listeners.
 */
using UnityEngine;

namespace Bowser
{
    public class UnloadListenerListData : MonoBehaviour
    {
        public UnloadListenerData[] unloadListeners;

        public void Unload()
        {
            foreach (var unloadListenerData in unloadListeners)
            {
                unloadListenerData.Unload();
            }
        }
    }
}
