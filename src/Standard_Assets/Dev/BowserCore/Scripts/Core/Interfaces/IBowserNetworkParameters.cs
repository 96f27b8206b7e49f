/*
 * Supplies the API base URL and multiplayer protocol version strings.
 */
namespace Bowser
{
    public interface IBowserNetworkParameters
    {
        string GetBowserApiBaseUrl();
        string GetMultiplayerProtocolVersion();
    }
}
