namespace Bowser.PrivateRooms
{
    /// <summary>
    /// A private room as the backend answers it: the Photon room to join and the code players share
    /// </summary>
    public class PrivateRoom
    {
        public string photonRoomId;
        public string accessCode;
    }
}
