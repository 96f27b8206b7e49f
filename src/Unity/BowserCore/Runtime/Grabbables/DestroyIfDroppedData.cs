/*
 * Pool listener component carrying destroy settings, runtime timers and flags for a grabbable.
 * Pool instantiation raises OnInstantiate, and pool unload runs Stop, which drops that callback.
 */
using Bowser.Core;
using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser
{
    public class DestroyIfDroppedData : MonoBehaviour, IBowserPhotonPrefabPoolListener
    {
        [Tooltip("How many seconds before this grabbable is destroyed")]
        public float destroyTimeout = 300.0f;
        public PhotonView photonView;
        public float destroyBelowHeight = 0.32f;
        public float instantlyDestroyBelowHeight = -100.0f;
        public Action OnInstantiate;
        
        /// <summary>
        /// Hidden from the Inspector, and this component never reads or writes these three fields.
        /// </summary>
        [HideInInspector]
        public float destroyTimer;
        [HideInInspector]
        public bool forceDestroy;
        [HideInInspector]
        public bool takingOwnership;
        
        public void OnPoolInstantiate()
        {
            OnInstantiate?.Invoke();
        }

        public void OnPoolDestroy() { }

        void IBowserPhotonPrefabPoolListener.OnPoolUnload()
        {
            Stop();
        }
        
        public void Stop()
        {
            OnInstantiate = null;
        }
    }
}
