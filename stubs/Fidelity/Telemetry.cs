// Stand-in for Fidelity's telemetry: a tracking event with its parameters, and the service that sends it.
// Nothing leaves the process: sent events are recorded for the host part to read.
using System.Collections.Generic;

namespace Fidelity.Telemetry.Tracking
{
    public class TrackingEvent
    {
        public TrackingEvent(string name) { Name = name; }

        public string Name { get; }
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public void AddParameter(string name, string value) => Parameters[name] = value;
        public void AddParameter(string name, int value) => Parameters[name] = value;

        public override string ToString() => Name;
    }

    public static class TrackingService
    {
        /// <summary>Host side: the events sent, in order.</summary>
        public static readonly List<TrackingEvent> Sent = new List<TrackingEvent>();

        public static void Send(TrackingEvent trackingEvent) => Sent.Add(trackingEvent);
    }
}
