namespace Bowser
{
	/// <summary>
	/// Object holding information to send back to Host Game's <see cref="IBowserAPIListener.OnWillStartTransition"/> callback
	/// </summary>
	public class BowserDataToHostGame
	{
		/// <summary>
		/// Deep Link data received as IDeepLinkPayload
		/// <see cref="BowserDeepLink"/>
		/// </summary>
		public IPayloadFromHostGame payloadFromHostGame;

		/// <summary>
		/// Bowser-> Host payload. Contains match ID and room ID
		/// </summary>
		public IPayloadFromBowser payloadFromBowser;

		/// <summary>
		/// Data sent back using deep linking on TransitionOut to the Host
		/// </summary>
		public DeepLinkData returnDeepLinkData;

		/// <summary>
		/// Failure Reason to send back to the Host
		/// </summary>
		public IBowserAPI.FailureReason failureReason;
	}
}
