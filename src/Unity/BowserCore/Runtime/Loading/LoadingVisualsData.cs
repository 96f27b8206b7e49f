/*
 * Inspector settings for the loading prefab, its parent container and the local offset of its
 * instance.
 */
using UnityEngine;

namespace Bowser
{
    public class LoadingVisualsData : MonoBehaviour
    {
        public GameObject loadingVisualPrefab;
        public Transform container;
        public Vector3 localPosition;
    }
}
