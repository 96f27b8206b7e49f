// Stand-in for the voice chat components: a player's speaker (whether its voice is heard now) and the
// local microphone recorder. The host part sets what the device does.
using UnityEngine;

namespace Bowser.Voice
{
    public class VoiceView : MonoBehaviour
    {
        public bool speaking;

        public bool IsSpeaking() => speaking && isActiveAndEnabled;
    }

    public class VoiceRecorder : MonoBehaviour
    {
        private bool muted;

        public void Mute() => muted = true;

        public void UnMute() => muted = false;

        public bool IsRecording() => !muted && isActiveAndEnabled;
    }
}
