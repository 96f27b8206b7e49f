/*
 * Keeps one continuous haptic effect per XR device by replaying a 0.1-second impulse every 0.1
 * seconds until the clip is stopped or its maximum duration runs out. Tick must be called each
 * frame for the pulses to continue and for clips to expire.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class HapticsHelper
    {
        private const float impulseInterval = 0.1f;

        private class HapticClip
        {
            public RGXR_Device device;
            public float amplitude;
            public float intervalTimer;
            public float maxDurationTimer;
        }

        private List<HapticClip> activeHaptics = new List<HapticClip>();
        /// <summary>
        /// Mirrors activeHaptics keyed by device, so each device has at most one clip and
        /// IsPlayingHaptics is a dictionary lookup.
        /// </summary>
        private Dictionary<RGXR_Device, HapticClip> deviceLookup = new Dictionary<RGXR_Device, HapticClip>();

        public void StartHaptic(float amplitude, RGXR_Device device = RGXR_Device.None, float maxDuration = 5.0f, bool bothHands = false)
        {
            if (bothHands)
            {
                StartHaptic(amplitude, RGXR_Device.LeftHand, maxDuration, false);
                StartHaptic(amplitude, RGXR_Device.RightHand, maxDuration, false);
                return;
            }

            // The first pulse plays at once. Any existing clip for the device is removed before
            // adding, so the dictionary Add cannot throw when a device is started again.
            BowserXR.PlayHaptics(device, amplitude, impulseInterval);
            RemoveClipForDevice(device);

            HapticClip clip = new HapticClip
            {
                device = device,
                amplitude = amplitude,
                intervalTimer = impulseInterval,
                maxDurationTimer = maxDuration
            };
            activeHaptics.Add(clip);
            deviceLookup.Add(clip.device, clip);
        }

        /// <summary>
        /// With bothHands the device argument is ignored and both hands are stopped.
        /// </summary>
        public void StopHaptic(RGXR_Device device = RGXR_Device.None, bool bothHands = false)
        {
            if (bothHands)
            {
                StopHaptic(RGXR_Device.LeftHand, false);
                StopHaptic(RGXR_Device.RightHand, false);
                return;
            }

            RemoveClipForDevice(device);
        }

        private void RemoveClipForDevice(RGXR_Device device)
        {
            int index = activeHaptics.FindIndex(clip => clip.device == device);
            if (index != -1)
            {
                activeHaptics.RemoveAt(index);
                deviceLookup.Remove(device);
            }
        }

        public void Tick()
        {
            // Iterates backwards because RemoveClipForDevice can delete the current entry without
            // skipping another.
            for (int i = activeHaptics.Count - 1; i >= 0; --i)
            {
                HapticClip clip = activeHaptics[i];

                clip.intervalTimer -= Time.deltaTime;
                if (clip.intervalTimer <= 0.0f)
                {
                    // Resetting to the full interval drops any overshoot, so a 5-second clip gives
                    // about fifty pulses in all.
                    clip.intervalTimer = impulseInterval;
                    BowserXR.PlayHaptics(clip.device, clip.amplitude, impulseInterval);
                }

                clip.maxDurationTimer -= Time.deltaTime;
                if (clip.maxDurationTimer < 0.0f)
                {
                    RemoveClipForDevice(clip.device);
                }
            }
        }

        public bool IsPlayingHaptics(RGXR_Device device)
        {
            return deviceLookup.ContainsKey(device);
        }
    }
}
