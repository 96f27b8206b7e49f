using UnityEngine;

namespace Bowser.SeatSystem
{
    /// <summary>
    /// The progress bar shown before the seated player's eyes while he holds the stick to stand up.
    /// </summary>
    public class HoldToRiseData : MonoBehaviour
    {
        public GameObject visualRoot;
        public Renderer progressBarRenderer;
        public float cameraDistance = 0.5f;
        public float maxSpeed = 0.1f;
    }
}
