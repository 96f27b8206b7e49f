/*
 * Serializable group wrapping an array of seat slot data so Unity can store it.
 */
using System;
using UnityEngine;

namespace Bowser.SeatSystem
{
    [Serializable]
    public struct SeatingGroup
    {
        [SerializeField] public SeatingSlotData[] seats;
    }
}
