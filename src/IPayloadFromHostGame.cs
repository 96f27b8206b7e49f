namespace Bowser
{
	/// <summary>
	/// Data a Host Game hands to Bowser, kept in <see cref="BowserDataToHostGame.payloadFromHostGame"/>
	/// </summary>
	public interface IPayloadFromHostGame
	{
	}
}
