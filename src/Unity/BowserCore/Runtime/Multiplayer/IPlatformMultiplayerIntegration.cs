/*
 * Platform multiplayer hooks. Setup has an empty default body, so implementers may omit it.
 */
namespace Bowser
{
    public interface IPlatformMultiplayerIntegration
    {
        void Setup()
        {
            
        }
        void Tick();
        bool CanInvitePlayer();
        void ShowPlatformInvitePanel();
        void Stop();
    }
}
