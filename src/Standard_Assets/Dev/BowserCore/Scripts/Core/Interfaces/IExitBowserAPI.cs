namespace Bowser
{
    public interface IExitBowserAPI
    {
        void Setup(BowserIntegration bowserIntegration);
        BowserDataToHostGame GetPayload();
        //Used to determine if the client has an expected payload.
        bool HasPayloadForHost();
        /// <summary>
        /// Drops the payloads kept for the host game.
        /// </summary>
        void ClearPayloadsForHostGame();
    }
}
