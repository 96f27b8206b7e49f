using ExitGames.Client.Photon;

namespace Bowser
{
	public interface IBowserRoomTracking
	{
		/// <summary>
		/// None comes first, so it is default(ExitReason).
		/// </summary>
		public enum ExitReason
		{
			None,
			ExitDoor,
			ExitHandMenuButton,
			GroupLaunch,
			DeepLink,
			Disconnect,
			DeclinedCodeOfConduct,
			FailedToJoinRoom,
			FailedToJoinRoomWasFull,
		}

		/// <summary>
		/// Has a default body, so implementers may omit it. Every other member must be implemented.
		/// </summary>
		public void OnBowserLaunched() { }
		public void OnBowserClosed(ExitReason exitReason);
		public void OnJoinedRoom(int playerCount);
		public void OnLeftRoom();

		// failed to join room
		public void TrackJoinRoomFailed(short returnCode, string message);

		// failed to create room
		public void TrackCreateRoomFailed(short returnCode, string message);

		// lost a connection during a room
		public void TrackLostConnection(string cause);
	}
}
