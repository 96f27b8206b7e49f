/*
 * Contract for the room entry API. It takes the integration, game properties and a listener
 * through Setup, then offers ways to create, join, quick join or deep link into public and private
 * rooms. Tick drives it and Stop ends it. FailureReason lists why such a request can fail, from a
 * request already in progress to a full room.
 */
namespace Bowser
{
    public interface IBowserAPI
    {
        public enum FailureReason
        {
            None,
            Unknown,
            RequestAlreadyInProgress,
            RequestToPrivateRoomServiceFailed,
            RequestFailedPublicRoomDoesNotExist,
            RequestToPrivateRoomServiceFailedRoomNotFound,
            RequestFailedCodeIsNotValidPrivateOrPublicRoom,
            NotABowserDeepLink,
            /// <summary>
            /// Termination's protocol has it's own error code,
            /// which we received over the network.
            /// </summary>
            LostConnection,
            FailedToJoinRoom,
            FailedToJoinRoomWasFull
        }

        void Setup(BowserIntegration bowserIntegration, BowserGameProperties gameProperties, IBowserAPIListener bowserAPIListener);
        void CreateAndJoinPublicRoom();
        /// <summary>
        /// targetFloor is 1 when callers omit it, here and for the custom id variant.
        /// </summary>
        void CreateAndJoinPrivateRoom(int targetFloor = 1);
        void CreateAndJoinPrivateRoomWithCustomId(string customId, int targetFloor = 1);
        void CreateOrJoinPublicRoom(string roomCode);
        void JoinPublicRoom(string roomCode);
        void JoinPrivateRoom(string roomCode);
        void QuickJoin();
        void JoinWithCode(string code);
        void DeepLinkIntoBowser(DeepLinkData deepLinkData);
        void Tick();
        void Stop();
    }
}
