namespace Bowser
{
    using ExitGames.Client.Photon;
    using Photon.Pun;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Encapsulates data a game should care about when integrating with Bowser
    /// <remarks>
    /// This class is central to Bowser operations. There should only be one instance enabled at a time.
    /// Most global interactions between a Game and Bowser can and should be done through this class.
    /// </remarks> 
    /// </summary>
    [CreateAssetMenu(fileName = "BowserIntegration", menuName = "Bowser/BowserIntegration", order = 1)]
    public class BowserIntegration : ScriptableObject
    {
        public Queue<GameObject> gameObjectsToDestroyUponExit = new Queue<GameObject>();
        
        /// <summary>
        /// Collision layers, collision matrix, and Bowser deep link destination
        /// </summary>
        public BowserConfiguration bowserConfig;
        
        /// <summary>
        /// Network properties, player customization data, and custom entry/exit path for the game
        /// </summary>
        public BowserGameProperties gameProperties;
        
        /// <summary>
        /// Data passed between the different parts of the Host and Bowser. See BowserDataToHostGame for details
        /// </summary>
        private BowserDataToHostGame dataToHostGame;
        
        /// <summary>
        /// Assembly of player's name and room code to create a unique Bowser instance
        /// </summary>
        public BowserTransitionRoutingInfo bowserRoutingInfo;

        // --------------------
        // ---- ACCESSORS -----
        // --------------------
        /// <summary>
        /// Checks if Host has Payload Data to pass back.
        /// </summary>
        /// <returns>Whether or not the host game has reported a payload to be passed to Bowser</returns>
        public bool HasPayloadForHost() => dataToHostGame != null;

        /// <summary>
        /// True only when a data object exists and its reason is not None.
        /// </summary>
        public bool HasFailureReason()
        {
            return dataToHostGame != null && dataToHostGame.failureReason != IBowserAPI.FailureReason.None;
        }

        /// <summary>
        /// Gets the failure reason
        /// </summary>
        /// <returns>Returns the failure reason</returns>
        public IBowserAPI.FailureReason GetFailureReason()
        {
            IBowserAPI.FailureReason failureReason = IBowserAPI.FailureReason.None;
            if (dataToHostGame != null)
            {
                failureReason = dataToHostGame.failureReason;
            }

            return failureReason;
        }

        /// <summary>
        /// Destination key from deep linking used to route the host to the correct scene
        /// </summary>
        /// <param name="destination">The destination to compare the integration's deep link destination to</param>
        /// <returns>Returns true if the two values are the same</returns>
        public bool IsBowserDestination(string destination) => bowserConfig.bowserDeepLinkDestination == destination;

        /// <summary>
        /// The payload passed between Bowser and the Host
        /// </summary>
        /// <returns>The payload data attached to the integration</returns>
        public BowserDataToHostGame GetPayloadForHostGame() => dataToHostGame;

        /// <summary>
        /// The exit scene used by Bowser to get back to a Host
        /// <see cref="gameProperties.returnScene"/>
        /// </summary>
        /// <returns>The exit scene if it exists or null</returns>
        public string GetReturnScene() => gameProperties?.returnScene;

        /// <summary>
        /// Get the baseURL as set in the Bowser integration
        /// </summary>
        /// <returns>The base URL</returns>
        public string GetBaseURL() => gameProperties?.bowserNetworkParameters.GetBowserApiBaseUrl();

        /// <summary>
        /// Returns this integration's Settings
        /// </summary>
        /// <returns><see cref="IBowserIntegrationSettings"/></returns>
        public IBowserIntegrationSettings GetSettings()
        {
            // ?? binds tighter than ?:, so only outside production does missing settings become
            // MockIntegrationSettings. In production this can return null.
            return BowserApplication.IsProduction() ?
                gameProperties?.bowserIntegrationSettings : gameProperties?.bowserIntegrationSettings ?? new MockIntegrationSettings();
        }

        /// <summary>
        /// The payload passed between Bowser and the Host
        /// </summary>
        /// <param name="payloadFromHostGame">The data to pass back to the Host</param>
        public void SetPayloadFromHostGame(IPayloadFromHostGame payloadFromHostGame)
        {
            // Each setter creates the shared data object on first use, so setting any one field
            // makes HasPayloadForHost true.
            if (dataToHostGame == null)
            {
                dataToHostGame = new BowserDataToHostGame();
            }

            // Replaces any earlier payload; the other fields are untouched.
            dataToHostGame.payloadFromHostGame = payloadFromHostGame;
        }

        /// <summary>
        /// Set the payload data from bowser to the host
        /// </summary>
        /// <param name="payloadFromBowser"><see cref="IPayloadFromBowser"/></param>
        public void SetPayloadToHostGameFromBowser(IPayloadFromBowser payloadFromBowser)
        {
            if (dataToHostGame == null)
            {
                dataToHostGame = new BowserDataToHostGame();
            }

            dataToHostGame.payloadFromBowser = payloadFromBowser;
        }

        /// <summary>
        /// Set the failure reason
        /// </summary>
        /// <param name="failureReason">The reason for failing to load the Bowser scene</param>
        public void SetFailureReason(IBowserAPI.FailureReason failureReason)
        {
            if (dataToHostGame == null)
            {
                dataToHostGame = new BowserDataToHostGame();
            }

            dataToHostGame.failureReason = failureReason;
        }

        /// <summary>
        /// Set the data sent back to the host for deep linking
        /// </summary>
        /// <param name="deepLinkData">The data to be sent back to the host as a Deep Link</param>
        public void SetReturnDeepLinkInformation(DeepLinkData deepLinkData)
        {
            if (dataToHostGame == null)
            {
                dataToHostGame = new BowserDataToHostGame();
            }

            dataToHostGame.returnDeepLinkData = deepLinkData;
        }

        /// <summary>
        /// Game properties that aren't preconfigured in the Bowser tool. E.g. keys from deep linking
        /// </summary>
        /// <param name="fallbackProperties">The properties to use if the integration doesn't have properties set</param>
        public void SetFallbackGameProperties(BowserGameProperties fallbackProperties)
        {
            // Only fills an empty slot. Properties already set, even by an earlier fallback, are
            // kept.
            if (gameProperties == null)
            {
                SetGameProperties(fallbackProperties);
            }
        }

        /// <summary>
        /// Set game properties. These are set in the Unity editor for a scene's Bowser Connector.
        /// Setting them can happen externally for debug or Host-controlled transitioning
        /// </summary>
        /// <param name="bowserGameProperties">The properties to set for the current Bowser session</param>
        public void SetGameProperties(BowserGameProperties bowserGameProperties)
        {
            // Null is accepted: the properties become null and the player properties below are
            // published with defaults.
            gameProperties = bowserGameProperties;
            if (gameProperties?.payloadFromHostGame != null)
            {
                // A payload carried by the properties replaces any set earlier. Without one, the
                // earlier payload stays.
                SetPayloadFromHostGame(gameProperties.payloadFromHostGame);
            }
            
            // Runs on every call, so each new set of properties republishes the local player's
            // Photon properties.
            SetupLocalPlayerNetworkedProperties(gameProperties);
        }

        /// <summary>
        /// Set custom properties on the Photon network for this instance of Bowser
        /// </summary>
        /// <param name="propertiesToOverride">Properties to use when overriding the current ones</param>
        private void SetupLocalPlayerNetworkedProperties(BowserGameProperties propertiesToOverride = null)
        {
            // Null keeps the current properties rather than clearing them.
            if (propertiesToOverride != null)
            {
                gameProperties = propertiesToOverride;
            }

            var playerCustomPropsHashtable = new Hashtable();
            // Missing parameters fall back to "DefaultId", "Bowser default name" and the rank
            // type's default; the avatar may go out as null.
            playerCustomPropsHashtable.Add(BowserApplication.PLAYER_ID_KEY,
                gameProperties?.bowserPlayerParameters?.GetPlayerParameters().playerId ?? "DefaultId");
            playerCustomPropsHashtable.Add(BowserApplication.PLAYER_AVATAR_KEY,
                gameProperties?.bowserPlayerParameters?.GetPlayerParameters().avatarCustomization);
            playerCustomPropsHashtable.Add(BowserApplication.PLAYER_NAME_KEY,
                gameProperties?.bowserPlayerParameters?.GetPlayerParameters().playerName ?? "Bowser default name");
            playerCustomPropsHashtable.Add(BowserApplication.PLAYER_RANK_KEY,
                gameProperties?.bowserPlayerParameters?.GetPlayerParameters().playerRank ?? default);
            // The title is always sent empty.
            playerCustomPropsHashtable.Add(BowserApplication.PLAYER_TITLE_KEY, "");

            var localPlayer = PhotonNetwork.LocalPlayer;
            // Without a local Photon player nothing is sent, and the table is not kept for a later
            // send.
            localPlayer?.SetCustomProperties(playerCustomPropsHashtable);
        }

        /// <summary>
        /// Set information from the host to handle entering bowser and to route back into scene
        /// </summary>
        /// <param name="roomName">Room from public matching in Bowser</param>
        /// <param name="privateRoomCode">Room from private matching in Bowser</param>
        public void SetEnteringBowserInfo(string roomName, string privateRoomCode)
        {
            bowserRoutingInfo = new BowserTransitionRoutingInfo(roomName, privateRoomCode);
        }

        /// <summary>
        /// Clear all payloads passed back to the host from this specific integration
        /// </summary>
        public void ClearPayloadsForHostGame()
        {
            // This also drops the failure reason and the return deep link, which live on the same
            // object.
            dataToHostGame = null;
        }

        /// <summary>
        /// Clear the routing information for BowserTransitionService for this integration
        /// </summary>
        public void ClearRoutingInfo()
        {
            bowserRoutingInfo = null;
        }

        /// <summary>
        /// Clear failure reason
        /// </summary>
        public void ClearFailureReason()
        {
            if (dataToHostGame != null)
            {
                // Keeps the data object, so HasPayloadForHost stays true afterwards.
                dataToHostGame.failureReason = IBowserAPI.FailureReason.None;
            }
        }
    }
}
