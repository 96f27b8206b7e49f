/*
 * Holds a deep link's destination, room ID and match ID as a serializable value that also serves
 * as a Bowser-to-host payload.
 */
namespace Bowser
{
	using System;

	/// <summary>
	/// Data parsed from a deep link payload
	/// </summary>
	[Serializable]
	public class DeepLinkData : IPayloadFromBowser
	{
		public string destination;
		public string roomId;
		public string matchId;

		public DeepLinkData(string destination, string roomId, string matchId)
		{
			this.destination = destination;
			this.roomId = roomId;
			this.matchId = matchId;
		}

		public override string ToString()
		{
			return $"Destination: {destination}, RoomId: {roomId}, MatchId: {matchId}";
		}
	}
}
