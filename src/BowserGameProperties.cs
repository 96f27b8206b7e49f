namespace Bowser
{
	/// <summary>
	/// Set up game properties
	/// </summary>
	public class BowserGameProperties
	{
		// Network properties
		public IBowserNetworkParameters bowserNetworkParameters;
		
		// Player properties
		public IBowserPlayerParameters bowserPlayerParameters;
		
		// Bowser Sound Settings
		public IBowserIntegrationSettings bowserIntegrationSettings;
		
		/// <summary>
		/// Payload the host game passed in; BowserDataToHostGame carries this same type back to the
		/// host.
		/// </summary>
		public IPayloadFromHostGame payloadFromHostGame;
		
		/// <summary>
		/// The exit scene to be used when leaving Bowser
		/// </summary>
		public string returnScene;
	}
}
