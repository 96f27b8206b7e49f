/*
 * Carries a pending room entry into a network connection, and back out again on failure. Start
 * subscribes to network manager events. ConnectToNetworkRoomWithCallback then reads and clears the
 * routing info on the integration, and either connects or calls the callback at once. When the
 * manager signals it is ready, JoinRoom creates or joins the stored room, and OnConnected pauses
 * networking and hands over to the game state. A lost connection or failed join instead records a
 * failure reason, disconnects and loads the return scene.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Bowser {
    public class BowserRouting : ILogicLifecycle<BowserRouting>  {
        private INetworkManager networkManager;
        private BowserIntegration bowserIntegration;
        private BowserTransitionRoutingInfo transitionInfo;
        private Action switchToGameStateAction;
        public BowserRouting(INetworkManager networkManager, BowserIntegration bowserIntegration) {
            this.networkManager = networkManager;
            this.bowserIntegration = bowserIntegration;
        }
        /// <summary>
        /// Start must already have subscribed, since the join happens only in response to
        /// onReadyToJoinRoom. The routing info is cleared on both paths, so it is consumed by this
        /// call.
        /// </summary>
        public void ConnectToNetworkRoomWithCallback(Action switchToGameStateCallback) {
            BowserTransitionRoutingInfo transitionData = bowserIntegration.bowserRoutingInfo;
            if (transitionData?.enteringBowserInfo != null) {
                transitionInfo = transitionData;
                switchToGameStateAction = switchToGameStateCallback;
                networkManager.SetupConnection(true);
                networkManager.TryConnecting(bowserIntegration.gameProperties.bowserNetworkParameters.GetMultiplayerProtocolVersion());
            } else {
                switchToGameStateCallback.Invoke();
            }
            bowserIntegration.ClearRoutingInfo();
        }
        private void OnRoomRequestConnectionLost() {
            LeaveRoomAndReturnToHost(IBowserRoomTracking.ExitReason.Disconnect);
        }
        private void OnFailedToJoinRoom(NetworkErrorCode returnCode) {
            IBowserRoomTracking.ExitReason exitReason = IBowserRoomTracking.ExitReason.FailedToJoinRoom;
            if (returnCode == NetworkErrorCode.GameFull) {
                exitReason = IBowserRoomTracking.ExitReason.FailedToJoinRoomWasFull;
            }
            LeaveRoomAndReturnToHost(exitReason);
        }
        public BowserRouting Start() {
            StartListeningForEvents();
            return this;
        }
        public void End() {
            StopListeningForEvents();
            switchToGameStateAction = null;
            networkManager = null;
        }
        private void StartListeningForEvents() {
            networkManager.onLostConnection += OnRoomRequestConnectionLost;
            networkManager.onFailedToJoinRoom += OnFailedToJoinRoom;
            networkManager.onReadyToJoinRoom += JoinRoom;
        }
        private void StopListeningForEvents() {
            networkManager.onLostConnection -= OnRoomRequestConnectionLost;
            networkManager.onFailedToJoinRoom -= OnFailedToJoinRoom;
            networkManager.onReadyToJoinRoom -= JoinRoom;
        }
        /// <summary>
        /// Requires transitionInfo to have been set by ConnectToNetworkRoomWithCallback.
        /// </summary>
        private void JoinRoom() {
            EnteringBowser enteringBowserInfo = transitionInfo.enteringBowserInfo;
            networkManager.CreateOrJoinRoom(enteringBowserInfo.roomName, OnConnected, enteringBowserInfo.privateRoomCode);
        }
        /// <summary>
        /// Clears the callback and drops the event subscriptions after the hand-off, so a later
        /// connection loss no longer sends the player back to the host scene from here.
        /// </summary>
        private void OnConnected() {
            networkManager.SetPlayerTimeToLive(1);
            bowserIntegration.SetGameProperties(bowserIntegration.gameProperties);
            networkManager.PauseNetworking();
            switchToGameStateAction?.Invoke();
            switchToGameStateAction = null;
            StopListeningForEvents();
        }
        /// <summary>
        /// Exit reasons without a matching failure reason clear any stored reason. The return scene
        /// loads asynchronously, and queued objects are destroyed and game properties cleared only
        /// once it has finished.
        /// </summary>
        public void LeaveRoomAndReturnToHost(IBowserRoomTracking.ExitReason exitReason) {
            switch (exitReason) {
                case IBowserRoomTracking.ExitReason.Disconnect:
                    bowserIntegration.SetFailureReason(IBowserAPI.FailureReason.LostConnection);
                    break;
                case IBowserRoomTracking.ExitReason.FailedToJoinRoom:
                    bowserIntegration.SetFailureReason(IBowserAPI.FailureReason.FailedToJoinRoom);
                    break;
                case IBowserRoomTracking.ExitReason.FailedToJoinRoomWasFull:
                    bowserIntegration.SetFailureReason(IBowserAPI.FailureReason.FailedToJoinRoomWasFull);
                    break;
                default:
                    bowserIntegration.ClearFailureReason();
                    break;
            }
            StopListeningForEvents();
            networkManager.Disconnect();
            SceneManager.LoadSceneAsync(bowserIntegration.GetReturnScene()).completed += delegate(AsyncOperation operation) {
                if (bowserIntegration.gameObjectsToDestroyUponExit != null) {
                    while (bowserIntegration.gameObjectsToDestroyUponExit.Count > 0) {
                        GameObject go = bowserIntegration.gameObjectsToDestroyUponExit.Dequeue();
                        // Unity's overloaded null check also skips objects that were already
                        // destroyed elsewhere.
                        if (go != null) {
                            UnityEngine.Object.Destroy(go);    
                        }
                    }
                }
                
                bowserIntegration.SetGameProperties(null);
            };
        }
    }
}
