using UnityEngine;

namespace Bowser
{
    // This class does not contain any logic. Its sole purpose is to act as a holder for all properties used by all targeting components. - See GrabController.cs
    public class ReturnOnReleaseData : MonoBehaviour
    {
        public Vector3 respawnPosition;
        /// <summary>
        /// Euler angles in degrees, turned into a rotation with Quaternion.Euler.
        /// </summary>
        public Vector3 respawnRotation;
        /// <summary>
        /// When true, both position and rotation are applied relative to the parent.
        /// </summary>
        public bool localRespawnPosition;
    }
}
