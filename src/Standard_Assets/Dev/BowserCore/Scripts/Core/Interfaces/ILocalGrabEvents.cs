/*
 * Events for the local player's grab begin, carrying the player and input device, and grab end,
 * carrying throw force.
 */
using UnityEngine;

namespace Bowser.Core
{
    public interface ILocalGrabEvents
    {
        public delegate void OnGrabBeginHandler(LocalPlayer localPlayer, RGXR_Device playerInputDevice);
        public delegate void OnGrabEndHandler(Vector3 throwForce);

        event OnGrabBeginHandler OnGrabBegin;
        event OnGrabEndHandler OnGrabEnd;
    }
}
