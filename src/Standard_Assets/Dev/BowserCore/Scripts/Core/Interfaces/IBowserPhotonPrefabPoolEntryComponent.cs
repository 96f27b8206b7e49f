/*
 * Pooled Photon component exposing its entry and view; the index is write-only.
 */
using Photon.Pun;

namespace Bowser.Core
{
    public interface IBowserPhotonPrefabPoolEntryComponent
    {
        BowserPhotonPrefabPoolEntry PoolEntry { get; }
        int PoolIndex { set; }
        PhotonView PhotonView { get; }
    }
}
