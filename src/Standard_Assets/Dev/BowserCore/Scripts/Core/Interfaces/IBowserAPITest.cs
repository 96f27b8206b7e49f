/*
 * Test-only setup that injects the private room service, room list updater and entrypoint loader,
 * and lets tests swap listeners and set a payload directly.
 */
using Bowser.PrivateRooms;

namespace Bowser
{
    public interface IBowserAPITest
    {
        void SetupForTests(BowserIntegration bowserIntegration, BowserGameProperties gameProperties, IBowserAPIListener bowserAPIListener, IPrivateRoomService bowserPrivateRoomService, IRoomListUpdater roomListUpdater, EntrypointLoader entrypointLoader);
        void AddListener(IBowserAPIListener listener);
        void RemoveListener(IBowserAPIListener listener);
        void SetPayload(BowserDataToHostGame testPayload);
    }
}
