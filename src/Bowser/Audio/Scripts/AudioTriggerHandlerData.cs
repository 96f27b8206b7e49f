using System;
using UnityEngine;

namespace BowserAudio
{
    /// <summary>
    /// The clips the audio trigger handler plays, each under the identifier that grabbables and chairs name.
    /// </summary>
    public class AudioTriggerHandlerData : MonoBehaviour
    {
        [Serializable]
        public struct IdentifiedClip
        {
            public string identifier;
            public AudioClip clip;
        }

        public IdentifiedClip[] clips;
        [Tooltip("Drop hits at this speed (m/s) or faster play at full volume")]
        public float fullVolumeHitVelocity = 5f;
    }
}
