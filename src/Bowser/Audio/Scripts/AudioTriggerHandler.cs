using Bowser;
using Bowser.Core;
using Bowser.SeatSystem;
using UnityEngine;

namespace BowserAudio
{
    /// <summary>
    /// Plays the sounds of grabbing, of dropped grabbables hitting something (louder the faster they hit), by the
    /// identifier the object names, at the object; and the sounds of sitting down on and standing up from a chair.
    /// </summary>
    public class AudioTriggerHandler : IGrabbableTriggerHandler, ISeatingTriggerHandler
    {
        private readonly AudioTriggerHandlerData data;

        public AudioTriggerHandler(AudioTriggerHandlerData data)
        {
            this.data = data;
        }

        public void OnGrab(Transform transform, string identifier)
        {
            Play(identifier, transform.position, 1f);
        }

        public void OnDroppedGrabbableHitObject(Transform transform, string identifier, Collider hitObject, float grabbableVelocity)
        {
            Play(identifier, transform.position, Mathf.Clamp01(grabbableVelocity / data.fullVolumeHitVelocity));
        }

        public void OnPlayerSatDown(Transform chairTransform, string identifier)
        {
            Play(identifier, chairTransform.position, 1f);
        }

        public void OnPlayerStoodUp(Transform chairTransform, string identifier)
        {
            Play(identifier, chairTransform.position, 1f);
        }

        private void Play(string identifier, Vector3 position, float volume)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return;
            }
            foreach (AudioTriggerHandlerData.IdentifiedClip identifiedClip in data.clips)
            {
                if (identifiedClip.identifier == identifier)
                {
                    AudioSource.PlayClipAtPoint(identifiedClip.clip, position, volume);
                    return;
                }
            }
            BowserLog.LogWarning($"No clip for the sound {identifier}", this);
        }
    }
}
