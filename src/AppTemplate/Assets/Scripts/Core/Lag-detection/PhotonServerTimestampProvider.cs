/*
 * Supplies Photon's server clock in milliseconds and the snapshot interval in seconds as 1 /
 * SerializationRate; for example, a rate of 10 gives 0.1 s.
 */
using Photon.Pun;

namespace Bowser.Networking
{
    public class PhotonServerTimestampProvider : IServerTimestampProvider
    {
        public int GetServerTimestamp()
        {
            return PhotonNetwork.ServerTimestamp;
        }

        public float GetSnapshotInterval()
        {
            return 1.0f / PhotonNetwork.SerializationRate;
        }
    }  
}
