/*
 * Holds per-source state for NetworkLagDetector: a rolling buffer of lag samples in seconds with
 * its running min, max and average, and countdowns until the min or max must be searched again. It
 * also holds the smoothed playback delay. Capacity defaults to 100 samples.
 */
using System.Collections.Generic;
using InspectorToolkit;
using UnityEngine;

namespace Bowser.Networking
{
    [System.Serializable]
    public class LagDetectionData
    {
        [SerializeField, ReadOnly] public float minDetectedLag;
        [SerializeField, ReadOnly] public float maxDetectedLag;
        [SerializeField, ReadOnly] public float averageDetectedLag;
        [SerializeField, ReadOnly] public float smoothedPlaybackDelay;
        [SerializeField, ReadOnly] public int needToRecomputeMaxValueIn;
        [SerializeField, ReadOnly] public int needToRecomputeMinValueIn;
        public int numberOfLagSamplesToStore = 100;

        [SerializeField, ReadOnly] public List<float> recentLagValues = new List<float>();
    }

}
