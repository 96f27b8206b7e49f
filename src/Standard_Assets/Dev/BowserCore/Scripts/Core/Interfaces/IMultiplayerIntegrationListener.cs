/*
 * Hooks to leave the online session or hand deep link data to the host game.
 */
namespace Bowser
{
    public interface IMultiplayerIntegrationListener
    {
        void LeaveCurrentOnlineSession();
        void SendToHostGame(DeepLinkData deepLinkData);
    }
}
