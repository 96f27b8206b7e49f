/*
 * Reports grab start and end for a named grabbable and device, with throw forces on release plus
 * tracking parameters.
 */
using UnityEngine;

namespace Bowser.Core
{
    public interface IGrabbableTracking
    {
        void OnGrab(string grabbableName, string device, TrackingParameter[] trackingParameters);
        void OnGrabEnd(string grabbableName, string device, Vector3 throwForce, Vector3 angularThrowForce, TrackingParameter[] trackingParameters);
    }
}
