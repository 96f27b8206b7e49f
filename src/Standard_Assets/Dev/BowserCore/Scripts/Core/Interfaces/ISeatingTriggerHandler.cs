/*
 * Receives sit and stand events with the chair transform and an identifier.
 */
using UnityEngine;

namespace Bowser.SeatSystem
{
    public interface ISeatingTriggerHandler
    {
        void OnPlayerSatDown(Transform chairTransform, string identifier);
        void OnPlayerStoodUp(Transform chairTransform, string identifier);
    }
}
