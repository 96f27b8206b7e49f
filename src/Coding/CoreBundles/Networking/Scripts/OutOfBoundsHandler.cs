/*
 * Shows an out-of-bounds alert while the head collider overlaps any collider on the configured
 * environment layer, and removes it once the last such overlap ends. Trigger callbacks from the
 * ColliderProxy feed a set of overlapping collider instance IDs. Only the changes between an empty
 * and a non-empty set reach OnOutOfBounds. Stop detaches those callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Bowser
{
    // This class can be used by any targeting component. Simply add an <code>OutOfBoundsData</code> script to your prop
    // and the handler will do the rest.
    public class OutOfBoundsHandler
    {
        OutOfBoundsData outOfBounds;
        Alert alert;
        private readonly ColliderProxy headCollider;
        private HashSet<int> currentCollisions;
        private int environmentLayer;

        public OutOfBoundsHandler(OutOfBoundsData outOfBounds, Alert alert, ColliderProxy headCollider)
        {
            this.outOfBounds = outOfBounds;
            this.alert = alert;
            this.headCollider = headCollider;

            headCollider.onTriggerEnter += OnTriggerEnter;
            headCollider.onTriggerExit += OnTriggerExit;

            // The layer is read once here, so changing outOfBoundsEnvironmentLayer later has no
            // effect on this handler.
            environmentLayer = outOfBounds.outOfBoundsEnvironmentLayer;

            currentCollisions = new HashSet<int>();
        }

        private void OnTriggerEnter(Collider trigger, Collider other)
        {
            if(other.gameObject.layer == environmentLayer)
            {
                // Checked before the add, so the alert is raised only for the first overlapping
                // collider. Entering two walls raises it once, and a repeated enter for the same
                // collider raises nothing.
                if(currentCollisions.Count == 0)
                {
                    OnOutOfBounds(true);
                }

                currentCollisions.Add(other.GetInstanceID());

            }
        }

        private void OnTriggerExit(Collider trigger, Collider other)
        {
            if(other.gameObject.layer == environmentLayer)
            {
                // Removing an ID that was never added leaves the set unchanged. If the set is
                // empty afterwards, the removal call still runs.
                currentCollisions.Remove(other.GetInstanceID());

                if (currentCollisions.Count == 0)
                {
                    OnOutOfBounds(false);
                }
            }
        }

        public void Stop()
        {
            headCollider.onTriggerEnter -= OnTriggerEnter;
            headCollider.onTriggerExit -= OnTriggerExit;
        }

        private void OnOutOfBounds(bool isOutOfBounds)
        {
            // Both enter and exit pass this gate, so alerts change only when VR is enabled and the
            // feature is on. Overlaps are tracked in every case.
            if (BowserApplication.VREnabled && outOfBounds.outOfBoundsEnabled)
            {
                if (isOutOfBounds)
                {
                    alert.AddAlertMessage(outOfBounds.outOfBoundsMessageId);
                }
                else
                {
                    alert.RemoveAlertMessage(outOfBounds.outOfBoundsMessageId);
                }
            }
        }
    }
}
