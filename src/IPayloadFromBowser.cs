namespace Bowser
{
	/// <summary>
	/// Data Bowser hands back to the Host Game, kept in <see cref="BowserDataToHostGame.payloadFromBowser"/>
	/// </summary>
	public interface IPayloadFromBowser
	{
	}
}
