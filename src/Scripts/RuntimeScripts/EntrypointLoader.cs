/*
 * Starts loading the entry scene by its asset path; an existing Photon connection only triggers a
 * warning and does not stop the load.
 */
using Photon.Pun;
using UnityEngine.SceneManagement;
namespace Bowser {
    public class EntrypointLoader {
        /// <summary>
        /// Loads the entrypoint scene.
        /// </summary>
        public void LoadEntrypoint() {
            if (PhotonNetwork.IsConnected) {
                BowserLog.LogWarning("Loading BowserEntrypoint should be done in an offline mode, but a photon connection was detected!", this);
            }
            LoadScene();
            BowserLog.Log("Loading BowserEntrypoint scene.", this);
        }
        /// <summary>
        /// MockEntrypointLoader overrides this to skip the real scene load.
        /// </summary>
        protected virtual void LoadScene() {
            SceneManager.LoadSceneAsync("Assets/RG/Bowser/Scenes/BowserEntrypoint.unity");
        }
    }
}
