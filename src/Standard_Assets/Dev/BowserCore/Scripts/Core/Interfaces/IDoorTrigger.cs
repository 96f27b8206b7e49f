/*
 * Door trigger exposing its collider, highlight toggles and a teleport-arrival notification.
 */
using UnityEngine;

namespace Bowser
{
    public interface IDoorTrigger
    {
        Collider Collider { get; }
        void AddHighlight();
        void RemoveHighlight();

        void TeleportedToTrigger(Vector3 newPosition);
    }
}
