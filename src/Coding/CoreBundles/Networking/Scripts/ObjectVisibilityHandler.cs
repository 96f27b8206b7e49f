/*
 * Evaluates, once per Tick, whether each registered ObjectVisibilityData passes its
 * renderer-visibility and distance checks, and writes the results back onto that data component
 * for other code to read. The constructor seeds the list, and Register, Unregister and End change
 * it afterwards. Distance is always measured from the one transform given at construction. Two
 * debug flags on the data can skip the checks entirely.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    // This class can be used by any targeting component. Simply add an <code>ObjectVisibilityData</code> script to your prop
    // and the handler will do the rest.
    public class ObjectVisibilityHandler : IRegisterObjectVisibility
    {
        public ObjectVisibilityHandler(Transform distanceCheckTransform, params ObjectVisibilityData[] visibilityObjects)
        {
            this.distanceCheckTransform = distanceCheckTransform;
            this.visibilityObjects = new List<ObjectVisibilityData>(visibilityObjects);
        }

        public void End()
        {
            visibilityObjects.Clear();
        }

        public void Register(ObjectVisibilityData objectVisibilityData)
        {
            visibilityObjects.Add(objectVisibilityData);
        }

        public void Unregister(ObjectVisibilityData objectVisibilityData)
        {
            visibilityObjects.Remove(objectVisibilityData);
        }

        public void Tick()
        {
            Vector3 distanceCheckPosition = this.distanceCheckTransform.position;

            foreach (ObjectVisibilityData data in visibilityObjects)
            {
                // forceSuccess is tested first, so it wins when both debug flags are set. In
                // either forced case passVisibilityCheck and passDistanceCheck keep whatever they
                // held before.
                if (data.forceSuccess)
                {
                    data.passAllChecks = true;
                    continue;
                }
                if (data.forceFail)
                {
                    data.passAllChecks = false;
                    continue;
                }

                // A check that is not required counts as passed, so targetRenderer is only read
                // when requireRendererVisible is set.
                bool passVisibilityCheck = !data.requireRendererVisible || data.targetRenderer.isVisible;
                // Squared lengths are compared to avoid a square root. With a threshold of 5 the
                // limit is 25, so an object 4 units away (16) passes, while one exactly 5 units
                // away fails because the comparison is strict.
                bool passDistanceCheck = !data.requireUnderDistance ||
                    Vector3.SqrMagnitude(distanceCheckPosition - data.targetTransform.position) < data.underDistanceThreshold * data.underDistanceThreshold;

                // Focus can rescue an object that failed the checks only when forceUpdateIfInFocus
                // is set; isInFocus itself is written elsewhere.
                bool isPassingFocusCheck = data.forceUpdateIfInFocus && data.isInFocus;

                data.passVisibilityCheck = passVisibilityCheck;
                data.passDistanceCheck = passDistanceCheck;
                data.passAllChecks = (passVisibilityCheck && passDistanceCheck) || isPassingFocusCheck;
            }
        }

        private readonly List<ObjectVisibilityData> visibilityObjects;
        private readonly Transform distanceCheckTransform;
    }
}
