// Stand-in for Unity's audio source: nothing is heard; it holds whether it is muted.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public bool mute;
    }
}
