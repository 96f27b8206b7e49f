namespace Bowser.PrivateRooms
{
    using System.Threading.Tasks;

    /// <summary>
    /// Private rooms kept by the Bowser backend, reached by their access code
    /// </summary>
    public interface IPrivateRoomService
    {
        Task<PrivateRoom> CreateRoom(int targetFloor, string customId = null);
        Task<PrivateRoom> GetPrivateRoom(string code);
    }
}
