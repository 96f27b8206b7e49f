/*
 * Handles a grab on a transform, and a dropped grabbable hitting a collider at a given speed.
 */
using UnityEngine;

namespace Bowser.Core
{
    public interface IGrabbableTriggerHandler
    {
        void OnGrab(Transform transform, string identifier);
        void OnDroppedGrabbableHitObject(Transform transform, string identifier, Collider hitObject, float grabbableVelocity);
    }
}
