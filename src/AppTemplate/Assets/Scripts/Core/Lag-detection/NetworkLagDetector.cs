/*
 * Turns the server timestamps of incoming messages into a playback delay. ProcessLagInformation
 * measures each message's lag and updates the min, max and average in the caller's
 * LagDetectionData. It rescans the buffer when a tracked extreme may have left it. It then eases
 * smoothedPlaybackDelay toward the snapshot interval plus a lag term chosen by the settings. The
 * detector keeps no per-stream state, so one instance can serve many LagDetectionData objects.
 */
using UnityEngine;

namespace Bowser.Networking
{
    /// <summary>
    /// Calculates the playback delay to use in
    /// </summary>
    public class NetworkLagDetector
    {
        private readonly IServerTimestampProvider serverTimestampProvider;
        private readonly NetworkLagDetectorSettings networkLagDetectorSettings;

        public NetworkLagDetector(IServerTimestampProvider serverTimestampProvider, NetworkLagDetectorSettings networkLagDetectorSettings)
        {
            this.serverTimestampProvider = serverTimestampProvider;
            this.networkLagDetectorSettings = networkLagDetectorSettings;
        }
    
        public void ProcessLagInformation(LagDetectionData lagDetectionData, int messageServerTimestamp)
        {
            float currentLag = ConvertTimestampsInMillisToLagInSeconds(messageServerTimestamp);

            //Reduce value countdown to re-evaluate min and max values since new lag value is entering buffer
            lagDetectionData.needToRecomputeMaxValueIn--;
            lagDetectionData.needToRecomputeMinValueIn--;

            // Must run before the add, because it tests for an empty buffer to seed both min and
            // max from the first sample.
            SetMinAndMaxFromNewValue(lagDetectionData, currentLag);
            AddElementToBufferUpdatingAverage(lagDetectionData, currentLag);
            FindNewMaxValueIfMaxWasJustRotatedOutOfBuffer(lagDetectionData);
            FindNewMinValueIfMinWasJustRotatedOutOfBuffer(lagDetectionData);

            CalculateSmoothPlaybackDelay(lagDetectionData);
        }

        private float ConvertTimestampsInMillisToLagInSeconds(int messageServerTimestamp)
        {
            // Abs makes the order of the two timestamps irrelevant. Example: a server time of
            // 10250 ms and a message stamped 10100 ms give 0.15 s.
            return Mathf.Abs(serverTimestampProvider.GetServerTimestamp() - messageServerTimestamp) / 1000.0f;
        }

        private void SetMinAndMaxFromNewValue(LagDetectionData lagDetectionData, float lag) {
            // An empty buffer always takes the sample as both extremes; otherwise a default min of
            // 0 could never be replaced by a positive lag.
            if(lag > lagDetectionData.maxDetectedLag || lagDetectionData.recentLagValues.Count == 0) {
                lagDetectionData.maxDetectedLag = lag;
                lagDetectionData.needToRecomputeMaxValueIn = lagDetectionData.numberOfLagSamplesToStore;
            }
            if(lag < lagDetectionData.minDetectedLag || lagDetectionData.recentLagValues.Count == 0) {
                lagDetectionData.minDetectedLag = lag;
                lagDetectionData.needToRecomputeMinValueIn = lagDetectionData.numberOfLagSamplesToStore;
            }
        }
    
        private void AddElementToBufferUpdatingAverage(LagDetectionData lagDetectionData, float lag) {
            int numSamples = lagDetectionData.recentLagValues.Count;

            //Update Average
            lagDetectionData.averageDetectedLag = ((numSamples * lagDetectionData.averageDetectedLag) + lag) / (numSamples + 1);

            lagDetectionData.recentLagValues.Add(lag);
        
            while(lagDetectionData.recentLagValues.Count > lagDetectionData.numberOfLagSamplesToStore) {
                float oldestValue = lagDetectionData.recentLagValues[0];
                lagDetectionData.recentLagValues.RemoveAt(0);
            
                //Update Average
                lagDetectionData.averageDetectedLag = ((numSamples + 1) * lagDetectionData.averageDetectedLag - oldestValue) / numSamples;
            }
        }

        private void FindNewMinValueIfMinWasJustRotatedOutOfBuffer(LagDetectionData lagDetectionData) {
            //If the lowest value is out of buffer, we need to find a new one if we can
            if(lagDetectionData.needToRecomputeMinValueIn <= 0) {
                lagDetectionData.minDetectedLag = float.MaxValue;
                for(int i = 0; i < lagDetectionData.recentLagValues.Count; i++) {
                    // Strict less-than keeps the earliest index on ties, and the countdown becomes
                    // the number of older entries ahead of that value.
                    if(lagDetectionData.recentLagValues[i] < lagDetectionData.minDetectedLag) {
                        lagDetectionData.needToRecomputeMinValueIn = i; //How long till next value leaves the buffer
                        lagDetectionData.minDetectedLag = lagDetectionData.recentLagValues[i];
                    }
                }
            }
        }

        private void FindNewMaxValueIfMaxWasJustRotatedOutOfBuffer(LagDetectionData lagDetectionData) {
            //If the highest value is out of buffer, we need to find a new one if we can
            if(lagDetectionData.needToRecomputeMaxValueIn <= 0) {
                lagDetectionData.maxDetectedLag = float.MinValue;
                for(int i = 0; i < lagDetectionData.recentLagValues.Count; i++) {
                    if(lagDetectionData.recentLagValues[i] > lagDetectionData.maxDetectedLag) {
                        lagDetectionData.needToRecomputeMaxValueIn = i; //How long till next value leaves the buffer
                        lagDetectionData.maxDetectedLag = lagDetectionData.recentLagValues[i];
                    }
                }
            }
        }

        private void CalculateSmoothPlaybackDelay(LagDetectionData lagDetectionData)
        {
            var delay = CalculatePlaybackDelay(lagDetectionData);
            // Mathf.Lerp clamps the factor to 0..1; a factor of 1 jumps straight to the new delay,
            // while 0.1 moves a tenth of the way on each message.
            lagDetectionData.smoothedPlaybackDelay = Mathf.Lerp(lagDetectionData.smoothedPlaybackDelay, delay,
                networkLagDetectorSettings.playbackDelaySmoothFactor);
        }

        private float CalculatePlaybackDelay(LagDetectionData lagDetectionData) {
            float snapshotInterval = serverTimestampProvider.GetSnapshotInterval();
        
            float lagDelay = 0.0f;

            // Choose a method for detecting lag delay
            switch (networkLagDetectorSettings.delayCalculationBasis) 
            {
                case DelayCalculationBasis.Average:
                    lagDelay = lagDetectionData.averageDetectedLag;
                    break;
                case DelayCalculationBasis.MinMax:
                    // Uses the spread between extremes: a max of 0.2 s and a min of 0.05 s give
                    // 0.15 s, and adding a 0.1 s snapshot interval gives 0.25 s.
                    lagDelay = lagDetectionData.maxDetectedLag - lagDetectionData.minDetectedLag;
                    break;
                case DelayCalculationBasis.Max:
                    lagDelay = lagDetectionData.maxDetectedLag;
                    break;
                case DelayCalculationBasis.Min:
                    lagDelay = lagDetectionData.minDetectedLag;
                    break;
            }

            // If the basis matches no case, lagDelay stays 0 and only the snapshot interval is
            // returned.
            return snapshotInterval + lagDelay;
        }
    }
}
