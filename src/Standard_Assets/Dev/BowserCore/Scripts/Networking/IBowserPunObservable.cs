/*
 * Photon serialization callback that also receives a Unity Object instance; declared in the global
 * namespace.
 */
using Photon.Pun;
using UnityEngine;

public interface IBowserPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, Object instance);
}
