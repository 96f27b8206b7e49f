// Stand-in for Photon Realtime's callback interfaces (connection, lobby, matchmaking, in-room) and PUN's
// ownership and view callbacks (controller and owner changes).
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
        void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
    }

    public interface IMatchmakingCallbacks
    {
        void OnFriendListUpdate(List<FriendInfo> friendList);
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    /// <summary>Called on PhotonNetwork's callback targets when a view's owner changes or is asked for.</summary>
    public interface IPunOwnershipCallbacks
    {
        void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer);
        void OnOwnershipTransfered(PhotonView targetView, Player previousOwner);
        void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest);
    }

    /// <summary>A view's callback target (PhotonView.AddCallbackTarget).</summary>
    public interface IPhotonViewCallback { }

    /// <summary>Called on a view's callback targets when its controller changes.</summary>
    public interface IOnPhotonViewControllerChange : IPhotonViewCallback
    {
        void OnControllerChange(Player newController, Player previousController);
    }

    /// <summary>Called on a view's callback targets when its owner changes (a scene view's owner is the master client).</summary>
    public interface IOnPhotonViewOwnerChange : IPhotonViewCallback
    {
        void OnOwnerChange(Player newOwner, Player previousOwner);
    }
}
