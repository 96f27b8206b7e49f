/*
 * Keeps a registry from collider to DoorTriggerData, finds the nearest registered trigger around a
 * point with a physics overlap query, and tracks at most one highlighted trigger at a time.
 * Registering a trigger wires its delegates back into this handler, so highlight changes made
 * through the IDoorTrigger interface end up toggling that trigger's highlight object here.
 * Triggering consumes the current highlight first, then runs the trigger's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class DoorTriggerHandler
    {
        /// <summary>
        /// Reused overlap buffer: a query reports at most 24 colliders, and any further hits are
        /// ignored.
        /// </summary>
        private Collider[] hitColliders;
        private IDoorTrigger highlightedTrigger;
        private Dictionary<Collider, DoorTriggerData> doorTriggers;
        private const int MAX_COLLIDER_COUNT = 24;

        public DoorTriggerHandler()
        {
            hitColliders = new Collider[MAX_COLLIDER_COUNT];
            doorTriggers = new Dictionary<Collider, DoorTriggerData>();
        }

        /// <summary>
        /// Instances without a collider are rejected, and Dictionary.Add throws if the same
        /// collider is registered twice. The highlight is switched off at once, so every trigger
        /// starts unhighlighted.
        /// </summary>
        public void AddInstance(DoorTriggerData instance, Action onTrigger)
        {
            if (instance.Collider == null)
            {
                BowserLog.LogError("Trying to register door trigger instance with no collider, this will not work! Game object name is " + instance?.gameObject.name);
                return;
            }

            instance.OnAddHighlight = AddHighlight;
            instance.OnRemoveHighlight = RemoveHighlight;
            instance.OnTeleportedToTrigger = OnTeleportedToTrigger;

            instance.RemoveHighlight();
            instance.onTrigger = onTrigger;

            doorTriggers.Add(instance.Collider, instance);
        }

        private void OnTeleportedToTrigger(DoorTriggerData data)
        {
            data.onTrigger?.Invoke();

            if (data.remainHighlightedAfterTrigger)
            {
                AddHighlight(data);
            }
        }

        private void RemoveHighlight(DoorTriggerData data)
        {
            data.highlightGameObject.SetActive(false);
        }

        private void AddHighlight(DoorTriggerData data)
        {
            data.highlightGameObject.SetActive(true);
        }

        /// <summary>
        /// Distance is measured to each collider's transform position, not its surface, and
        /// compared squared to skip the square root. With registered colliders 1 m and 2 m away,
        /// the squared values 1 and 4 pick the first. Unregistered colliders are ignored, and ties
        /// keep the earlier hit.
        /// </summary>
        public bool TryGetClosestTrigger(Vector3 position, float radius, int layerMask, out IDoorTrigger closestDoorTrigger)
        {
            // Collide includes trigger colliders in the query.
            int numCollidersHit = Physics.OverlapSphereNonAlloc(position, radius, hitColliders, layerMask,
                QueryTriggerInteraction.Collide);

            float closestSqrDistance = float.MaxValue;
            closestDoorTrigger = null;

            for (int i = 0; i < numCollidersHit; ++i)
            {
                Collider collider = hitColliders[i];
                if (doorTriggers.TryGetValue(collider, out DoorTriggerData doorTriggerData))
                {
                    float sqrDistance = Vector3.SqrMagnitude(collider.transform.position - position);
                    if (sqrDistance < closestSqrDistance)
                    {
                        closestDoorTrigger = doorTriggerData;
                        closestSqrDistance = sqrDistance;
                    }
                }
            }

            if (closestDoorTrigger != null)
            {
                return true;
            }

            return false;
        }

        public void TriggerHighlightedTrigger(Vector3 target)
        {
            // Clearing the highlight first means a trigger that re-highlights itself in
            // OnTeleportedToTrigger stays lit afterwards, though it is no longer the tracked
            // highlight.
            IDoorTrigger highlightedTrigger = this.highlightedTrigger;
            UpdateHighlightedTrigger(null);

            if (highlightedTrigger == null)
            {
                return;
            }
            
            highlightedTrigger.TeleportedToTrigger(target);
        }

        /// <summary>
        /// Passing the same trigger again does nothing, and passing null only removes the current
        /// highlight.
        /// </summary>
        public void UpdateHighlightedTrigger(IDoorTrigger newHighlightedTrigger)
        {
            if (this.highlightedTrigger != null && this.highlightedTrigger != newHighlightedTrigger)
            {
                this.highlightedTrigger.RemoveHighlight();
                this.highlightedTrigger = null;
            }

            if (newHighlightedTrigger != null && this.highlightedTrigger != newHighlightedTrigger)
            {
                newHighlightedTrigger.AddHighlight();
                this.highlightedTrigger = newHighlightedTrigger;
            }
        }

        public bool IsColliderADoorTrigger(Collider collider)
        {
            return doorTriggers.ContainsKey(collider);
        }

        /// <summary>
        /// Clears the delegates on each trigger so none calls back into this handler, then empties
        /// the registry.
        /// </summary>
        public void Stop()
        {
            foreach (var kvp in doorTriggers)
            {
                var doorTriggerData = kvp.Value;
                doorTriggerData.Stop();
            }
            doorTriggers.Clear();
        }
    }
}
