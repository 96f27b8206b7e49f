/*
 * Holds one door trigger's collider, highlight object and callbacks. Its highlight and teleport
 * calls go to delegates that DoorTriggerHandler.AddInstance assigns, and each passes this
 * component so the handler knows which trigger changed. Stop detaches all four delegates, after
 * which every call does nothing.
 */
using System;
using UnityEngine;

namespace Bowser
{
    public class DoorTriggerData : MonoBehaviour, IDoorTrigger
    {
        public Collider doorTriggerCollider;
        public Action<DoorTriggerData> OnAddHighlight;
        public Action<DoorTriggerData> OnRemoveHighlight;
        public Action<DoorTriggerData> OnTeleportedToTrigger;
        public Action onTrigger;
        public Transform triggerTransform;
        public GameObject highlightGameObject;
        /// <summary>
        /// When true, the handler turns the highlight back on right after onTrigger runs.
        /// </summary>
        public bool remainHighlightedAfterTrigger;

        public Collider Collider => doorTriggerCollider;
        public void AddHighlight()
        {   
            OnAddHighlight?.Invoke(this);
        }

        public void TeleportedToTrigger(Vector3 newPosition)
        {
            OnTeleportedToTrigger?.Invoke(this);
        }

        public void RemoveHighlight()
        {
            OnRemoveHighlight?.Invoke(this);
        }

        public void Stop()
        {
            OnAddHighlight = null;
            OnRemoveHighlight = null;
            OnTeleportedToTrigger = null;
            onTrigger = null;
        }
    }
}
