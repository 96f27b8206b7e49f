namespace Bowser.Networking
{
    /// <summary>
    /// Generally an abstraction on the Photon server timestamp.
    /// For work involving the network time when working with the server.
    /// </summary>
    public interface IServerTimestampProvider
    {
        /// <summary>
        /// An int timestamp can wrap past int.MaxValue. Differences taken by subtraction still come
        /// out right across the wrap.
        /// </summary>
        int GetServerTimestamp();
        float GetSnapshotInterval();
    }
}
