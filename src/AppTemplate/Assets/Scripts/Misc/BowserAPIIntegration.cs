/*
 * Drives a room selection screen. Start initializes XR, builds sample player and network
 * parameters, and sets up a BowserAPI with this component as its listener. It then wires every
 * button and shows any failure reason already held by bowserIntegration before clearing payloads.
 * Each button press first hides the current error and then calls the API. The API answers through
 * the IBowserAPIListener methods, which toggle the loading panel, refresh the public room buttons
 * and show errors. Update ticks the API every frame, and OnDestroy stops both the XR manager and
 * the API.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bowser.GameIntegration
{
    public class BowserAPIIntegration : MonoBehaviour, IBowserAPIListener, IBowserAPIIntegrationUI
    {
        [Header("Public rooms")]
        public GameObject joinPublicRoomLabel;
        public Button createPublicRoomButton;
        public Button[] joinPublicRoomButtons;

        [Header("Private rooms")]
        public TextMeshProUGUI joinPrivateRoomLabel;
        public Button createPrivateRoomButton;
        public Button joinPrivateRoomButton;
        public Button clearRoomCodeButton;
        public Button[] addNumberToRoomCodeButtons;
        
        [Header("Error message")] 
        public TextMeshProUGUI errorMessage;
        public GameObject errorMessageParent;

        [Header("Loading")]
        public int spinningVelocity;
        public GameObject loadingSpinner;
        public GameObject loadingPanel;

        [Header("Bowser config")]
        public BowserIntegration bowserIntegration;

        private IBowserAPI bowserAPI;
        private XRPluginManager xrPluginManager;
        private string privateRoomCode;
        private bool isQuitting;

        #region IBowserAPIIntegrationUI

        void IBowserAPIIntegrationUI.CreatePublicRoom() {
            // Invokes the button's onClick, so scripted creation runs the same listener as a real
            // press, including clearing the error.
            createPublicRoomButton.onClick.Invoke();
        }

        void IBowserAPIIntegrationUI.CreatePrivateRoom() {
            createPrivateRoomButton.onClick.Invoke();
        }

        /// <summary>
        /// activeInHierarchy already requires every parent to be active as well as the panel
        /// itself.
        /// </summary>
        bool IBowserAPIIntegrationUI.IsLoading => loadingPanel.activeInHierarchy && loadingPanel.activeSelf;

        #endregion

        #region Unity messages

        private void Start() {
            xrPluginManager = new XRPluginManager();
            xrPluginManager.InitializeXRSynchronously(false);

            var bowserProps = new BowserGameProperties() {
                bowserPlayerParameters = new SampleHostBowserPlayerParameters(),
                bowserNetworkParameters = new SampleHostBowserNetworkParameters()
            };
            bowserProps.returnScene = "BowserAPIIntegration";
            bowserAPI = new BowserAPI();
            bowserAPI.Setup(bowserIntegration, bowserProps, this);
            
            SetupUIActions();

            // Reasons without a case below show no message.
            if (bowserIntegration.HasFailureReason()) {
                switch (bowserIntegration.GetFailureReason()) {
                    case IBowserAPI.FailureReason.LostConnection: {
                        ShowErrorMessage("Lost connection!");
                        }
                        break;
                    case IBowserAPI.FailureReason.FailedToJoinRoom: {
                        ShowErrorMessage("Failed to join room!");
                        }
                        break;
                    case IBowserAPI.FailureReason.FailedToJoinRoomWasFull: {
                        ShowErrorMessage("Failed to join room, room is full!");
                        }
                        break;
                }
            }
            
            bowserIntegration.ClearPayloadsForHostGame();
        }

        private void Update() {
            bowserAPI.Tick();
            if (loadingPanel.activeSelf) {
                // spinningVelocity is in degrees per second about the z axis; a value of 180 turns
                // the spinner half a revolution each second.
                loadingSpinner.transform.Rotate(0, 0, spinningVelocity * Time.deltaTime);
            }
        }
        
        private void SetLoading(bool loading) {
            if (loading) {
                loadingPanel.SetActive(true);
                loadingSpinner.transform.Rotate(0, 0, spinningVelocity * Time.deltaTime);
            } else {
                loadingPanel.SetActive(false);
            }
            
        } 

        #endregion

        private void SetupPublicRoomListUI(List<RoomDisplayInfo> roomDisplayInfos) {
                // Every button is hidden first, so buttons left over from a longer earlier list do
                // not stay visible.
                foreach(var roomButton in joinPublicRoomButtons){
                    roomButton.gameObject.SetActive(false);
                }
                
                joinPublicRoomLabel.SetActive(roomDisplayInfos.Count > 0);
              
                for (int i = 0; i < roomDisplayInfos.Count; i++) {
                    if (i < joinPublicRoomButtons.Length) {
                        var roomButton = joinPublicRoomButtons[i];
                        var room = roomDisplayInfos[i];
                        // Buttons are reused on every room list update and SetupButton only adds
                        // listeners, so old listeners are removed first; otherwise a press would
                        // also join rooms from earlier lists.
                        roomButton.onClick.RemoveAllListeners();
                        // room is declared inside the loop body, so each lambda captures its own
                        // room; the room number also becomes the button's label.
                        SetupButton(roomButton, () => {
                            bowserAPI.CreateOrJoinPublicRoom(room.roomNumber);
                        }, room.roomNumber);
                        roomButton.gameObject.SetActive(true);
                    } else {
                        // Rooms beyond the number of buttons are logged and not shown.
                        Debug.Log($"Room limit for UI reached. Showing {joinPublicRoomButtons.Length} out of {roomDisplayInfos.Count} rooms");
                        break;
                    }
                }
        }

        private void SetupUIActions() {
            ClearErrorMessage();
            // An empty list hides all room buttons and the label until the first room list
            // arrives.
            SetupPublicRoomListUI(new List<RoomDisplayInfo>());

            SetupButton(createPublicRoomButton, () => {
                bowserAPI.CreateAndJoinPublicRoom();
            });
            
            SetupButton(createPrivateRoomButton, () => {
                bowserAPI.CreateAndJoinPrivateRoom(1);
            });
            
            SetupButton(clearRoomCodeButton, () => {
                privateRoomCode = String.Empty;
                UpdatePrivateRoomCodeLabel();
            });
            
            SetupButton(joinPrivateRoomButton, () => {
                bowserAPI.JoinPrivateRoom(privateRoomCode);
            });

            // Expects at least ten digit buttons, at indices 0 to 9.
            for (int i = 0; i < 10; i++) {
                // The copy gives each lambda its own digit; capturing the shared loop variable
                // would make every button append 10.
                int buttonNumber = i;
                SetupButton(addNumberToRoomCodeButtons[buttonNumber], () => {
                    // Concatenation treats the initial null code as empty, so pressing 4 then 2
                    // gives "42".
                    privateRoomCode += buttonNumber;
                    UpdatePrivateRoomCodeLabel();
                }, buttonNumber.ToString());
            }

            errorMessageParent.SetActive(false);
        }

        private void ClearErrorMessage() {
            errorMessageParent.SetActive(false);
        }

        private void UpdatePrivateRoomCodeLabel() {
            joinPrivateRoomLabel.text = $"Join: {privateRoomCode}";
        }

        private void SetupButton(Button button, UnityAction onButtonPressed, string label = null) {
            if (label != null) {
                // Sets the first TextMeshProUGUI found on the button or its children; a null label
                // leaves the existing text unchanged.
                button.GetComponentInChildren<TextMeshProUGUI>().text = label;
            }

            // Every wired action first hides the error message, so an old error disappears on the
            // next press.
            button.onClick.AddListener(() => {
                ClearErrorMessage();
                onButtonPressed.Invoke();
            });
        }

        private void ShowErrorMessage(string message) {
            errorMessageParent.SetActive(true);
            errorMessage.text = message;
        }

        private void OnApplicationQuit() {
            // Unity calls OnApplicationQuit before objects are destroyed on quit, so OnDestroy can
            // tell xrPluginManager.Stop whether the application is quitting.
            isQuitting = true;
        }

        private void OnDestroy() {
            xrPluginManager.Stop(isQuitting);
            bowserAPI.Stop();
        }

        #region IBowserAPIListener

        void IBowserAPIListener.OnConnecting() {
            SetLoading(true);
        }

        void IBowserAPIListener.OnConnectionReady() {
            SetLoading(false);
        }

        void IBowserAPIListener.OnConnectionLost() {
            ShowErrorMessage($"Connection lost");
        }

        //Called as we enter public lobby and when a new room is created
        void IBowserAPIListener.OnRoomListUpdate(List<RoomDisplayInfo> roomDisplayInfos) {
            SetupPublicRoomListUI(roomDisplayInfos);
        }

        void IBowserAPIListener.OnRoomRequestError(IBowserAPI.FailureReason failureReason) {
            ShowErrorMessage($"Error! {failureReason}");
        }

        void IBowserAPIListener.OnServiceStopped() {
            // Drops the API reference once the service reports that it has stopped.
            bowserAPI = null;
        }

        #endregion
    }

    public class SampleHostBowserPlayerParameters : IBowserPlayerParameters
    {
        /// <summary>
        /// Returns fixed sample values, with an empty avatar customization array and rank 0.
        /// </summary>
        public PlayerParameters GetPlayerParameters() {
            return new PlayerParameters() {
                playerId = "exampleId",
                playerName = "exampleName",
                avatarCustomization = new int[0],
                playerRank = 0
            };
        }
    }

    public class SampleHostBowserNetworkParameters : IBowserNetworkParameters
    {
        private const string BowserApiBaseUrl = "https://api-dev.example";
        private const string MultiplayerProtocolVersion = "0.1.0_Development";

        public string GetBowserApiBaseUrl() {
            // The environment variable overrides the built-in base address; the constant applies
            // only when the variable is unset.
            return Environment.GetEnvironmentVariable("BOWSER_API_BASE_URL") ?? BowserApiBaseUrl;
        }

        public string GetMultiplayerProtocolVersion() {
            return MultiplayerProtocolVersion;
        }
    }
}
