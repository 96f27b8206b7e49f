// Stand-in for Photon Realtime's Player: one client's view of an actor in a room (or of itself).
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class Player
    {
        private readonly LoadBalancingClient client;

        internal Player(LoadBalancingClient client, int actorNumber, bool isLocal, Hashtable properties)
        {
            this.client = client;
            ActorNumber = actorNumber;
            IsLocal = isLocal;
            CustomProperties = properties;
        }

        /// <summary>Number of the actor in the current room; -1 while the player is in no room.</summary>
        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public Hashtable CustomProperties { get; }

        /// <summary>Merges the properties in at once; in a room the server copy is updated and every member gets OnPlayerPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            CustomProperties.Merge(propertiesToSet);
            Hashtable changed = propertiesToSet.Copy();
            Room room = client.CurrentRoom;
            if (room != null && room.server == null) client.Post(() => client.Fire<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(this, changed)));
            else PhotonServer.SetPlayerProperties(client, this, changed);
            return true;
        }

        public override string ToString() => $"Player #{ActorNumber}";
    }
}
