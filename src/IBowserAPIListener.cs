namespace Bowser
{
	using System.Collections.Generic;

	/// <summary>
	/// Callbacks for errors and room creation
	/// Note: OnWillStartTransition isn't a defined interface method to allow for editor use of BowserAPI without it being
	/// implemented. See OnWillStartTransition calls within Bowser for check that it's implemented
	/// </summary>
	public interface IBowserAPIListener
	{
		void OnConnecting();
		void OnConnectionReady();
		void OnConnectionLost();
		void OnRoomListUpdate(List<RoomDisplayInfo> roomDisplayInfos);
		void OnRoomRequestError(IBowserAPI.FailureReason failureReason);
		void OnServiceStopped();
		/// <summary>
		/// Default interface implementation, so implementers may leave it out; it can only be
		/// called through an IBowserAPIListener reference.
		/// </summary>
		public void OnWillStartTransition() { return; } // This is an extra, BowserAPI just needs to notify if implemented
	}
}
