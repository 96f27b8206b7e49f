/*
 * Feeds NetworkLagDetector server timestamps lagging behind its clock and checks the smoothed
 * playback delay it computes. That delay is the snapshot interval plus a lag figure chosen by the
 * settings' DelayCalculationBasis. One test uses Photon's own clock; the other uses a fixed clock
 * so each lag is known exactly.
 */
using Bowser.Networking;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>NetworkLagDetector: server timestamps of messages turned into a playback delay.</summary>
    public class LagDetectionTests : HostTest
    {
        private static NetworkLagDetectorSettings Settings(DelayCalculationBasis basis)
        {
            NetworkLagDetectorSettings settings = ScriptableObject.CreateInstance<NetworkLagDetectorSettings>();
            settings.delayCalculationBasis = basis;
            return settings;
        }

        [Fact]
        public void TheDelayIsTheSnapshotIntervalPlusTheSpreadOfTheLag()
        {
            // Thirty frames give the host's Photon connection time to provide a server timestamp.
            host.Frames(30);
            NetworkLagDetector detector = new NetworkLagDetector(new PhotonServerTimestampProvider(), Settings(DelayCalculationBasis.MinMax));
            LagDetectionData data = new LagDetectionData();
            detector.ProcessLagInformation(data, PhotonNetwork.ServerTimestamp - 100);
            detector.ProcessLagInformation(data, PhotonNetwork.ServerTimestamp - 300);
            // Lags of 100 and 300 ms give a MinMax spread of 0.2, added to the 0.1 expected as the
            // snapshot interval.
            Assert.Equal(0.1f + 0.2f, data.smoothedPlaybackDelay, 4);
        }

        private class FixedClock : IServerTimestampProvider
        {
            /// <summary>
            /// With the clock fixed at 10000, a timestamp of 10000 minus lagMs is a lag of exactly
            /// lagMs.
            /// </summary>
            public int GetServerTimestamp() => 10000;
            public float GetSnapshotInterval() => 0.1f;
        }

        [Theory]
        [InlineData(DelayCalculationBasis.Average, 0.2f, 0.3f)]
        [InlineData(DelayCalculationBasis.MinMax, 0.2f, 0.2f)]
        [InlineData(DelayCalculationBasis.Max, 0.3f, 0.4f)]
        [InlineData(DelayCalculationBasis.Min, 0.1f, 0.2f)]
        public void MinAndMaxAreFoundAgainWhenTheyLeaveTheBuffer(DelayCalculationBasis basis, float lagAfterFour, float lagAfterFive)
        {
            NetworkLagDetector detector = new NetworkLagDetector(new FixedClock(), Settings(basis));
            // Only three samples are kept, so the fourth sample pushes out 500 and the fifth
            // pushes out 100.
            LagDetectionData data = new LagDetectionData { numberOfLagSamplesToStore = 3 };
            // After four samples the buffer holds 100, 200 and 300. Average is 0.2, MinMax 0.3-0.1
            // = 0.2, Max 0.3 and Min 0.1.
            foreach (int lagMs in new[] { 500, 100, 200, 300 }) detector.ProcessLagInformation(data, 10000 - lagMs);
            Assert.Equal(0.1f + lagAfterFour, data.smoothedPlaybackDelay, 4);
            // With 200, 300 and 400 left, Average is 0.3, MinMax still 0.2, Max 0.4 and Min 0.2.
            detector.ProcessLagInformation(data, 10000 - 400);
            Assert.Equal(0.1f + lagAfterFive, data.smoothedPlaybackDelay, 4);
        }
    }
}
