/*
 * Forwards object-pool lifecycle events from one GameObject to the listener components assigned to
 * it. Photon calls OnPhotonInstantiate when the object is network-instantiated, and that call is
 * relayed to listeners as OnPoolInstantiate. OnPoolDestroy and OnPoolUnload are relayed unchanged.
 * Null entries, and entries that do not implement IBowserPhotonPrefabPoolListener, are skipped by
 * the cast; OnValidate reports the wrongly typed ones in the editor.
 */
using UnityEngine;
using Photon.Pun;

namespace Bowser.Core
{
    public class BowserPhotonPrefabPoolEntry : MonoBehaviour, IPunInstantiateMagicCallback
    {
        [Header("Code Setup")]
        public Component primaryComponent;
        
        [Header("Pool Events")]
        public Component[] listeners;

        private void OnValidate()
        {
            if (listeners is null) return;
            foreach (var listener in listeners)
            {
                // Null slots are not reported, only components of the wrong type.
                if (listener != null && listener is not IBowserPhotonPrefabPoolListener)
                {
                    Debug.LogError($"Prefab pool cleanup listener {listener} doesn't implement the interface IBowserPhotonPrefabPoolListener :(");
                }
            }
        }

        public void OnPoolDestroy()
        {
            if (listeners is null) return;
            for (int i = 0; i < listeners.Length; i++)
            {
                (listeners[i] as IBowserPhotonPrefabPoolListener)?.OnPoolDestroy();
            }
        }
        
        public void OnPoolUnload()
        {
            if (listeners is null) return;
            for (int i = 0; i < listeners.Length; i++)
            {
                (listeners[i] as IBowserPhotonPrefabPoolListener)?.OnPoolUnload();
            }
        }

        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            if (listeners is null) return;
            for (int i = 0; i < listeners.Length; i++)
            {
                (listeners[i] as IBowserPhotonPrefabPoolListener)?.OnPoolInstantiate();
            }
        }
    }
}
