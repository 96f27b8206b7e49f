/*
 * Drives room selection and the hand-off into the Bowser entry scene. Setup (or SetupForTests)
 * wires a room list updater, a private room service and an entrypoint loader; Tick must then be
 * called regularly to poll the updater and advance a small state machine that reports connection
 * changes to the registered listeners. Each room request first checks that no request is underway.
 * It then resolves a room name either locally through BowserRoomManager or by awaiting the private
 * room service, and ends in TransitionToBowser, which stores the room in the integration and loads
 * the entry scene. Failures reach listeners through OnRoomRequestError and are not thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bowser.Core;
using Bowser.PrivateRooms;
using Fidelity.Authentication;
using InspectorToolkit;
using Photon.Pun;
namespace Bowser {
    /// <summary>
    /// The IExitBowserAPI and IBowserAPITest members are implemented explicitly, so they can be
    /// reached only through those interface types.
    /// </summary>
    public class BowserAPI : IBowserAPI, IExitBowserAPI, IBowserAPITest {
        /// <summary>
        /// Every notification goes to a snapshot of this list; Stop clears it, so listeners
        /// registered at that point hear nothing afterwards.
        /// </summary>
        private List<IBowserAPIListener> bowserAPIListeners = new List<IBowserAPIListener>();
        private BowserGameProperties bowserGameProperties;
        /// <summary>
        /// Tracks public rooms across updates, so request methods can pick or check room names
        /// without waiting on the network.
        /// </summary>
        private readonly BowserRoomManager bowserRoomManager = new BowserRoomManager();
        /// <summary>
        /// Created only by Setup and handed to the private room service factory; it stays null
        /// after SetupForTests, which Stop handles with a null-conditional Cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private IPrivateRoomService bowserPrivateRoomService;
        private EntrypointLoader entrypointLoader;
        private IRoomListUpdater roomListUpdater;
        private BowserIntegration bowserIntegration;
        /// <summary>
        /// Must run before Tick or any request, since the other methods use the objects created
        /// here. A null bowserNetworkParameters gives a null base URL and protocol version instead
        /// of throwing here.
        /// </summary>
        public void Setup(BowserIntegration integration, BowserGameProperties gameProperties, IBowserAPIListener bowserAPIListener) {
            bowserIntegration = integration;
            bowserGameProperties = gameProperties;
            bowserAPIListeners.Add(bowserAPIListener);
            cancellationTokenSource = new CancellationTokenSource();
            bowserPrivateRoomService = new PrivateRoomServiceFactory() {
                cancellationTokenSource = cancellationTokenSource
            }.CreatePrivateRoomService(gameProperties.bowserNetworkParameters?.GetBowserApiBaseUrl());
            roomListUpdater = new PhotonRoomListUpdater();
            entrypointLoader = new EntrypointLoader();
            Initialize();
        }
        /// <summary>
        /// Same wiring as Setup but with injected collaborators, and no cancellation source is
        /// created.
        /// </summary>
        void IBowserAPITest.SetupForTests(BowserIntegration bowserIntegration, BowserGameProperties gameProperties, IBowserAPIListener bowserAPIListener, IPrivateRoomService bowserPrivateRoomService, IRoomListUpdater roomListUpdater, EntrypointLoader entrypointLoader) {
            this.bowserIntegration = bowserIntegration;
            this.bowserGameProperties = gameProperties;
            bowserAPIListeners.Add(bowserAPIListener);
            this.bowserPrivateRoomService = bowserPrivateRoomService;
            this.roomListUpdater = roomListUpdater;
            this.entrypointLoader = entrypointLoader;
            Initialize();
        }
        /// <summary>
        /// Sets only the integration, which is all the payload members below use.
        /// </summary>
        void IExitBowserAPI.Setup(BowserIntegration bowserIntegration) {
            this.bowserIntegration = bowserIntegration;
        }
        void IBowserAPITest.AddListener(IBowserAPIListener listener) {
            bowserAPIListeners.Add(listener);
        }
        void IBowserAPITest.RemoveListener(IBowserAPIListener listener) {
            bowserAPIListeners.Remove(listener);
        }
        void IBowserAPITest.SetPayload(BowserDataToHostGame testPayload) {
            bowserIntegration.SetPayloadFromHostGame(testPayload.payloadFromHostGame);
            bowserIntegration.SetPayloadToHostGameFromBowser(testPayload.payloadFromBowser);
        }
        BowserDataToHostGame IExitBowserAPI.GetPayload() {
            return bowserIntegration.GetPayloadForHostGame();
        }
        bool IExitBowserAPI.HasPayloadForHost() {
            return bowserIntegration.HasPayloadForHost();
        }
        void IExitBowserAPI.ClearPayloadsForHostGame() {
            bowserIntegration.ClearPayloadsForHostGame();
        }
        /// <summary>
        /// The state leaves None before the updater is set up, so listeners receive OnConnecting
        /// before any room list callback can arrive.
        /// </summary>
        private void Initialize() {
            bowserIntegration.SetGameProperties(bowserGameProperties);
            EnterState(State.WaitingForRoomListUpdater);
            roomListUpdater.Setup(bowserGameProperties.bowserNetworkParameters?.GetMultiplayerProtocolVersion(), OnRoomListUpdate);
        }
        /// <summary>
        /// CheckForRoomListUpdate runs inside the per-listener delegate, so the tracker is
        /// refreshed once per listener and not at all when there are none. Repeating the same list
        /// is harmless, because known rooms are overwritten and already removed ones are skipped.
        /// </summary>
        private void OnRoomListUpdate(List<NetworkRoomInfo> roomList) {
            SendListenerUpdate(delegate (IBowserAPIListener l) {
                l.OnRoomListUpdate(bowserRoomManager.CheckForRoomListUpdate(roomList));
            });
        }
        private void SendListenerUpdate(Action<IBowserAPIListener> updateAction) {
            // Iterates a copy, so a listener that adds or removes listeners during its callback
            // does not disturb this pass; such a change applies from the next notification.
            List<IBowserAPIListener> listeners = new List<IBowserAPIListener>(bowserAPIListeners);
            listeners.ForEach(updateAction);
        }
        /// <summary>
        /// Refreshes the tracker with the latest list and takes the lowest free number on floor 1
        /// (the default -1 is clamped to 1). The name is empty when every number is taken.
        /// </summary>
        public void CreateAndJoinPublicRoom() {
            if (RequestInProgress) {
                BowserLog.LogWarning("CreateAndJoinPublicRoom failed. A request is already in progress", this);
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                return;
            }
            TransitionToBowser(bowserRoomManager.GetNewPublicRoomName(roomListUpdater.GetLatestRoomList()));
        }
        /// <summary>
        /// No existence check is made here: the room is later created or joined by name, so any
        /// code reaches the transition.
        /// </summary>
        public void CreateOrJoinPublicRoom(string roomCode) {
            if (RequestInProgress) {
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                BowserLog.LogWarning("CreateOrJoinPublicRoom failed.  A request is already in progress", this);
                return;
            }
            TransitionToBowser(roomCode);
        }
        public void JoinPublicRoom(string roomCode) {
            if (RequestInProgress) {
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                BowserLog.LogWarning("JoinPublicRoom failed.  A request is already in progress", this);
                return;
            }

            // Matches the exact name against the updater's latest list rather than the tracker.
            if (!bowserRoomManager.PublicRoomExists(roomListUpdater.GetLatestRoomList(), roomCode)) {
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestFailedPublicRoomDoesNotExist);
                });
                return;
            }

            TransitionToBowser(roomCode);
        }
        /// <summary>
        /// Entering RequestingToCreatePrivateRoomCode makes RequestInProgress true until the
        /// service answers. Success moves on to TransitioningToRoom; failure moves to
        /// RequestToPrivateRoomServiceFailed, which allows new requests again.
        /// </summary>
        public void CreateAndJoinPrivateRoom(int targetFloor = 1) {
            if (RequestInProgress) {
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                BowserLog.LogWarning("CreateAndJoinPrivateRoom failed. A request is already in progress", this);
                return;
            }
            EnterState(State.RequestingToCreatePrivateRoomCode);
            // The Photon room id becomes the room name, and the access code is passed along as the
            // private code.
            ExecuteTask(bowserPrivateRoomService.CreateRoom(targetFloor), delegate (PrivateRoom privateRoom) {
                BowserLog.Log("CreateAndJoinPrivateRoom.JoinSuccess", this);
                TransitionToBowser(privateRoom.photonRoomId, privateRoom.accessCode);
            }, RequestToPrivateRoomServiceFailed);
        }
        /// <summary>
        /// Same flow as CreateAndJoinPrivateRoom, except that customId is also passed to the
        /// service.
        /// </summary>
        public void CreateAndJoinPrivateRoomWithCustomId(string customId, int targetFloor = 1) {
            if (RequestInProgress) {
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                BowserLog.LogWarning("CreateAndJoinPrivateRoomWithCustomId failed. A request is already in progress", this);
                return;
            }
            EnterState(State.RequestingToCreatePrivateRoomCode);
            ExecuteTask(bowserPrivateRoomService.CreateRoom(targetFloor, customId), delegate (PrivateRoom privateRoom) {
                TransitionToBowser(privateRoom.photonRoomId, privateRoom.accessCode);
            }, RequestToPrivateRoomServiceFailed);
        }
        /// <summary>
        /// Looks the code up through the service; a 404 from it reaches listeners as room not
        /// found.
        /// </summary>
        public void JoinPrivateRoom(string roomCode) {
            if (RequestInProgress) {
                BowserLog.LogWarning("JoinPrivateRoom failed. A request is already in progress", this);
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                return;
            }
            EnterState(State.RequestingToFetchPrivateRoomCode);
            ExecuteTask(bowserPrivateRoomService.GetPrivateRoom(roomCode), delegate (PrivateRoom privateRoom) {
                TransitionToBowser(privateRoom.photonRoomId, privateRoom.accessCode);
            }, RequestToPrivateRoomServiceFailed);
        }
        public void QuickJoin() {
            if (RequestInProgress) {
                BowserLog.LogWarning("QuickJoin failed. A request is already in progress", this);
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                return;
            }
            
            // Uses the display list from the last room list update, so no network call is made;
            // when every listed room is full, a new number is chosen.
            string firstPublicRoomAvailable = bowserRoomManager.GetFirstPublicRoomAvailable();
            TransitionToBowser(firstPublicRoomAvailable);
        }
        /// <summary>
        /// A code is tried as a public number (1000 to 1999) before it is tried as a private code,
        /// so "1500" goes to JoinPublicRoom even if it also has the private code length. The called
        /// methods repeat the busy check, which passes because nothing has changed in between.
        /// </summary>
        public void JoinWithCode(string code) {
            if (RequestInProgress) {
                BowserLog.LogWarning("JoinWithCode failed. A request is already in progress", this);
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                return;
            }
            if (bowserRoomManager.IsValidPublicRoomNumber(code)) {
                JoinPublicRoom(code);
                return;
            }
            if (bowserRoomManager.IsValidPrivateRoomCode(code)) {
                JoinPrivateRoom(code);
                return;
            }
            BowserLog.LogWarning("JoinWithCode failed. The code is not a valid public or private room", this);
            SendListenerUpdate(delegate (IBowserAPIListener l) {
                l.OnRoomRequestError(IBowserAPI.FailureReason.RequestFailedCodeIsNotValidPrivateOrPublicRoom);
            });
        }
        /// <summary>
        /// The busy check below covers only the path without a room; each room path goes through a
        /// method that makes the check itself.
        /// </summary>
        public void DeepLinkIntoBowser(DeepLinkData deepLinkData) {
            if (deepLinkData == null || !bowserIntegration.IsBowserDestination(deepLinkData.destination)) {
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.NotABowserDeepLink);
                });
                return;
            }
            string room = deepLinkData.roomId;

            if (!room.IsNullOrEmpty()) {
                BowserLog.Log($"Evaluating bowser destination with lobby id {room}", this);
                // Unlike JoinWithCode, a public number here goes to CreateOrJoinPublicRoom, so a
                // link to a public room that is not listed still enters it.
                if (bowserRoomManager.IsValidPublicRoomNumber(room)) {
                    CreateOrJoinPublicRoom(room);
                    return;
                }
                if (bowserRoomManager.IsValidPrivateRoomCode(room)) {
                    JoinPrivateRoom(room);
                    return;
                }
                // Anything that is neither a public number nor of private-code length, such as
                // "party", is used as a custom id for a new private room on floor 1.
                CreateAndJoinPrivateRoomWithCustomId(room);
                return;
            }
  
            if (RequestInProgress) {
                BowserLog.LogWarning("DeepLinkIntoBowser failed. A request is already in progress", this);
                SendListenerUpdate(delegate (IBowserAPIListener l) {
                    l.OnRoomRequestError(IBowserAPI.FailureReason.RequestAlreadyInProgress);
                });
                return;
            }
            string firstPublicRoomAvailable = bowserRoomManager.GetFirstPublicRoomAvailable();
            TransitionToBowser(firstPublicRoomAvailable);
        }
        /// <summary>
        /// Shared end of every request. Entering TransitioningToRoom keeps RequestInProgress true,
        /// so no second request starts while the scene loads. Public rooms pass a null private
        /// code.
        /// </summary>
        private void TransitionToBowser(string roomName, string privateRoomCode = null) {
            EnterState(State.TransitioningToRoom);
            SendListenerUpdate(delegate (IBowserAPIListener l) {
                l.OnWillStartTransition();
            });
            bowserIntegration.SetEnteringBowserInfo(roomName, privateRoomCode);
            entrypointLoader.LoadEntrypoint();
        }
        /// <summary>
        /// Only a RequestException with response code 404 is told apart; cancellations and all
        /// other errors give the generic reason. The state changes before listeners are told, so a
        /// listener may retry from inside its callback.
        /// </summary>
        private void RequestToPrivateRoomServiceFailed(Exception exception) {
            IBowserAPI.FailureReason failureReason = IBowserAPI.FailureReason.RequestToPrivateRoomServiceFailed;
            if (exception is RequestException re && re.responseCode == 404) {
                failureReason = IBowserAPI.FailureReason.RequestToPrivateRoomServiceFailedRoomNotFound;
            }
            EnterState(State.RequestToPrivateRoomServiceFailed);
            SendListenerUpdate(delegate (IBowserAPIListener l) {
                l.OnRoomRequestError(failureReason);
            });
        }
        /// <summary>
        /// Both the updater and the connection state advance only here. A failed connection is
        /// reported with OnConnectionLost on one tick, and on the next tick returns to waiting with
        /// OnConnecting.
        /// </summary>
        public void Tick() {
            roomListUpdater.Tick();

            // States other than the three connection states ignore connectivity, so a connection
            // lost during a request or transition is not reported from here.
            switch (state) {
                case State.WaitingForRoomListUpdater:
                    if (roomListUpdater.IsConnected) {
                        EnterState(State.RoomListUpdatesAvailable);
                    }
                    else if (!roomListUpdater.IsTryingToConnect) {
                        EnterState(State.RoomListConnectionFailed);
                    }
                    break;
                case State.RoomListUpdatesAvailable:
                    if (!roomListUpdater.IsConnected) {
                        EnterState(State.RoomListConnectionFailed);
                    }

                    break;
                case State.RoomListConnectionFailed:
                    EnterState(State.WaitingForRoomListUpdater);
                    break;
                default: break;
            }
        }
        /// <summary>
        /// Entering the current state again does nothing, so no notification repeats. The state is
        /// assigned after the notifications, so listeners called here still see the previous state.
        /// </summary>
        private void EnterState(State newState) {
            if (state == newState) {
                return;
            }

            switch (newState) {
                case State.WaitingForRoomListUpdater:
                    SendListenerUpdate(delegate (IBowserAPIListener l) {
                        l.OnConnecting();
                    });
                    break;
                case State.RoomListUpdatesAvailable:
                    // Pushes the current room list before OnConnectionReady, so listeners already
                    // have rooms to show when they are told the connection is ready.
                    OnRoomListUpdate(roomListUpdater.GetLatestRoomList());
                    SendListenerUpdate(delegate (IBowserAPIListener l) {
                        l.OnConnectionReady();
                    });
                    break;
                case State.RoomListConnectionFailed:
                    SendListenerUpdate(delegate (IBowserAPIListener l) {
                        l.OnConnectionLost();
                    });
                    break;
                default: break;
            }
            state = newState;
        }
        /// <summary>
        /// OnServiceStopped is sent before the listener list is cleared, so the listeners
        /// registered at that moment receive it.
        /// </summary>
        public void Stop() {
            SendListenerUpdate(delegate (IBowserAPIListener l) {
                l.OnServiceStopped();
            });
            bowserAPIListeners.Clear();
            roomListUpdater.Stop();
            // Cancels the source that was shared with the private room service through its
            // factory.
            cancellationTokenSource?.Cancel();
            // Read before the state becomes Stopped; it is used only in the log line, which then
            // prints Stopped as the state.
            bool isLeavingLobbyAndDisconnecting = state != State.TransitioningToRoom;
            // Stopped sorts after the request states, so RequestInProgress stays true and every
            // later request is refused.
            EnterState(State.Stopped);
            BowserLog.Log($"Stopping service, current state is {state}, will disconnect {isLeavingLobbyAndDisconnecting}",this);
        }
        /// <summary>
        /// Replaces the player parameters on the shared game properties object after logging the
        /// new name and rank.
        /// </summary>
        public void DebugSetPlayerCredentials(IBowserPlayerParameters newBowserPlayerParameters) {
            UnityEngine.Debug.Log($"[BowserRoomService] Debug set player credentials string values to {newBowserPlayerParameters.GetPlayerParameters().playerName} and int values to {newBowserPlayerParameters.GetPlayerParameters().playerRank}");
            bowserGameProperties.bowserPlayerParameters = newBowserPlayerParameters;
        }
        /// <summary>
        /// Order matters: RequestInProgress compares with &gt;=, so every state from
        /// RequestingToCreatePrivateRoomCode onward, including TransitioningToRoom and Stopped,
        /// blocks new requests. A new state has to be placed on the correct side of that boundary.
        /// </summary>
        private enum State {
            None,
            RoomListConnectionFailed,
            WaitingForRoomListUpdater,
            RoomListUpdatesAvailable,
            RequestToPrivateRoomServiceFailed,
            RequestingToCreatePrivateRoomCode,
            RequestingToFetchPrivateRoomCode,
            TransitioningToRoom,
            Stopped,
        }
        private State state = State.None;
        private bool RequestInProgress => state >= State.RequestingToCreatePrivateRoomCode;
        /// <summary>
        /// Awaits the task and routes the outcome. On success, task.Result goes to onSuccess; on a
        /// fault or cancellation, the caught exception goes to onFailed. onComplete then receives
        /// the success flag. Because the method is async void, callers return before the task
        /// finishes, and the private room methods have already set a busy state by then.
        /// </summary>
        private async void ExecuteTask<TResult>(Task<TResult> task, Action<TResult> onSuccess, Action<Exception> onFailed, Action<bool> onComplete = null) {
            TResult result = default;
            Exception taskException = null;
            try {
                result = await task;
            } catch (Exception exception) {
                taskException = exception;
                Console.WriteLine(exception);
            }
            if (task.IsCompletedSuccessfully) {
                onSuccess?.Invoke(task.Result); 
            } else {
                onFailed?.Invoke(taskException);
            }

            onComplete?.Invoke(task.IsCompletedSuccessfully);
        } 
    }
}
