/*
 * Both public methods build their event through NewEvent, which names it and adds the grabbable
 * and device. Grab ends also add the two forces. Send then lets each tracking parameter attach
 * itself and hands the event to TrackingService.
 */
using Bowser.Core;
using Fidelity.Telemetry.Tracking;
using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Sends a telemetry event for each grab and each grab end, carrying the grabbable's tracking parameters.
    /// </summary>
    public class GrabbableTracking : IGrabbableTracking
    {
        public void OnGrab(string grabbableName, string device, TrackingParameter[] trackingParameters)
        {
            Send(NewEvent("grabbable_grab", grabbableName, device), trackingParameters);
        }

        public void OnGrabEnd(string grabbableName, string device, Vector3 throwForce, Vector3 angularThrowForce, TrackingParameter[] trackingParameters)
        {
            TrackingEvent trackingEvent = NewEvent("grabbable_grab_end", grabbableName, device);
            // The forces are sent as Vector3.ToString text in Unity's default format, not as
            // numbers.
            trackingEvent.AddParameter("throw_force", throwForce.ToString());
            trackingEvent.AddParameter("angular_throw_force", angularThrowForce.ToString());
            Send(trackingEvent, trackingParameters);
        }

        private static TrackingEvent NewEvent(string name, string grabbableName, string device)
        {
            TrackingEvent trackingEvent = new TrackingEvent(name);
            trackingEvent.AddParameter("grabbable", grabbableName);
            trackingEvent.AddParameter("device", device);
            return trackingEvent;
        }

        private static void Send(TrackingEvent trackingEvent, TrackingParameter[] trackingParameters)
        {
            // A null array is allowed, and the event is then sent with only its own parameters.
            if (trackingParameters != null)
            {
                foreach (TrackingParameter parameter in trackingParameters)
                {
                    // Parameters attach after the built-in ones, so the event already holds the
                    // grabbable, the device and, for grab ends, both forces.
                    parameter.AttachToEvent(trackingEvent);
                }
            }
            TrackingService.Send(trackingEvent);
        }
    }
}
