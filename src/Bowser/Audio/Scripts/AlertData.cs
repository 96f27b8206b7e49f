using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Create the parameters for alert system. Don't update in runtime, it will be like an instance.
    /// </summary>
    public class AlertData : MonoBehaviour
    {
        public GameObject AlertMessagePrefab;
        public float MessageSmoothTime = 1f;
        public float MessageCameraDistance = 0.3f;
        /// <summary>
        /// Cached once by the Alert constructor, so later changes do not alter the show delay.
        /// </summary>
        public float DelayToShowAlert = 1f;
        public float AnimationTime = 1f;
        public float FadeValue = 0.8f;
    }
}
