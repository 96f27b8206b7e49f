/*
 * Player lookups by actor number: room membership, local check, player object, id and name, plus
 * an event raised when a remote player leaves.
 */
using Bowser.Voice;

namespace Bowser
{
    public interface IPlayerManager
    {
        int LocalPlayerActorNumber { get; }

        bool IsPlayerInRoom(int actorNumber);
        bool IsLocalPlayer(int actorNumber);
        PlayerManager.NetworkedPlayer GetPlayer(int actorNumber);
        string GetPlayerId(int actorNumber);
        string GetPlayerName(int actorNumber);
        event PlayerManager.OnRemotePlayerLeftHandler OnRemotePlayerLeftRoom;
    }
}
