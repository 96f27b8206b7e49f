/*
 * Shows a debug panel that floats in front of the main camera and refreshes network traffic,
 * memory and frame-rate readouts. OnEnable builds the trackers, turns on Photon traffic counting
 * and gives each UI graphic a cached material copy with a chosen depth test; OnDisable turns
 * counting off and destroys those copies. Each frame Update moves the panel and then samples:
 * network and memory figures at most once per second of game time, FPS every frame. Two nested
 * ring-buffer classes keep recent samples and derive averages, minimums and shares over a
 * threshold from them.
 */
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

namespace Bowser.Core
{
    public class PerformanceWidget : MonoBehaviour
    {
        public const int BYTES_PER_MB = 1048576; // assuming 1024 multiples 

        [Header("Network")]
        public TextMeshProUGUI incomingBytesAverage5Label;
        public TextMeshProUGUI incomingBytesAverage30Label;
        public TextMeshProUGUI incomingBytesTotalLabel;
        public TextMeshProUGUI outgoingBytesAverage5Label;
        public TextMeshProUGUI outgoingBytesAverage30Label;
        public TextMeshProUGUI outgoingBytesTotalLabel;

        [Header("Memory")]
        public TextMeshProUGUI allocatedMemoryLabel;
        public TextMeshProUGUI reservedMemoryLabel;
        public TextMeshProUGUI unreservedMemoryLabel;
        public TextMeshProUGUI allocatedGraphicsMemoryLabel;

        [Header("FPS")]
        public TextMeshProUGUI latestFPSLabel;
        public TextMeshProUGUI lowestFPSLabel;
        public TextMeshProUGUI averageFPSLabel;
        public TextMeshProUGUI acceptableFPSLabel;

        public float distanceFromCamera = 2f;
        public bool renderOverEverything = true;
        /// <summary>
        /// A sample counts as acceptable only when strictly above this value, so with 60 a frame
        /// measured at exactly 60 FPS is not counted.
        /// </summary>
        public int accpetableFPSThreshold = 60;

        private Transform widgetTransform;
        /// <summary>
        /// Public, but OnEnable overwrites it from Camera.main, and UpdatePosition looks it up
        /// again from Camera.main while it is null.
        /// </summary>
        public Transform cameraTransform;

        // network
        private float nextNetworkStatsUpdateTime;
        /// <summary>
        /// AddTotal runs once per second, so the 5 and 30 trackers average per-second byte deltas
        /// over roughly the last 5 and 30 seconds.
        /// </summary>
        private NetworkBytesTracking incomingBytesTracking5;
        private NetworkBytesTracking incomingBytesTracking30;
        private NetworkBytesTracking outgoingBytesTracking5;
        private NetworkBytesTracking outgoingBytesTracking30;

        // system
        private float nextMemoryStatsUpdateTime;
        /// <summary>
        /// Holds 360 per-frame samples, about six seconds at 60 FPS.
        /// </summary>
        private FPSTracking fpsTracking;


        private void OnEnable()
        {
            DontDestroyOnLoad(gameObject);
            incomingBytesTracking5 = new NetworkBytesTracking(5);
            outgoingBytesTracking5 = new NetworkBytesTracking(5);
            incomingBytesTracking30 = new NetworkBytesTracking(30);
            outgoingBytesTracking30 = new NetworkBytesTracking(30);
            fpsTracking = new FPSTracking(360);
            widgetTransform = transform;
            cameraTransform = Camera.main?.transform;
            // Photon only gathers the incoming and outgoing totals read in UpdateNetworkData while
            // this is on.
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsEnabled = true;

            var graphics = gameObject.GetComponentsInChildren<Graphic>();
            // unity_GUIZTestMode is the UI shader's depth-test property; Always draws the panel
            // over all scene geometry, LessEqual lets nearer objects hide it.
            var CustomZHash = Shader.PropertyToID("unity_GUIZTestMode");
            var ZTestMode = renderOverEverything ? (int)UnityEngine.Rendering.CompareFunction.Always : (int)UnityEngine.Rendering.CompareFunction.LessEqual;
            foreach (var graphic in graphics)
            {
                var originalMat = graphic.materialForRendering;
                if (originalMat != null)
                {
                    // One copy per source material, so graphics that share a material also share
                    // its copy and OnDisable destroys each copy once.
                    if (!materialMappings.TryGetValue(originalMat, out var newMat))
                    {
                        newMat = new Material(originalMat);
                        newMat.name += " CustomZ";
                        materialMappings[originalMat] = newMat;
                    }
                    newMat.SetInteger(CustomZHash, ZTestMode);
                    graphic.material = newMat;
                }
            }
        }

        private void OnDisable()
        {
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsEnabled = false;
            if (materialMappings != null)
            {
                // Destroys the copies made in OnEnable and clears the cache so a later OnEnable
                // makes fresh ones.
                foreach (var keyValuePair in materialMappings)
                {
                    Destroy(keyValuePair.Value);
                }
                materialMappings.Clear();
            }
        }

        private void Update()
        {
            UpdatePosition();
            UpdateData();
        }
        private void UpdatePosition()
        {
            // can't proceed without camera
            if (cameraTransform == null)
            {
                cameraTransform = Camera.main?.transform;
                if (cameraTransform == null)
                {
                    return;
                }
            }
            if (widgetTransform == null)
            {
                widgetTransform = transform;
            }

            // The panel is placed one unit along the camera's forward and rotated to the camera's
            // facing.
            var forward = cameraTransform.forward;
            // position it in front
            widgetTransform.SetPositionAndRotation(cameraTransform.position + forward, Quaternion.LookRotation(forward));
        }

        private void UpdateData()
        {
            UpdateNetworkData();
            UpdateMemoryData();
            UpdateFPSData();
        }

        private void UpdateNetworkData()
        {
            // limit number of times per second that can be sampled
            var now = Time.time;
            if (now < nextNetworkStatsUpdateTime)
            {
                return;
            }

            // This one-second spacing is what makes each stored byte delta a bytes-per-second
            // figure.
            nextNetworkStatsUpdateTime = now + 1f;

            // incoming
            var incoming = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsIncoming;
            // Both windows get the same running total; each tracker keeps its own previous total
            // to derive its delta.
            incomingBytesTracking5.AddTotal(incoming.TotalPacketBytes);
            incomingBytesTracking30.AddTotal(incoming.TotalPacketBytes);
            incomingBytesAverage5Label.text = incomingBytesTracking5.GetAverageBytes().ToString();
            incomingBytesAverage30Label.text = incomingBytesTracking30.GetAverageBytes().ToString();
            incomingBytesTotalLabel.text = incoming.TotalPacketBytes.ToString();

            // outgoing
            var outgoing = PhotonNetwork.NetworkingClient.LoadBalancingPeer.TrafficStatsOutgoing;
            outgoingBytesTracking5.AddTotal(outgoing.TotalPacketBytes);
            outgoingBytesTracking30.AddTotal(outgoing.TotalPacketBytes);
            outgoingBytesAverage5Label.text = outgoingBytesTracking5.GetAverageBytes().ToString();
            outgoingBytesAverage30Label.text = outgoingBytesTracking30.GetAverageBytes().ToString();
            outgoingBytesTotalLabel.text = outgoing.TotalPacketBytes.ToString();
        }

        private void UpdateMemoryData()
        {
            // limit number of times per second that can be sampled
            var now = Time.time;
            if (now < nextMemoryStatsUpdateTime)
            {
                return;
            }

            nextMemoryStatsUpdateTime = now + 1f;
            // Integer division truncates to whole megabytes, e.g. 1,572,864 bytes shows as 1.
            allocatedMemoryLabel.text = (Profiler.GetTotalAllocatedMemoryLong() / BYTES_PER_MB).ToString();
            unreservedMemoryLabel.text = (Profiler.GetTotalUnusedReservedMemoryLong() / BYTES_PER_MB).ToString();
            reservedMemoryLabel.text = (Profiler.GetTotalReservedMemoryLong() / BYTES_PER_MB).ToString();
            allocatedGraphicsMemoryLabel.text = (Profiler.GetAllocatedMemoryForGraphicsDriver() / BYTES_PER_MB).ToString();
        }

        /// <summary>
        /// FPS comes from Unity's smoothed frame time, e.g. 0.0166 s gives 60.24, rounded to 60,
        /// and is recorded every frame, unlike the throttled network and memory sampling.
        /// </summary>
        private void UpdateFPSData()
        {
            // get the current FPS
            var currentFPS = Mathf.RoundToInt(1f / Time.smoothDeltaTime);
            latestFPSLabel.text = currentFPS.ToString();
            fpsTracking.AddValue(currentFPS);

            lowestFPSLabel.text = fpsTracking.GetLowest().ToString();
            averageFPSLabel.text = fpsTracking.GetAverage().ToString();
            // The share is a 0 to 1 fraction; times 100 with no decimals it reads as a percent,
            // e.g. 270 of 360 samples over the threshold gives 75.
            acceptableFPSLabel.text = (fpsTracking.GetPercentOverValue(accpetableFPSThreshold) * 100f).ToString("n0");
        }
        /// <summary>
        /// Fixed-size ring buffer of integer FPS samples; sampleTotal counts every value ever
        /// added, so the smaller of sampleTotal and sampleCount is how many slots hold real data.
        /// </summary>
        public class FPSTracking
        {
            public int sampleCount;
            public int index;
            public int sampleTotal;
            public int[] values;

            public FPSTracking(int sampleCount)
            {
                this.sampleCount = sampleCount;
                values = new int[sampleCount];
            }

            public void AddValue(int value)
            {
                values[index] = value;
                sampleTotal++;
                // Wraps to slot 0 after the last slot, e.g. with 5 slots index 4 becomes (4+1+5)%5
                // = 0, so the oldest sample is overwritten next.
                index = (index + 1 + sampleCount) % sampleCount;
            }

            public int GetAverage()
            {
                // Before the buffer fills, only the first sampleTotal slots have been written, and
                // those are the ones read; once full, every slot is read, and slot order does not
                // matter for a sum.
                var valueCount = Mathf.Min(sampleTotal, sampleCount);
                if (valueCount == 0)
                {
                    return 0;
                }

                var totalFPS = 0;
                for (var i = 0; i < valueCount; i++)
                {
                    totalFPS += values[i];
                }

                // Integer division drops the remainder, e.g. 179 over 3 samples returns 59.
                return totalFPS / valueCount;
            }

            public int GetLowest()
            {
                var valueCount = Mathf.Min(sampleTotal, sampleCount);
                if (valueCount == 0)
                {
                    return 0;
                }

                var lowest = int.MaxValue;
                for (var i = 0; i < valueCount; i++)
                {
                    lowest = Mathf.Min(lowest, values[i]);
                }

                return lowest;
            }

            public float GetPercentOverValue(int value)
            {
                var valueCount = Mathf.Min(sampleTotal, sampleCount);
                if (valueCount == 0)
                {
                    return 0f;
                }

                var overCount = 0;
                for (var i = 0; i < valueCount; i++)
                {
                    // Strictly greater, so samples equal to value are not counted.
                    if (values[i] > value)
                    {
                        overCount++;
                    }
                }

                return (float)overCount / valueCount;
            }
        }

        /// <summary>
        /// Turns a running byte total into per-call deltas kept in a ring buffer of sampleCount
        /// slots, read the same way as in FPSTracking.
        /// </summary>
        public class NetworkBytesTracking
        {
            public int sampleCount;
            public int previousBytes;
            public int[] byteDeltas;
            public int byteSampleIndex;
            public int byteSampleTotal;

            public NetworkBytesTracking(int sampleCount)
            {
                this.sampleCount = sampleCount;
                byteDeltas = new int[sampleCount];
            }

            public void AddTotal(int totalBytes)
            {
                // Delta against the total passed on the previous call, e.g. totals 1000 then 1800
                // store 800.
                var byteChange = totalBytes - previousBytes;
                byteDeltas[byteSampleIndex] = byteChange;
                byteSampleIndex = (byteSampleIndex + 1 + sampleCount) % sampleCount;
                byteSampleTotal++;
                previousBytes = totalBytes;
            }

            public int GetAverageBytes()
            {
                var byteCount = Mathf.Min(byteSampleTotal, sampleCount);
                if (byteCount == 0)
                {
                    return 0;
                }

                var totalBytes = 0;
                for (var i = 0; i < byteCount; i++)
                {
                    totalBytes += byteDeltas[i];
                }

                return totalBytes / byteCount;
            }
        }

        /// <summary>
        /// Maps each source UI material to its depth-test copy; filled in OnEnable and emptied in
        /// OnDisable.
        /// </summary>
        Dictionary<Material, Material> materialMappings = new Dictionary<Material, Material>();
    }
}
