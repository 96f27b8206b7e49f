// Stand-in for Photon PUN's prefab pool (IPunPrefabPool, DefaultPool), serialization (IPunObservable,
// PhotonStream, PhotonMessageInfo) and instantiation callback (IPunInstantiateMagicCallback).
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    /// <summary>Instantiates prefabs the host registered in ResourceCache (there are no Resources folders here); instances come back inactive.</summary>
    public class DefaultPool : IPunPrefabPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out GameObject prefab) || prefab == null)
            {
                Debug.LogError($"DefaultPool failed to load \"{prefabId}\": no such prefab in its ResourceCache.");
                return null;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject instance = Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            return instance;
        }

        public void Destroy(GameObject gameObject) => Object.Destroy(gameObject);
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    /// <summary>A queue of values: written by the owner's OnPhotonSerializeView, read in the same order by the others'.</summary>
    public class PhotonStream
    {
        private readonly Queue<object> values;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            values = new Queue<object>(incomingData ?? new object[0]);
        }

        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;

        public void SendNext(object obj)
        {
            if (IsWriting) values.Enqueue(obj);
            else Debug.LogError("SendNext() on a PhotonStream that is reading.");
        }

        public object ReceiveNext()
        {
            if (IsReading && values.Count > 0) return values.Dequeue();
            Debug.LogError(IsWriting ? "ReceiveNext() on a PhotonStream that is writing." : "ReceiveNext() read past the end of the PhotonStream.");
            return null;
        }

        internal object[] ToArray() => values.ToArray();

    }

    public readonly struct PhotonMessageInfo
    {
        public PhotonMessageInfo(Player sender, double sentServerTime)
        {
            Sender = sender;
            SentServerTime = sentServerTime;
        }

        public Player Sender { get; }
        /// <summary>Server time in seconds when the message was sent.</summary>
        public double SentServerTime { get; }
    }
}

namespace Photon.Pun
{
    using UnityEngine;

    /// <summary>PUN's own transform and rigidbody sync components: named by the scripts, not used by their scenes.</summary>
    public class PhotonTransformView : MonoBehaviour { }

    public class PhotonRigidbodyView : MonoBehaviour { }
}
