/*
 * Enumerates handheld controller hardware with explicit integer values that stay fixed however the
 * members are reordered.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using Bowser.Core;

namespace Bowser
{
    public enum ControllerType
    {
        /// <summary>
        /// Zero, so an unset field reads as None.
        /// </summary>
        None                    = 0,

        OculusQuestTouch        = 1,
        OculusRiftTouch         = 2,
        ValveIndexKnuckle       = 3,
        HTCViveWand             = 4,
        WindowsMixedReality     = 5,
        HTCViveCosmos           = 6,
        PicoNeo3                = 7,
        Pico4                   = 8,
        HTCViveFocus3           = 9
    }
}
