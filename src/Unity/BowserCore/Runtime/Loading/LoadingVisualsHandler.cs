/*
 * Spawns the loading visual prefab under the configured container at its local offset and destroys
 * it on request. Only the latest instance is referenced.
 */
using UnityEngine;

namespace Bowser
{
    public class LoadingVisualsHandler
    {
        private LoadingVisualsData data;

        private GameObject loadingVisualsInstance;

        public LoadingVisualsHandler(LoadingVisualsData data)
        {
            this.data = data;
        }

        public void CreateLoadingVisuals()
        {
            // Parenting at creation makes localPosition relative to the container.
            loadingVisualsInstance = Object.Instantiate(data.loadingVisualPrefab, data.container);
            loadingVisualsInstance.transform.localPosition = data.localPosition;
        }

        public void DestroyLoadingVisuals()
        {
            Object.Destroy(loadingVisualsInstance);
            loadingVisualsInstance = null;
        }
    }
}
