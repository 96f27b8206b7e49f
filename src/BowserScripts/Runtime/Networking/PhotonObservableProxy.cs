/*
 * Lets several observers share one PhotonView observable slot. OnPhotonSerializeView passes the
 * same stream to each list target in the order they were added, then to each handler along with
 * the object it was registered for. List targets must be added in the same order on every client,
 * so values are read back in the order they were written.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class PhotonObservableProxy : MonoBehaviour, IPunObservable
    {
        List<IPunObservable> targets = new List<IPunObservable>();
        Dictionary<Object, IBowserPunObservable> handlerTargets = new Dictionary<Object, IBowserPunObservable>();

        public void AddTarget(IPunObservable target)
        {
            targets.Add(target);
        }

        public void RemoveTarget(IPunObservable target)
        {
            targets.Remove(target);
        }

        /// <summary>
        /// Keyed by instance, so registering the same instance twice throws.
        /// </summary>
        public void AddHandlerTarget(IBowserPunObservable handler, Object instance)
        {
            handlerTargets.Add(instance, handler);
        }

        public void RemoveHandlerTarget(IBowserPunObservable target, Object instance)
        {
            // Removal uses only the instance; the handler argument is not consulted.
            handlerTargets.Remove(instance);
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            for (int i = 0; i < targets.Count; ++i)
            {
                targets[i]?.OnPhotonSerializeView(stream, info);
            }

            foreach (var pair in handlerTargets)
            {
                pair.Value.OnPhotonSerializeView(stream, info, pair.Key);
            }
        }

        public void Stop()
        {
            targets.Clear();
            handlerTargets.Clear();
        }

        /// <summary>
        /// Dropping all targets on destroy stops the proxy from holding references to them.
        /// </summary>
        private void OnDestroy()
        {
            Stop();
        }
    }
}
