// Stand-in for Fidelity's telemetry: a tracking event with its parameters. Nothing leaves the process.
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
}
