/*
 * Asset settings for NetworkLagDetector: which lag statistic feeds the delay, MinMax by default,
 * and a Lerp factor where 1 means no smoothing.
 */
using UnityEngine;

namespace Bowser.Networking
{
    [CreateAssetMenu(fileName = "NetworkLagDetectorSettings", menuName = "Bowser/Network/NetworkLagDetectorSettings")]
    public class NetworkLagDetectorSettings : ScriptableObject
    {
        public DelayCalculationBasis delayCalculationBasis = DelayCalculationBasis.MinMax;
        public float playbackDelaySmoothFactor = 1;
    }
}
