// Stand-in for Unity's audio: nothing is heard. An audio source holds whether it is muted; the clips played
// at a point are recorded for the host part to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public bool mute;

        /// <summary>Host side: the clips played with PlayClipAtPoint, in order.</summary>
        public static readonly List<(string clip, Vector3 position, float volume)> PlayedAtPoint = new List<(string, Vector3, float)>();

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => PlayedAtPoint.Add((clip.name, position, volume));
    }
}
