using Bowser.Core;

namespace Bowser
{
    /// <summary>
    /// The loading of a Bowser room: from the game state's start until its systems are built, networking is resumed
    /// and the local avatar is spawned. The loading visuals show meanwhile.
    /// </summary>
    public class LoadingProcessHandler
    {
        private readonly NetworkManager networkManager;
        private readonly LoadingVisualsHandler loadingVisualsHandler;
        private PlayerData localAvatar;
        private bool complete;

        public LoadingProcessHandler(NetworkManager networkManager, LoadingVisualsHandler loadingVisualsHandler)
        {
            this.networkManager = networkManager;
            this.loadingVisualsHandler = loadingVisualsHandler;
            loadingVisualsHandler.CreateLoadingVisuals();
        }

        /// <summary>
        /// The game state has built its systems, the local player's avatar among them.
        /// </summary>
        public void OnSystemsBuilt(PlayerData localAvatar)
        {
            this.localAvatar = localAvatar;
        }

        public bool IsLoadingComplete()
        {
            return complete;
        }

        public void Tick()
        {
            if (complete || localAvatar == null || networkManager.IsNetworkPaused || !localAvatar.gameObject.activeInHierarchy)
            {
                return;
            }
            complete = true;
            loadingVisualsHandler.DestroyLoadingVisuals();
        }
    }
}
