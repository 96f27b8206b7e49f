/*
 * Inspector data for seats: the seating groups, the hold-to-rise visuals, and the settings for
 * leaving a seat automatically when the player moves.
 */
using UnityEngine;

namespace Bowser.SeatSystem
{
    public class SeatingSlotHandlerData : MonoBehaviour
    {
        public SeatingGroup[] seatingGroups;
        public HoldToRiseData holdToRiseVisuals;
        public bool localAutoExitSeatWhenPlayerMoves;
        public float localMaxHorisontalPlayerMovement;
    }
}
