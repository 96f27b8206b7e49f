using Bowser.Core;
using Bowser.Interaction;
using TMPro;
using UnityEngine;

namespace Bowser.SeatSystem
{
    /// <summary>
    /// A chair of a seating group: the grab trigger that asks for it, where the seated player's head goes and
    /// where he stands up, how long the stick must be held to rise, and its nameplate and abandon button.
    /// </summary>
    public class SeatingSlotData : MonoBehaviour
    {
        public GrabTriggerData slotGrabTrigger;
        public int groupIndex;
        public int slotIndex;
        public bool useExitButtonAndNameplate;
        public TMP_Text namePlate;
        public GameObject namePlateObject;
        public WorldSpaceButton abandonSeatButton;
        public Transform seatedPosition;
        public Transform exitPosition;
        public float leaveTime = 1f;
        public float minMagnitudeToLeave = 0.5f;
        public string audioIdentifier;
        public TrackingParameter[] trackingParameters;
    }
}
