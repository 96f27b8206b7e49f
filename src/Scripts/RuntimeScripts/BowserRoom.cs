using Bowser.Core;
using Fidelity.Localization;
using Fidelity.Singleton;
namespace Bowser {
    /// <summary>
    /// Room data for one lobby entry; a room is private exactly when it has a non-empty private
    /// code.
    /// </summary>
    public class BowserRoom : INetworkedRoomData {
        public string photonRoomName; // the full name of this room in photon.
        public string publicRoomNumber; // the public name of this room, aka the string as the player will see it inside the elevator menus and could enter into the join field.
        public string privateRoomCode; // the 5 character code for private rooms.
        public int? floor; 

        public bool IsPrivate => !string.IsNullOrEmpty(privateRoomCode);
        /// <summary>
        /// Private rooms show a localized label, not their code; RoomCode gives whichever code
        /// identifies the room.
        /// </summary>
        public string DisplayName => IsPrivate ? Singleton<Locale>.Instance.GetString("bowser/elevator/privateroom") : publicRoomNumber;
        public string RoomCode => IsPrivate ? privateRoomCode : publicRoomNumber;
    }
}
